/*
 * Describes a block of selected grid cells and copies DataTable contents cell by cell. A
 * SelectionInformation keeps the index sequence exactly as given. Its extents are the counts of
 * distinct X and Y values, unless the caller supplies them. The DataTable extension writes each
 * source cell through a mapping function into the same row and column of an existing destination
 * table.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UtilsStd;

namespace Ixravo.PowerCal.ViewModels.Maps
{
    public class SelectionInformation
    {
        public static SelectionInformation Clone(SelectionInformation other)
        {
            // Each Index is copied into a new instance, but the stored lengths are carried over
            // instead of being recounted.
            return new SelectionInformation(other.SelectedIndexes.Select(ind => new Index(ind.X,ind.Y)),other.SelectionXLength,other.SelectionYLength,other.HasMultipleSelections);
        }
        public bool IsSingleCellSelected => SelectionXLength == 1 && SelectionYLength == 1;
        public bool HasMultipleSelections { get; }
        public IEnumerable<Index> SelectedIndexes { get; }
        /// <summary>
        /// This is the first element in sequence order, so it is the top-left cell only if the
        /// caller supplied the indexes in that order. It throws on an empty selection.
        /// </summary>
        public Index TopLeftAnchor => SelectedIndexes.First();
        public int SelectionXLength { get; }
        public int SelectionYLength { get; }

        public SelectionInformation(IEnumerable<Index> selectedIndexes, bool hasMultipleSelections = false)
        {
            SelectedIndexes = selectedIndexes;
            HasMultipleSelections = hasMultipleSelections;
            // Extents count distinct coordinates, not spans. For example, (0,0), (0,1) and (1,0)
            // give 2 by 2, and (0,0) with (5,0) gives an X length of 2.
            SelectionXLength = selectedIndexes.Select(x => x.X).Distinct().Count();
            SelectionYLength = selectedIndexes.Select(x => x.Y).Distinct().Count();
        }
        
        public SelectionInformation(IEnumerable<Index> selectedIndexes, int selectionXLength, int selectionYLength, bool hasMultipleSelections = false)
            : this(selectedIndexes, hasMultipleSelections)
        {
            SelectionXLength = selectionXLength;
            SelectionYLength = selectionYLength;
        }
    }
    
    public static class DataTablesExtensions
    {
        internal static void CopyTo<TSource, TResult>(this DataTable source, DataTable destination, System.Func<TSource, TResult> map)
        {
            for (int i = 0; i < source.Rows.Count; i++)
            {
                for (int j = 0; j < source.Rows[i].ItemArray.Length; j++)
                {
                    // The destination must already have at least as many rows and columns, since
                    // no rows are added. A cell that is not exactly TSource, such as DBNull, makes
                    // the cast throw.
                    destination.Rows[i][j] = map((TSource) source.Rows[i][j]);
                }
            }
        }
    }
}
