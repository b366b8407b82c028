using Common;
using DataAcquisition.Common;
using System;
using Xunit;

namespace PowerLog.Tests
{
    public class DaqControllerTests
    {
        [Fact]
        public void ControllerMovesZoomsAndCentresItsWindow()
        {
            var controller = new DaqController(DILocator.Instance.One<DataAcquisition.Interfaces.IDataAcquisition>());
            controller.RequestDaqWindowChange(TimeSpan.FromSeconds(-5), TimeSpan.FromSeconds(40));
            Assert.Equal((TimeSpan.Zero, TimeSpan.FromSeconds(40)), (controller.WindowStart, controller.WindowEnd));

            controller.RequestDaqWindowChange(TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(20));
            Assert.Equal(TimeSpan.FromSeconds(40), controller.WindowWidth);

            controller.ZoomIn(0.25);
            Assert.Equal(TimeSpan.FromSeconds(20), controller.WindowWidth);
            Assert.Equal(TimeSpan.Zero, controller.WindowStart);

            controller.ZoomOut(0.5);
            Assert.Equal((TimeSpan.Zero, TimeSpan.FromSeconds(30)), (controller.WindowStart, controller.WindowEnd));

            var (start, end) = controller.AdjustDaqWindowIfNeeded(0.1, 0.1, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(100));
            Assert.Equal((TimeSpan.FromSeconds(73), TimeSpan.FromSeconds(103)), (start, end));
            Assert.Equal((start, end), (controller.WindowStart, controller.WindowEnd));
            Assert.Throws<ArgumentOutOfRangeException>(() => controller.AdjustDaqWindowIfNeeded(0.1, 0.1, TimeSpan.FromSeconds(-1), TimeSpan.Zero));

            controller.Dispose();
            Assert.Throws<ObjectDisposedException>(() => controller.WindowStart);
        }

        [Fact]
        public void CursorMovesWhileNoLogIsOpen()
        {
            var controller = new DaqController(DILocator.Instance.One<DataAcquisition.Interfaces.IDataAcquisition>());
            controller.PanRight(TimeSpan.FromSeconds(1));
            Assert.Equal(TimeSpan.FromSeconds(1), controller.CursorPosition);
        }
    }
}
