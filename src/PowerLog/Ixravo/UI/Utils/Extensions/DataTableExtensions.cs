using System.Collections.Generic;
using System.Data;

namespace Ixravo.UI.Utils.Extensions
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// Every cell of the table, row by row.
        /// </summary>
        public static IEnumerable<T> Enumerate<T>(this DataTable table)
        {
            foreach (DataRow row in table.Rows)
            {
                foreach (object cell in row.ItemArray)
                {
                    yield return (T)cell;
                }
            }
        }
    }
}
