/*
 * Moves numeric grids between the WPF clipboard and ParameterClipboardData. GetParameterData tries
 * formats in a fixed order: first the custom calibration-item object, then CSV, then plain text
 * parsed as tab-separated values. If none yields a grid, it returns an empty 0 by 0 grid tagged
 * None. SetParameterData writes the same grid as both CSV and text, but not in the custom format.
 */
using Calibrations.Interfaces;
using Ixravo.UI.Utils.WpfClipboard.DataFormatParsers;
using System.Windows;

namespace Ixravo.UI.Utils.WpfClipboard
{
    public static class ClipboardHelper
    {
        public static ParameterClipboardData GetParameterData()
        {
            if (Clipboard.ContainsData(PowerCalDataFormats.PowerCalCalibrationItem))
            {
                // The cast throws if data stored under this format is of another type.
                return (ParameterClipboardData)Clipboard.GetData(PowerCalDataFormats.PowerCalCalibrationItem);
            }
            if (Clipboard.ContainsData(PowerCalDataFormats.CommaSeparatedValues))
            {
                CommaSeparatedValueSerializer deserializer = new CommaSeparatedValueSerializer();

                // A ragged CSV grid deserializes to null, fails the pattern test and falls through
                // to the text format.
                if (deserializer.Deserialize(Clipboard.GetData(PowerCalDataFormats.CommaSeparatedValues).ToString()) is double[,] csvData)
                {
                    return new ParameterClipboardData(PowerCalDataFormats.CommaSeparatedValues, csvData);
                }
            }
            if (Clipboard.ContainsData(PowerCalDataFormats.Text))
            {
                TabSeparatedValueSerializer deserializer2 = new TabSeparatedValueSerializer();

                if (deserializer2.DeSerialize(Clipboard.GetData(PowerCalDataFormats.Text).ToString()) is double[,] textData)
                {
                    return new ParameterClipboardData(PowerCalDataFormats.Text, textData);
                }
            }

            // Callers get an empty grid rather than null, but reading Value on it throws because
            // there is no [0, 0] cell.
            return new ParameterClipboardData(PowerCalDataFormats.None, new double[0, 0]);
        }   

        public static void SetParameterData(ParameterClipboardData data)
        {
            CommaSeparatedValueSerializer serializer = new CommaSeparatedValueSerializer();
            TabSeparatedValueSerializer serializer2 = new TabSeparatedValueSerializer();

            DataObject dataObject = new DataObject();
            dataObject.SetData(PowerCalDataFormats.CommaSeparatedValues, serializer.Serialize(data));
            // SetText stores the tab-separated form under the text format, which GetParameterData
            // reads last.
            dataObject.SetText(serializer2.Serialize(data));

            Clipboard.SetDataObject(dataObject);
        }
    }

    /// <summary>
    /// Marked serializable so an instance can be stored as an object under the custom clipboard
    /// format.
    /// </summary>
    [System.Serializable]
    public class ParameterClipboardData
    {
        public string SourceDataFormat { get; }
        public ICalibrationItem TuneCalibrationItem { get; }
        public ICalibrationItem FixedCalibrationItem { get; }
        /// <summary>
        /// These three are set only by the calibration-item constructor; other instances keep null
        /// items and the default ValueType.
        /// </summary>
        public CopiedValueType ValueType { get; }

        public bool IsSingleValue
        {
            get { return XAxisLength == 1 && YAxisLength == 1; }
        }
        public double Value
        {
            get { return Values[0, 0]; }
        }
        /// <summary>
        /// Indexed [x, y], with x along a row and y down the rows, so a pasted grid of 2 rows by 3
        /// columns has XAxisLength 3 and YAxisLength 2.
        /// </summary>
        public double[,] Values { get; }
        public int XAxisLength
        {
            get { return Values.GetLength(0); }
        }
        public int YAxisLength
        {
            get { return Values.GetLength(1); }
        }

        public ParameterClipboardData(string sourceDataFormat, double[,] values)
        {
            this.SourceDataFormat = sourceDataFormat;
            this.Values = values;
        }

        public ParameterClipboardData(ICalibrationItem tuneCalibrationItem, ICalibrationItem fixedCalibrationItem, double[,] values, CopiedValueType valueType)
            : this(PowerCalDataFormats.PowerCalCalibrationItem, values)
        {
            TuneCalibrationItem = tuneCalibrationItem;
            FixedCalibrationItem = fixedCalibrationItem;
            ValueType = valueType;
        }
    }

    public static class PowerCalDataFormats
    {
        public static string PowerCalCalibrationItem = "PowerCalCalibrationItem";
        public static readonly string CommaSeparatedValues = DataFormats.CommaSeparatedValue;
        /// <summary>
        /// None only tags an empty result and is never queried on the clipboard.
        /// </summary>
        public static readonly string None = "NULL";
        public static readonly string Text = DataFormats.Text;
    }
}
