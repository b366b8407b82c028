using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ixravo.Utils
{
    /// <summary>
    /// The observable collection the calibration editor's view models hold their items in.
    /// </summary>
    public class SmartObservableCollection<T> : ObservableCollection<T>
    {
        public SmartObservableCollection()
        {
        }

        public SmartObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>Adds the items one by one, each raising its own Add notification.</summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }
}
