/*
 * Addresses WPF DataGrid cells by row and column number by going from the generated row container
 * down to the cell presenter in the visual tree, scrolling rows into view when their containers
 * have not been generated. The select and deselect helpers turn positions into DataGridCellInfo
 * through GetCellInfo and skip any cell whose container cannot be produced. GetSelectionInfo
 * converts the current selection into Index values sorted by row and then column, and GetSelection
 * classifies that list as one rectangular block or not. SetSelection replays a stored list of
 * indexes onto the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ixravo.PowerCal.ViewModels.Maps;
using Index = UtilsStd.Index;

namespace PowerCal.UI.Controls.Extensions
{
    public static class DataGridExtensions
    {
        /// <summary>
        /// Visits every item row, which can generate and scroll to each one; the Contains check
        /// keeps the selection free of duplicates.
        /// </summary>
        public static void SelectColumn(this DataGrid grid, int column)
        {
            for (var row = 0; row < grid.Items.Count; row++)
            {
                var cell = grid.GetCellInfo(row, column);

                if (cell.HasValue && !grid.SelectedCells.Contains(cell.Value))
                {
                    grid.SelectedCells.Add(cell.Value);
                }
            }
        }

        public static void DeselectColumn(this DataGrid grid, int column)
        {
            for (var row = 0; row < grid.Items.Count; row++)
            {
                var cell = grid.GetCellInfo(row, column);

                if (cell.HasValue && grid.SelectedCells.Contains(cell.Value))
                {
                    grid.SelectedCells.Remove(cell.Value);
                }
            }
        }

        /// <summary>
        /// Column positions run up to Columns.Count and are resolved through the row's cell
        /// presenter.
        /// </summary>
        public static void SelectRow(this DataGrid grid, int row)
        {
            for (var column = 0; column < grid.Columns.Count; column++)
            {
                var cell = grid.GetCellInfo(row, column);

                if (cell.HasValue && !grid.SelectedCells.Contains(cell.Value))
                {
                    grid.SelectedCells.Add(cell.Value);
                }
            }
        }

        public static void DeselectRow(this DataGrid grid, int row)
        {
            for (var column = 0; column < grid.Columns.Count; column++)
            {
                var cell = grid.GetCellInfo(row, column);

                if (cell.HasValue && grid.SelectedCells.Contains(cell.Value))
                {
                    grid.SelectedCells.Remove(cell.Value);
                }
            }
        }

        public static void FocusCell(this DataGrid grid, int row, int column)
        {
            GetCell(grid, row, column).Focus();
        }

        /// <summary>
        /// ContainerFromIndex returns null for a row that has no generated container, so the method
        /// forces a layout pass, scrolls the item into view and asks again; an index past the end
        /// still returns null.
        /// </summary>
        public static DataGridRow GetRow(this DataGrid grid, int index)
        {
            var row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                grid.UpdateLayout();
                if (index < grid.Items.Count)
                {
                    grid.ScrollIntoView(grid.Items[index]);
                    row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
                }
            }
            return row;
        }

        public static DataGridCell GetCell(this DataGrid grid, int row, int column)
        {
            var rowContainer = grid.GetRow(row);
            return grid.GetCell(rowContainer, column);
        }

        /// <summary>
        /// A null row or a missing presenter gives null rather than an exception.
        /// </summary>
        public static DataGridCell GetCell(this DataGrid grid, DataGridRow row, int column)
        {
            if (row != null)
            {
                var presenter = grid?.GetRowCellPresenter(row);
                return presenter?.ItemContainerGenerator?.ContainerFromIndex(column) as DataGridCell;
            }

            return null;
        }

        /// <summary>
        /// The nullable result lets callers skip cells whose container could not be produced.
        /// </summary>
        public static DataGridCellInfo? GetCellInfo(this DataGrid grid, int row, int column)
        {
            DataGridCellInfo? cellInfo = null;
            var cell = grid.GetCell(row, column);
            if (cell != null)
            {
                cellInfo = new DataGridCellInfo(cell);
            }

            return cellInfo;
        }

        /// <summary>
        /// Items must be DataRowView; row is the position in the underlying DataTable, which can
        /// differ from the grid's order under a sorted view, and is -1 when the row is not found.
        /// </summary>
        public static void GetLocation(this DataGridCellInfo cell, out int row, out int column)
        {
            column = cell.Column.DisplayIndex;
            var dataRow = ((System.Data.DataRowView)cell.Item).Row;
            var table = dataRow.Table;
            row = -1;
            for (var i = 0; i < table.Rows.Count; i++)
            {
                if (table.Rows[i] == dataRow)
                {
                    row = i;
                    break;
                }
            }
        }

        /// <summary>
        /// X is the column's display index and Y is the item's position in grid.Items.
        /// </summary>
        public static Index GetCellIndex(this DataGrid grid, DataGridCellInfo cell)
        {
            var x = cell.Column.DisplayIndex;
            var y = grid.Items.IndexOf(cell.Item);
            return new Index(x, y);
        }

        /// <summary>
        /// The input must be sorted by Y and then X. Within a row, X must increase by one. Each new
        /// row must have the first row's length and start in the same column. Any other shape
        /// returns with the flag true and no dimensions. For example, (0,0),(1,0),(0,1),(1,1) gives
        /// 2 wide by 2 rows, but (0,0),(1,0),(1,1),(2,1) fails at (1,1) because 1+2-1 is not 0+1.
        /// </summary>
        public static SelectionInformation GetSelection(this IList<Index> orderedIndexes)
        {
            var currentRowLength = 0;
            var rowCount = 0;
            // An empty selection counts as a regular 0 by 0 block.
            if (orderedIndexes.Count == 0)
            {
                return new SelectionInformation(orderedIndexes, 0, 0, false);
            }

            var prv = orderedIndexes.First();
            var crtLength = 1;
            foreach (var crt in orderedIndexes.Skip(1))
            {
                if (prv.Y == crt.Y)
                {
                    if (prv.X + 1 == crt.X)
                    {
                        crtLength++;
                    }
                    else
                    {
                        return new SelectionInformation(orderedIndexes, true);
                    }
                }
                else if (prv.Y + 1 == crt.Y)
                {
                    // The first completed row fixes the width that every later row is checked
                    // against.
                    if (currentRowLength == 0)
                    {
                        currentRowLength = crtLength;
                    }
                    if (currentRowLength != crtLength)
                    {
                        return new SelectionInformation(orderedIndexes, true);
                    }
                    // The previous row must end at X + width - 1, meaning the new row starts in
                    // the same column as the others.
                    if (crt.X + currentRowLength - 1 != prv.X)
                    {
                        return new SelectionInformation(orderedIndexes, true);
                    }

                    rowCount++;
                    crtLength = 1;
                }
                else
                {
                    // A jump of more than one row, or a move backwards, makes the selection
                    // irregular.
                    return new SelectionInformation(orderedIndexes, true);
                }
                prv = crt;
            }

            // For a single-row selection, the width comes from the run counted in the loop.
            if (currentRowLength == 0)
            {
                currentRowLength = crtLength;
            }
            if (currentRowLength != crtLength)
            {
                return new SelectionInformation(orderedIndexes, true);
            }

            // The loop counts a row only when the next one starts, so the final row is added here.
            rowCount++;

            return new SelectionInformation(orderedIndexes, currentRowLength, rowCount, false);
        }

        public static SelectionInformation GetSelectionInfo(this DataGrid grid)
        {
            return grid.SelectedCells
                .Select(cell => grid.GetCellIndex(cell))
                .OrderBy(t => t.Y)
                .ThenBy(t => t.X)
                .ToList()
                .GetSelection();
        }

        /// <summary>
        /// Index X is the column and Y is the row; OfType drops the nulls for cells that could not
        /// be located, so those cells stay unselected.
        /// </summary>
        public static void SetSelection(this DataGrid grid, SelectionInformation selection)
        {
            grid.SelectedCells.Clear();
            foreach (var cell in selection.SelectedIndexes
                .Select(s => grid.GetCellInfo(s.Y, s.X))
                .OfType<DataGridCellInfo>())
            {
                grid.SelectedCells.Add(cell);
            }
        }

        private static DataGridCellsPresenter GetRowCellPresenter(this DataGrid grid, int row)
        {
            return grid.GetRowCellPresenter(grid.GetRow(row));
        }

        /// <summary>
        /// The presenter may not exist until the row has been laid out, so the row is scrolled into
        /// view and searched again; null is still possible.
        /// </summary>
        private static DataGridCellsPresenter GetRowCellPresenter(this DataGrid grid, DataGridRow row)
        {

            var presenter = row.GetVisualChild<DataGridCellsPresenter>();

            if (presenter == null)
            {
                grid.ScrollIntoView(row);
                presenter = row.GetVisualChild<DataGridCellsPresenter>();
            }
            
            return presenter;
        }

        /// <summary>
        /// Depth-first search: each child's whole subtree is searched before its next sibling, and
        /// the first match wins; null means no match.
        /// </summary>
        private static T GetVisualChild<T>(this System.Windows.Media.Visual parent) where T : System.Windows.Media.Visual
        {
            T child = default(T);

            var numVisuals = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < numVisuals; i++)
            {
                var v = (System.Windows.Media.Visual)System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = v.GetVisualChild<T>();
                }

                if (child != null)
                {
                    break;
                }
            }

            return child;
        }

        public static void SelectSingleCell(this DataGrid grid, int row, int column)
        {
            var cell = grid.GetCellInfo(row, column);

            if (cell.HasValue && !grid.SelectedCells.Contains(cell.Value))
            {
                grid.SelectedCells.Add(cell.Value);
            }
        }

        public static void DeselectSingleCell(this DataGrid grid, int row, int column)
        {
            var cell = grid.GetCellInfo(row, column);

            if (cell.HasValue && grid.SelectedCells.Contains(cell.Value))
            {
                grid.SelectedCells.Remove(cell.Value);

            }
        }
    }
}
