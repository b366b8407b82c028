using Calibrations.BinaryDiff;
using Calibrations.CalibrationItems;
using Calibrations.CalibrationItems.Conversions;
using Calibrations.Exceptions;
using Calibrations.Interfaces;
using Ixravo.Math.Types;
using Ixravo.Templates.Formulas;
using PowerCal.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Calibrations.Images
{
    /// <summary>
    /// A binary calibration image (the controller's calibration bytes as a file) read with its template: each
    /// template parameter names the address, data size and conversion of one calibration item.
    /// </summary>
    public class BinaryCalibrationImage : ICalibrationImage, IBinaryWriteable
    {
        private readonly byte[] _data;
        private readonly Templates.Template _template;
        private readonly Func<string, string, IEnumerable<LinkedPidData>> _getLinkedPids;

        /// <param name="getLinkedPids">The PIDs linked to a parameter of a module (the loader's <c>GetLinkedPids</c>).</param>
        public BinaryCalibrationImage(string calibrationFilePath, Templates.Template template, bool isControllerBigEndian, ILinkedPidRepository linkedPidRepo, Func<string, string, IEnumerable<LinkedPidData>> getLinkedPids)
        {
            _getLinkedPids = getLinkedPids;
            _data = File.ReadAllBytes(calibrationFilePath);
            _template = template;
            CalibrationId = Path.GetFileNameWithoutExtension(calibrationFilePath);
            IsControllerBigEndian = isControllerBigEndian;
            LinkedPidRepo = linkedPidRepo;
        }

        public string CalibrationId { get; set; }
        public bool IsControllerBigEndian { get; }
        public UnitType UnitType => UnitType.PhysicalUnits;
        public int Length => _data.Length;
        public string ModuleType => _template.Name;
        public bool IsCry100Image => false;
        public bool UsesCry100Template { get; set; }
        public ILinkedPidRepository LinkedPidRepo { get; }

        /// <summary>
        /// Writes the image's bytes, as edited. A binary image has no encryption of its own: it is written as is.
        /// </summary>
        public void WriteToStream(Stream pOutStream, bool encrypt) => pOutStream.Write(_data, 0, _data.Length);

        public bool InvokeUpdates() => false;

        public double Read(Scalar scalar) => scalar.Conversion.ToPhysical(ReadRaw(scalar.Address, scalar.DataType));

        public string Read(StringScalar scalar) => Encoding.ASCII.GetString(_data, (int)scalar.Address, (int)scalar.MaximumLength).TrimEnd('\0');

        public FunctionValues Read(Function function)
        {
            return new FunctionValues
            {
                KeyColumn = function.KeyColumn == null ? new double[0] : ReadColumn((Column<double>)function.KeyColumn),
                ValueColumn = ReadColumn((Column<double>)function.ValueColumn),
            };
        }

        public DataTable Read(Map map)
        {
            var table = new DataTable(map.Name);
            for (int col = 0; col < map.ColumnCount; col++)
            {
                table.Columns.Add(col.ToString(), typeof(double));
            }
            for (int row = 0; row < map.RowCount; row++)
            {
                var values = new object[map.ColumnCount];
                for (int col = 0; col < map.ColumnCount; col++)
                {
                    values[col] = map.Conversion.ToPhysical(ReadRaw(map.GetCellAddress(row, col), map.DataType));
                }
                table.Rows.Add(values);
            }
            return table;
        }

        public void Write(Scalar scalar) => WriteRaw(scalar.Address, scalar.DataType, scalar.Conversion.ToRaw(scalar.DataType, scalar.Value));

        public void Write(StringScalar stringScalar)
        {
            var text = new byte[stringScalar.MaximumLength];
            Encoding.ASCII.GetBytes(stringScalar.Value ?? "").Take(text.Length).ToArray().CopyTo(text, 0);
            text.CopyTo(_data, stringScalar.Address);
        }

        public void Write(Function function)
        {
            foreach (var column in new[] { function.KeyColumn, function.ValueColumn }.OfType<Column<double>>())
            {
                for (int i = 0; i < column.Count; i++)
                {
                    WriteRaw(CellAddress(column, i), column.DataType, column.Conversion.ToRaw(column.DataType, column[i]));
                }
            }
        }

        public void Write(Map map)
        {
            for (int row = 0; row < map.RowCount; row++)
            {
                for (int col = 0; col < map.ColumnCount; col++)
                {
                    WriteRaw(map.GetCellAddress(row, col), map.DataType, map.Conversion.ToRaw(map.DataType, Convert.ToDouble(map.Values.Rows[row][col])));
                }
            }
        }

        /// <summary>
        /// The bytes in which this image differs from the fixed image outside every template item: changes that
        /// the template's items can't show or carry.
        /// </summary>
        public IEnumerable<ByteDifference> FindUnsupportedModifications(ICalibrationImage fixedFile)
        {
            var fixedData = ((BinaryCalibrationImage)fixedFile)._data;
            var covered = new bool[System.Math.Max(_data.Length, fixedData.Length)];
            foreach (var (address, size) in LoadCalibration().CalibrationItems.SelectMany(ItemCells))
            {
                for (long a = address; a < address + size && a < covered.Length; a++)
                {
                    covered[a] = true;
                }
            }

            var differences = new List<ByteDifference>();
            for (int address = 0; address < covered.Length; address++)
            {
                byte? value = address < _data.Length ? _data[address] : null;
                byte? fixedValue = address < fixedData.Length ? fixedData[address] : null;
                if (!covered[address] && value != fixedValue)
                {
                    differences.Add(new ByteDifference(address, value, fixedValue));
                }
            }
            return differences;
        }

        /// <summary>
        /// Builds the calibration's items from the template and loads their values from this image. An item that
        /// can't be read is left out and its error kept in the calibration's load errors.
        /// </summary>
        public Calibration LoadCalibration()
        {
            var calibration = new Calibration
            {
                Id = CalibrationId,
                Name = CalibrationId,
                TemplateName = _template.Name,
                TemplatePath = _template.Path,
                TemplateVersion = _template.Version,
                ModuleType = ModuleType,
                IsControllerBigEndian = IsControllerBigEndian,
            };
            var errors = new List<CalibrationItemException>();
            var parameters = _template.Parameters?.Items ?? new object[0];
            var functions = parameters.OfType<Templates.Function>().Select(CreateFunction).ToList();
            var items = new List<BaseCalItem>(functions);
            items.AddRange(parameters.OfType<Templates.Scalar>().Select(CreateScalar));
            items.ForEach(item => Load(item, calibration, errors));
            // The maps come last: their headers are taken from their normalizer functions' values.
            foreach (var map in parameters.OfType<Templates.Map>())
            {
                Load(CreateMap(map, functions), calibration, errors);
            }
            calibration.SetLoadErrors(errors);
            return calibration;
        }

        private void Load(BaseCalItem item, Calibration calibration, IList<CalibrationItemException> errors)
        {
            try
            {
                item.Load(this);
                calibration.AddCalibrationItem(item);
            }
            catch (CalibrationItemException ex)
            {
                errors.Add(ex);
            }
        }

        private double[] ReadColumn(Column<double> column)
        {
            return Enumerable.Range(0, column.Count).Select(i => column.Conversion.ToPhysical(ReadRaw(CellAddress(column, i), column.DataType))).ToArray();
        }

        private static long CellAddress(Column<double> column, int index) => column.Address + (column.DataSize + column.Step) * index;

        private double ReadRaw(long address, Type dataType)
        {
            int size = System.Runtime.InteropServices.Marshal.SizeOf(dataType);
            var bytes = new byte[size];
            Array.Copy(_data, address, bytes, 0, size);
            if (IsControllerBigEndian == BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return NumericTypeConversion.ConvertToType(bytes, dataType);
        }

        private void WriteRaw(long address, Type dataType, double raw)
        {
            var bytes = NumericTypeConversion.GetBytesAsType(raw, dataType);
            if (IsControllerBigEndian == BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            bytes.CopyTo(_data, address);
        }

        private static IEnumerable<(long, int)> ItemCells(BaseCalItem item)
        {
            switch (item)
            {
                case Function function:
                    return new[] { function.KeyColumn, function.ValueColumn }.OfType<Column<double>>()
                        .SelectMany(c => Enumerable.Range(0, c.Count).Select(i => (CellAddress(c, i), c.DataSize)));
                case Map map:
                    return Enumerable.Range(0, map.RowCount)
                        .SelectMany(r => Enumerable.Range(0, map.ColumnCount).Select(c => (map.GetCellAddress(r, c), map.DataSize)));
                case StringScalar text:
                    return new[] { (text.Address, (int)text.MaximumLength) };
                default:
                    return new[] { (item.Address, item.DataSize) };
            }
        }

        /// <summary>
        /// A template scalar wider than a number (more than 8 bytes) holds text.
        /// </summary>
        private BaseCalItem CreateScalar(Templates.Scalar parameter)
        {
            if (parameter.MemoryInfo.DataTypeSize > sizeof(ulong))
            {
                return Describe(new StringScalar { MaximumLength = (uint)parameter.MemoryInfo.DataTypeSize }, parameter.Name, parameter.EngName, parameter.Comment, parameter.Groups, parameter.MemoryInfo, null, null);
            }
            return Describe(new Scalar(), parameter.Name, parameter.EngName, parameter.Comment, parameter.Groups, parameter.MemoryInfo, parameter.Formulas, parameter.Configuration);
        }

        private Function CreateFunction(Templates.Function parameter)
        {
            var valueAxis = parameter.ValueColumnAxis;
            var function = Describe(new Function(), parameter.Name, parameter.EngName, parameter.Comment, parameter.Groups, valueAxis.MemoryInfo, valueAxis.Formulas, valueAxis.Configuration);
            function.Count = (int)valueAxis.Count;
            function.Quadrant = (int)parameter.Quadrant;
            function.ValueColumn = CreateColumn(parameter, valueAxis);
            if (parameter.KeyColumnAxis != null)
            {
                function.KeyColumn = CreateColumn(parameter, parameter.KeyColumnAxis);
            }
            return function;
        }

        private Column<double> CreateColumn(Templates.Function parameter, Templates.AxisDescription axis)
        {
            var column = Describe(new Column<double>((int)axis.Count), parameter.Name, (parameter.EngName ?? parameter.Name) + "." + axis.Axis, null, null, axis.MemoryInfo, axis.Formulas, axis.Configuration);
            column.Header = axis.Header;
            column.IsReadOnly = axis.ReadOnly;
            column.Step = axis.MemoryInfo.StepCountSpecified ? (int)axis.MemoryInfo.StepCount : 0;
            return column;
        }

        /// <summary>
        /// A map's first normalizer names the function of its rows, the second the function of its columns; a
        /// normalizer that names no function of the template gives one row (or column).
        /// </summary>
        private Map CreateMap(Templates.Map parameter, IList<Function> functions)
        {
            var map = Describe(new Map(), parameter.Name, parameter.EngName, parameter.Comment, parameter.Groups, parameter.MemoryInfo, parameter.Formulas, parameter.Configuration);
            Function Normalizer(int index) => functions.FirstOrDefault(f => f.Name == parameter.Normalizer?.ElementAtOrDefault(index)?.Header);
            var rows = Normalizer(0);
            var columns = Normalizer(1);
            map.RowCount = rows?.Count ?? 1;
            map.ColumnCount = columns?.Count ?? 1;
            map.RowLabel = parameter.Normalizer?.ElementAtOrDefault(0)?.Header;
            map.ColumnLabel = parameter.Normalizer?.ElementAtOrDefault(1)?.Header;
            map.Step = parameter.MemoryInfo.StepCountSpecified ? (int)parameter.MemoryInfo.StepCount : 0;
            map.RowNormalizer = rows;
            map.ColumnNormalizer = columns;
            return map;
        }

        private T Describe<T>(T item, string name, string engName, string comment, Templates.Groups groups, Templates.MemoryInfo memory, Templates.Formulas formulas, Templates.Configuration configuration) where T : BaseCalItem
        {
            item.Id = engName ?? name;
            item.Name = name;
            item.AlternateName = engName;
            item.Description = comment;
            item.Comment = comment;
            item.ModuleType = ModuleType;
            item.Address = memory.LongAddress;
            item.DataType = DataTypeOfSize(memory.DataTypeSize);
            if (formulas?.ToIFormula() is TextFormula formula)
            {
                item.Conversion = new ExpressionConversion(formula.PhysicalFormula, formula.InverseFormula);
            }
            if (!string.IsNullOrWhiteSpace(configuration?.DisplayFormat))
            {
                item.DisplayFormat = configuration.DisplayFormat;
            }
            foreach (var pid in _getLinkedPids(name, ModuleType))
            {
                item.LinkedPids.Add(pid);
            }
            foreach (var group in groups?.Group ?? new Templates.Group[0])
            {
                item.Groups.Add(new CalGroup { Name = group.Name });
            }
            return item;
        }

        private static Type DataTypeOfSize(int size)
        {
            switch (size)
            {
                case 1: return typeof(byte);
                case 2: return typeof(ushort);
                case 4: return typeof(uint);
                default: return typeof(ulong);
            }
        }
    }
}
