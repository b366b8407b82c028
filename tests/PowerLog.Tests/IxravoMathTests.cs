using Ixravo.Math;
using Ixravo.Math.Types;
using System;
using Xunit;

namespace PowerLog.Tests
{
    public class IxravoMathTests
    {
        [Fact]
        public void AverageSmoothFlattensASpikeInsideTheRegionOnly()
        {
            var map = new double[4, 4];
            map[1, 1] = 90;
            map[3, 3] = 50;

            DataSmoothing.AverageSmooth(map, 0, 2, 0, 2, 1);

            Assert.InRange(map[1, 1], 0.1, 89.9);
            Assert.True(map[0, 0] > 0, "a neighbour inside the region takes part of the spike");
            Assert.Equal(50, map[3, 3]);
        }

        [Fact]
        public void LinearBlendInterpolatesBetweenTheEndsOfTheSelection()
        {
            var series = new double[] { 7, 0, 5, 99, 3, 20, 7 };
            DataSmoothing.LinearBlend(series, 1, 5);
            Assert.Equal(new double[] { 7, 0, 5, 10, 15, 20, 7 }, series);

            var map = new double[,] { { 0, 9, 4 }, { 10, 0, 30 } };
            DataSmoothing.LinearBlend(map, 0, 1, 0, 2, DataSmoothing.BlendDirection.Horizontal);
            Assert.Equal(new double[,] { { 0, 2, 4 }, { 10, 20, 30 } }, map);
        }

        [Fact]
        public void NumericTypeConversionRoundTripsRawBytesAndRefusesAnUnsupportedType()
        {
            Assert.Equal(new byte[] { 0x34, 0x12 }, NumericTypeConversion.GetBytesAsType(0x1234, typeof(ushort)));
            Assert.Equal(new byte[] { 0xFE }, NumericTypeConversion.GetBytesAsType(-2, typeof(sbyte)));
            Assert.Equal(-2, NumericTypeConversion.ConvertToType(NumericTypeConversion.GetBytesAsType(-2, typeof(short)), typeof(short)));
            Assert.Equal(1.5f, NumericTypeConversion.ConvertToType(NumericTypeConversion.GetBytesAsType(1.5, typeof(float)), typeof(float)));

            Assert.Throws<InvalidOperationException>(() => NumericTypeConversion.GetBytesAsType(1, typeof(decimal)));
            Assert.Throws<OverflowException>(() => NumericTypeConversion.GetBytesAsType(300, typeof(byte)));
        }
    }
}
