/*
 * Writes an HTML report that compares each item of a tune's calibration with the item of the same
 * ID in its fixed calibration. CreateCalibrationLog writes a fixed header, then streams one block
 * per item from the lazy TuneItemsToHtmlLogs iterator, and then closes the document. An
 * InsertChangeLogEntry overload, chosen by item kind, builds each block. Every value cell comes
 * from CreateHtmlLogValueElement, which colors tuned values by their difference from the fixed
 * value. TunedCalibrationName, FixedCalibrationName and ShowAddress are read while blocks are
 * built, so they should be set before writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calibrations.CalibrationItems;

namespace Calibrations.ChangeLog
{
    public class HtmlChangeLog
    {
        public string TunedCalibrationName { get; set; }
        public string FixedCalibrationName { get; set; }
        public bool ShowAddress { get; set; }

        public void CreateCalibrationLog(Tune tune, string outputFilePath)
        {
            if (tune?.Calibration == null || tune.FixedCalibration == null)
            {
                throw new ArgumentNullException("Cannot generate change log. " +
                                                "Tune reference is null or contains a null calibration reference.");
            }
            string[] topLines = {"<!DOCTYPE html>",
                "<html>",
                "<head>",
                "<style>",
                "table {padding-left: 15px; padding-bottom: 10px}",
                "td {text-align: right; padding-left: 10px}",
                "</style>",
                "</head>",
                "<body>",
            };
            string[] botLines = {"</body>",
                "</html>",
            };
            // FileMode.Create overwrites an existing file. The using blocks flush and close the
            // writer and stream when they end, even if an entry throws.
            using (var stream = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
            using (var writer = new StreamWriter(stream))
            {
                // Local function that shares the writer, so each line goes straight to the file.
                void WriteLines(IEnumerable<string> lines)
                {
                    foreach (string line in lines)
                    {
                        writer.WriteLine(line);
                    }
                }
                WriteLines(topLines);
                // Items are compared only as MoveNext advances, so an exception during a
                // comparison surfaces after part of the file is already written.
                IEnumerator<IEnumerable<string>> logEntries = TuneItemsToHtmlLogs(tune);
                while (logEntries.MoveNext())
                {
                    WriteLines(logEntries.Current);
                }
                WriteLines(botLines);
            }
        }

        /// <summary>
        /// Yields one list of HTML lines for each item that is either missing from the fixed
        /// calibration or differs from it; unchanged items yield nothing.
        /// </summary>
        private IEnumerator<IEnumerable<string>> TuneItemsToHtmlLogs(Tune tune)
        {
            foreach (var item in tune.Calibration.CalibrationItems)
            {
                // The fixed item is found by the tuned item's ID, and a null result takes the
                // first branch below.
                var compItem = (BaseCalItem) tune.FixedCalibration.FindCalibrationItem(item.Id);
                var logEntry = new List<string>();
                if (compItem == null)
                {
                    logEntry.Add($"<h4>{item.Name}{GetAddressLabel(item)}" +
                                 " -- No fixed value available for comparison.</h4>");
                }
                else if (IsModified(item, compItem))
                {
                    logEntry.Add($"<h4>{item.Name}{GetAddressLabel(item)}</h4>");
                    logEntry.Add("<table>");
                    InsertChangeLogEntry(logEntry, item, compItem);
                    logEntry.Add("</table>");
                }
                else
                {
                    logEntry = null;
                }
                if (logEntry != null)
                {
                    yield return logEntry;
                }
            }
        }

        /// <summary>
        /// Returns an empty string when ShowAddress is off. Functions show their column addresses
        /// instead of their own.
        /// </summary>
        private string GetAddressLabel(BaseCalItem calItem)
        {
            string label;
            if (!ShowAddress)
            {
                label = "";
            }
            else if (calItem is Function function)
            {
                label = GetAddressLabel(function);
            }
            else
            {
                // For example, address 4096 gives " (0x1000)".
                label = $" (0x{calItem.Address:X})";
            }
            return label;
        }

        /// <summary>
        /// Lists the value column before the key column and adds the comma only when both exist.
        /// For example, a value column at 0x10 and a key column at 0x20 give " (value column: 0x10,
        /// key column: 0x20)"; with neither column the label is " ()".
        /// </summary>
        private string GetAddressLabel(Function function)
        {
            string keyStr = function.KeyColumn != null ? $"key column: 0x{function.KeyColumn.Address:X}" : "";
            string valueStr = function.ValueColumn != null ? $"value column: 0x{function.ValueColumn.Address:X}" : "";
            string sep = function.KeyColumn != null && function.ValueColumn != null ? ", " : "";
            return " (" + valueStr + sep + keyStr + ")";
        }

        /// <summary>
        /// In the fixed column the fixed value is shown plainly. In the tuned column, a value equal
        /// to the fixed one shows as dashes, and a differing value is red if higher and blue if
        /// lower. For example, 1.5 against 1.0 with format "0.0000" gives a red 1.5000 cell.
        /// </summary>
        private string CreateHtmlLogValueElement(double value, double fixedValue, bool showFixedValue,
            string displayFormat)
        {
            string colorAttribute = "";
            string label;
            if (showFixedValue)
            {
                label = fixedValue.ToString(displayFormat);
            }
            else
            {
                double diff = value - fixedValue;
                bool equal = diff == 0;
                colorAttribute = diff == 0 ? "" : $" style=\"color: {(diff > 0 ? "red" : "blue")}\"";
                label = equal ? "------" : value.ToString(displayFormat);
            }
            return $"\t\t<td{colorAttribute}>{label}</td>";
        }

        /// <summary>
        /// Any difference reported by the tuned item's ValuesAreEqual counts as a modification.
        /// </summary>
        public static bool IsModified(BaseCalItem calItem, BaseCalItem fixedCalItem)
        {
            return !calItem.ValuesAreEqual(fixedCalItem);
        }

        /// <summary>
        /// Both items must be the same kind, Function, Map or Scalar; otherwise a plain text notice
        /// is added inside the table.
        /// </summary>
        private void InsertChangeLogEntry(List<string> logEntry, BaseCalItem calItem, BaseCalItem fixedCalItem)
        {
            if (calItem is Function function && fixedCalItem is Function fixedFunction)
            {
                InsertChangeLogEntry(logEntry, function, fixedFunction);
            }
            else if (calItem is Map map && fixedCalItem is Map fixedMap)
            {
                InsertChangeLogEntry(logEntry, map, fixedMap);
            }
            else if (calItem is Scalar scalar && fixedCalItem is Scalar fixedScalar)
            {
                InsertChangeLogEntry(logEntry, scalar, fixedScalar);
            }
            else
            {
                logEntry.Add("Couldn't create comparison. Invalid or mismatched parameter types for tuned/fixed " +
                             "values.");
            }
        }

        /// <summary>
        /// Builds one table row holding two nested tables side by side, tuned first and fixed
        /// second. Each lists a value cell and then a key cell per entry, from the highest index
        /// down.
        /// </summary>
        private void InsertChangeLogEntry(List<string> logEntry, Function tuneFunction, Function fixedFunction)
        {
            logEntry.Add("\t<tr>");
            for (int i = 0; i < 2; i++)
            {
                var isFixed = (i > 0);
                string label = isFixed ? FixedCalibrationName : TunedCalibrationName;
                logEntry.Add("\t<td>");
                logEntry.Add("\t\t<table>");
                logEntry.Add("\t\t\t<tr>");
                logEntry.Add("\t\t\t\t<td colspan=\"2\" style=\"text-align: left;padding-left: 0px\">" + label + "</td>");
                logEntry.Add("\t\t\t</tr>");
                // The tuned function's Count bounds both passes, so the fixed function's columns
                // are read at the same indices.
                for (int id = tuneFunction.Count-1; id >= 0; id--)
                {
                    logEntry.Add("\t\t\t<tr>");
                    // A cell is written only when both the tuned and the fixed entries are
                    // doubles; otherwise that cell is left out of the row.
                    if (tuneFunction.ValueColumn?[id] is double valueD)
                    {
                        if (fixedFunction.ValueColumn?[id] is double valueF)
                        {
                            logEntry.Add("\t\t" + CreateHtmlLogValueElement(valueD, valueF, isFixed,
                                tuneFunction.DisplayFormat));
                        }
                    }
                    if (tuneFunction.KeyColumn?[id] is double keyD)
                    {
                        if (fixedFunction.KeyColumn?[id] is double keyF)
                        {
                            logEntry.Add("\t\t" + CreateHtmlLogValueElement(keyD, keyF, isFixed,
                                tuneFunction.DisplayFormat));
                        }
                    }
                    logEntry.Add("\t\t\t</tr>");
                }
                logEntry.Add("\t\t</table>");
                logEntry.Add("\t</td>");
            }
            logEntry.Add("\t</tr>");
        }

        /// <summary>
        /// Writes the tuned grid and then the fixed grid, one below the other. Each sits under a
        /// label row spanning all columns, lists rows from last to first, and ends with an empty
        /// spacer row.
        /// </summary>
        private void InsertChangeLogEntry(List<string> logEntry, Map tuneMap, Map fixedMap)
        {
            for (int i = 0; i < 2; i++)
            {
                var isFixed = (i > 0);
                string label = isFixed ? FixedCalibrationName : TunedCalibrationName;
                logEntry.Add("\t<tr>");
                float padding = 0;
                logEntry.Add($"\t\t<td colspan=\"{tuneMap.ColumnCount}\" style=\"text-align: left;padding-left: {padding}px\">{label}</td>");
                logEntry.Add("\t</tr>");
                for (int rowId = tuneMap.RowCount - 1; rowId >= 0; rowId--)
                {
                    logEntry.Add("\t<tr>");
                    for (int colId = 0; colId < tuneMap.ColumnCount; colId++)
                    {
                        // Entries are unboxed as double, and the fixed map is read using the tuned
                        // map's row and column counts.
                        var value = (double)tuneMap.Values.Rows[rowId][colId];
                        var fixedValue = (double)fixedMap.Values.Rows[rowId][colId];
                        logEntry.Add(CreateHtmlLogValueElement(value, fixedValue, isFixed, tuneMap.DisplayFormat));
                    }
                    logEntry.Add("\t</tr>");
                }
                logEntry.Add("\t\t<tr height=\"10px\" />");
            }
        }

        /// <summary>
        /// Writes a header row naming both calibrations, then one row with the colored tuned value
        /// beside the plain fixed value.
        /// </summary>
        private void InsertChangeLogEntry(List<string> logEntry, Scalar tuneScalar, Scalar fixedScalar)
        {
            logEntry.Add("\t<tr>");
            logEntry.Add("\t\t<td>" + TunedCalibrationName + "</td>");
            logEntry.Add("\t\t<td>" + FixedCalibrationName + "</td>");
            logEntry.Add("\t</tr>");
            logEntry.Add("\t<tr>");
            logEntry.Add(CreateHtmlLogValueElement(tuneScalar.Value, fixedScalar.Value, false,
                tuneScalar.DisplayFormat));
            logEntry.Add(CreateHtmlLogValueElement(tuneScalar.Value, fixedScalar.Value, true,
                tuneScalar.DisplayFormat));
            logEntry.Add("\t</tr>");
        }
    }
}
