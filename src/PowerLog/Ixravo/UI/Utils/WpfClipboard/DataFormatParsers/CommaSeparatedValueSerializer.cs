/*
 * Converts between CSV text and a double grid indexed [column, row]. Deserialize scans characters:
 * a comma ends a value, a CR LF pair ends a row, a lone CR is dropped, and any other character,
 * including a lone LF, stays in the value text. The last row needs no trailing line break.
 * Unparsable or empty cells become NaN, and rows of unequal length make the result null.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Ixravo.UI.Utils.WpfClipboard.DataFormatParsers
{
    public class CommaSeparatedValueSerializer
    {
        public double[,] Deserialize(string data)
        {
            List<List<double>> values = new List<List<double>>();
            List<double> onValues = new List<double>();
            var xVolume = 0;
            var valueStr = new StringBuilder();

            char oldChar = ' ';
            foreach (char chairOn in data)
            {
                if (chairOn == ',')
                {
                    //Found value
                    onValues.Add(ReadValue(valueStr.ToString()));
                    valueStr.Clear();
                }
                else if (chairOn != '\r')
                {
                    if (oldChar == '\r' && chairOn == '\n')
                    {
                        //Found new row
                        onValues.Add(ReadValue(valueStr.ToString()));
                        valueStr.Clear();
                        values.Add(onValues);
                        // Holds the length of the latest row, which becomes the column count once
                        // all rows have been checked to be equal.
                        xVolume = onValues.Count;
                        onValues = new List<double>();
                    }
                    else
                    {
                        valueStr.Append(chairOn);
                    }
                }
                oldChar = chairOn;
            }

            // For example, "1,2\r\n3,4" ends with "4" still pending, so the second row is added
            // here, while input ending in CR LF adds nothing more.
            if (valueStr.Length > 0 || onValues.Count > 0)
            {
                //Last row without trailing line break
                onValues.Add(ReadValue(valueStr.ToString()));
                values.Add(onValues);
                xVolume = onValues.Count;
            }

            if (values?.Count > 0)
            {
                if (values.Any(r =>
                {
                    return r.Count != values[0].Count;
                }))
                {
                    return null;
                }
            }

            // Empty input reaches this point with no rows and yields a 0 by 0 array rather than
            // null.
            double[,] Values = new double[xVolume, values.Count];
            var x = 0;
            var y = 0;
            foreach (List<double> row in values)
            {
                foreach (double val in row)
                {
                    Values[x, y] = val;
                    ++x;
                }
                ++y;
                x = 0;
            }

            return Values;
        }

        private double ReadValue(string str)
        {
            // Parses with the invariant culture, so the decimal separator is always a period, and
            // "2.5" gives 2.5 under any user locale.
            if (double.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double val))
            {
                return val;
            }
            return double.NaN;
        }

        public string Serialize(ParameterClipboardData clipboardData)
        {
            StringBuilder data = new StringBuilder();
            for (int y = 0; y < clipboardData.YAxisLength; y++)
            {
                string row = string.Empty;
                for (int x = 0; x < clipboardData.XAxisLength; x++)
                {
                    // Writes invariant-culture numbers left to right, then trims the trailing
                    // comma; AppendLine ends every row, the last included, with a line break.
                    row += $"{clipboardData.Values[x, y].ToString(CultureInfo.InvariantCulture)},";
                }
                row = row.TrimEnd(',');
                data.AppendLine(row);
            }

            return data.ToString();
        }
    }
}
