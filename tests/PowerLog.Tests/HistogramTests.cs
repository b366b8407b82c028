using DataAcquisition;
using DataAcquisition.Models;
using DataAcquisition.Models.Histograms;
using System;
using Xunit;

namespace PowerLog.Tests
{
    public class HistogramTests
    {
        [Fact]
        public void HistogramSortsSamplesIntoTheCellsOfItsValueRanges()
        {
            var pid = new LogPid("LogReader", "RPM", "Engine");
            var histogram = new Histogram { Pid = pid };
            histogram.XAxis.AddRange(0, 1000);
            histogram.XAxis.AddRange(1000, 2000);
            histogram.YAxis.AddRange(double.NaN, 50);
            histogram.YAxis.AddRange(50, 100);
            histogram.ResetDataStore();

            var start = DateTime.Today;
            histogram[1500, 20].Add(new DaqBuffer.Elem(pid, start.AddSeconds(2), 7));
            histogram[1200, 40].Add(new DaqBuffer.Elem(pid, start.AddSeconds(1), 3));
            histogram[10, 75].Add(new DaqBuffer.Elem(pid, start, 5));

            var cell = histogram.GetByCellLocation(1, 0);
            Assert.Equal(new double[] { 3, 7 }, Array.ConvertAll(cell.SortedDataSnapshot(), e => e.Value));
            Assert.Equal(1, histogram.GetByCellLocation(0, 1).Count);
            Assert.Equal(0, histogram.GetByCellLocation(0, 0).Count);
        }

        [Fact]
        public void ValueRangeCollectionRefusesOverlapAndSendsUnmatchedValuesToTheHighestRange()
        {
            var ranges = new ValueRangeCollection();
            ranges.AddRange(0, 10);
            ranges.AddRange(10, 20);

            Assert.Throws<ArgumentException>(() => ranges.AddRange(2, 8));
            Assert.Equal(0, ranges[0]);
            Assert.Equal(1, ranges[10]);
            Assert.Equal(1, ranges[25]);
            Assert.Equal(-1, new ValueRangeCollection()[5]);
        }
    }
}
