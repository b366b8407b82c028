/*
 * Event arguments for strip chart updates: an Add change carrying the new samples, tagged with the
 * NewSamples action.
 */
using System.Collections;
using System.Collections.Specialized;

namespace Ixravo.PowerCal.ViewModels.StripChart
{
    public class StripChartCollectionChangedEventArgs : NotifyCollectionChangedEventArgs
    {
        #region ChangedAction

        public StripChartCollectionChangedAction ChangedAction { get; private set; }
        #endregion

        /// <summary>
        /// A starting index of -1 marks the samples as having no known position in the collection.
        /// </summary>
        public StripChartCollectionChangedEventArgs(IList newSamples)
            : base(NotifyCollectionChangedAction.Add, newSamples, -1)
        {
            ChangedAction = StripChartCollectionChangedAction.NewSamples;
        }
    }
}
