/*
 * Carries one pending chart update: new timestamps, values and per-point metadata for a single
 * data series, together with a layout to apply and the PowerCalSeries it belongs to. All members
 * are read-only once the record is built.
 */
using System;
using System.Windows.Media.Animation;

using Ixravo.PowerCal.ViewModels.Pids;

using SciChart.Charting.Model.DataSeries;

namespace Ixravo.PowerCal.ViewModels.StripChart
{
    internal class ChartUpdateRecord
    {
        internal ChartUpdateRecord(XyDataSeries<TimeSpan, double> series,
                                   TimeSpan[] timestamps,
                                   double[] values,
                                   SelectedPointMetadata[] metadata,
                                   StripChartLayout updatedLayout,
                                   PowerCalSeries powerCalSeries)
        {
            // The arrays are stored by reference, and their lengths are not checked against each
            // other here.
            Series = series;
            Timestamps = timestamps;
            Values = values;
            Metadata = metadata;
            UpdatedLayout = updatedLayout;
            PowerCalSeries = powerCalSeries;
        }

        internal XyDataSeries<TimeSpan, double> Series { get; }
        internal TimeSpan[] Timestamps { get; }
        internal double[] Values { get; }

        internal SelectedPointMetadata[] Metadata { get; }
        internal StripChartLayout UpdatedLayout { get; }

        internal PowerCalSeries PowerCalSeries { get; }
    }
}
