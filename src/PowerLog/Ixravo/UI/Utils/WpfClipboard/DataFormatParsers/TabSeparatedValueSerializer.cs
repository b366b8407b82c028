/*
 * Converts between tab-separated text and a double grid indexed [column, row], the form used for
 * the clipboard's plain-text format. Parsing follows the CSV scanner with tabs as separators. A
 * short last row is padded with NaN to the previous row's length, and input without a line break
 * becomes a single row. Unlike the CSV serializer, numbers are parsed and written with the current
 * culture.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ixravo.UI.Utils.WpfClipboard.DataFormatParsers
{
    public class TabSeparatedValueSerializer
    {
        public double[,] DeSerialize(string data)
        {
            List<List<double>> values = new List<List<double>>();
            List<double> onValues = new List<double>();
            var xVolume = 0;
            var valueStr = new StringBuilder();

            char oldChar = ' ';
            foreach (char chairOn in data)
            {
                if (chairOn == '\t')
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

            // A trailing empty cell is not added, so "1\t2\t" yields two values while "1\t2\t3"
            // yields three.
            if (!string.IsNullOrEmpty(valueStr.ToString()))
                onValues.Add(ReadValue(valueStr.ToString()));

            // Without any CR LF the whole input is one row, even when empty, so empty input gives
            // a 0 by 1 array.
            if (values.Count == 0)
            {
                values.Add(onValues);
                xVolume = onValues.Count;
            }
            else if (onValues.Count > 0)
            {
                // For example, rows of 3 values followed by a last line of "7" pad that row to 7,
                // NaN, NaN; a longer last row is left as it is and then fails the length check.
                while (onValues.Count < xVolume)
                {
                    onValues.Add(double.NaN);
                }
                values.Add(onValues);
            }

            // Earlier rows are never padded, so differing lengths among them still make the result
            // null.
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
            if (double.TryParse(str, out double val))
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
                for (int x = 0; x < clipboardData.XAxisLength; x++)
                {
                    // The first cell gets no leading tab, and no line break follows the last row,
                    // so the output has no trailing newline.
                    if (x == 0)
                        data.Append(clipboardData.Values[x, y]);
                    else
                    {
                        data.Append($"\t{clipboardData.Values[x, y]}");
                    }
                }
                if (y != clipboardData.YAxisLength - 1)
                {
                    data.Append(System.Environment.NewLine);
                }
            }

            return data.ToString();
        }
    }
}
