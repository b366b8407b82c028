/*
 * Turns a bound collection into a sorted, filtered view for the tree. It uses ParamTreeComparer
 * for ordering and keeps only tree items that are both IsVisibleForSearchFilter and IsVisible.
 * Values that are not enumerable give null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using PowerCal.UI.Controls;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Interfaces;

namespace PowerCal.UI.Converters
{
    public class TreeItemsSortConverter : IValueConverter
    {
        /// <summary>
        /// One static comparer instance is shared by every view this converter creates.
        /// </summary>
        private static readonly ParamTreeComparer CustomSortComparer = new ParamTreeComparer();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IEnumerable<object> collection)
            {
                // The items are copied into a new list, so the view does not follow later
                // additions or removals in the source. Each conversion builds a fresh view from
                // the items present at that moment.
                return new ListCollectionView(new List<object>(collection))
                {
                    CustomSort = CustomSortComparer,
                    Filter = FilterPredicate,
                };
            }

            return null;
        }

        private static bool FilterPredicate(object item)
        {
            if (item is ITreeViewableBaseItemViewModel treeItem)
            {
                return treeItem.IsVisibleForSearchFilter && treeItem.IsVisible;
            }
            else
            {
                // Objects that are not tree items are always filtered out.
                return false;
            }
        }

        /// <summary>
        /// Binding is one-way only; converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
