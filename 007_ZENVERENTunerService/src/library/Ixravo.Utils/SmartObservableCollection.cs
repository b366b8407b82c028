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
    }
}
