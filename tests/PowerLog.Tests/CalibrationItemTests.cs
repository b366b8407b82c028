using Calibrations;
using Calibrations.CalibrationItems;
using Calibrations.CalibrationItems.Conversions;
using Calibrations.CalibrationItems.EventArgs;
using Calibrations.CalibrationItems.Units;
using Calibrations.ChangeLog;
using Calibrations.Exceptions;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using UnitConversion.Conversion;
using UnitConversion.DataInteraction;
using Xunit;

namespace PowerLog.Tests
{
    public class CalibrationItemTests
    {
        private static Column<double> DoubleColumn(long address, Type dataType, int step, params double[] values)
        {
            var column = new Column<double>(values.Length) { Address = address, DataType = dataType, Step = step };
            column.SetValues(values);
            return column;
        }

        private static Calibrations.CalibrationItems.Map SparkMap(double cell)
        {
            var values = new DataTable();
            values.Columns.Add(new DataColumn("0", typeof(double)));
            values.Columns.Add(new DataColumn("1", typeof(double)));
            values.Rows.Add(10.0, 12.0);
            values.Rows.Add(14.0, cell);
            return new Calibrations.CalibrationItems.Map
            {
                Id = "spark", Name = "Spark advance", Address = 0x400, DataType = typeof(ushort),
                RowCount = 2, ColumnCount = 2, Values = values,
                Conversion = new ExpressionConversion("x*0.5-23.5", "(x+23.5)*2"),
            };
        }

        [Fact]
        public void ConvertsRawAndPhysicalValuesAndRefusesWhatDoesNotFit()
        {
            var expression = new ExpressionConversion("x*0.5-23.5", "(x+23.5)*2");
            Assert.Equal(26.5, expression.ToPhysical(100), 9);
            Assert.Equal(100, expression.ToRaw(typeof(byte), 26.4));
            Assert.Equal(99.8, expression.ToRaw(typeof(float), 26.4), 9);
            var tooBig = Assert.Throws<UnsupportedConversionException>(() => expression.ToRaw(typeof(byte), 120));
            Assert.IsType<OverflowException>(tooBig.InnerException);
            var power = new ExpressionConversion("x^2", "x^0.5");
            Assert.Equal((256.0, 16.0), (power.ToPhysical(16), power.ToRaw(typeof(byte), 256)));

            var invalid = new Expression("x*/2");
            Assert.False(invalid.IsValid);
            Assert.NotNull(invalid.ValidationError);
            Assert.False(new Expression("y*2").IsValid);
            Assert.Equal("Text expression is null.", new Expression(null).ValidationError);

            var linear = new RationalCoeffsConversion(0, 2, 0, 0, 0, 1);
            Assert.Equal(20, linear.ToRaw(typeof(byte), 10));
            Assert.Equal(10, linear.ToPhysical(20), 9);
            var square = new RationalCoeffsConversion(1, 0, 0, 0, 0, 1);
            Assert.Equal(16, square.ToRaw(typeof(byte), 4));
            Assert.True(double.IsNaN(square.ToPhysical(16)));
        }

        [Fact]
        public void ComputesMapHeadersFromItsNormalizers()
        {
            var byIndex = new Calibrations.CalibrationItems.Function
            {
                KeyColumn = DoubleColumn(0x500, typeof(byte), 0, 2, 3, 4, 5),
                ValueColumn = DoubleColumn(0x510, typeof(byte), 0, 100, 200, 300, 400),
                Count = 4, MinEntryForIndexValue = 1,
            };
            var labels = new Column<string>(3);
            labels.SetValues(new[] { "Low", "Mid", "High" });
            var map = new Calibrations.CalibrationItems.Map { RowCount = 4, ColumnCount = 3 };
            map.RowNormalizer = byIndex;
            map.ColumnNormalizer = new Calibrations.CalibrationItems.Function { ValueColumn = labels };

            Assert.Equal(new[] { 100.0, 200, 300, 400 }, map.RowHeaders.Select(h => h.Value));
            Assert.Equal(new[] { "Low", "Mid", "High" }, map.ColumnHeaders.Select(h => h.Text));

            byIndex.Quadrant = 1;
            byIndex.ValueColumn.DisplayFormat = "0";
            map.InvalidateRowHeaders();
            Assert.Equal(new[] { "400", "300", "200", "100" }, map.RowHeaders.Select(h => h.Text));

            var plain = new Calibrations.CalibrationItems.Function { ValueColumn = DoubleColumn(0x520, typeof(byte), 0, 7, 8) };
            map.RowNormalizer = plain;
            Assert.Equal(new[] { 7.0, 8, 0, 0 }, map.RowHeaders.Select(h => h.Value));
        }

        [Fact]
        public void ComputesCellAddressesAndRawValues()
        {
            var map = SparkMap(26.5);
            Assert.Equal(0x400 + 2 * 2 + 2, map.GetCellAddress(1, 1));
            map.IsRowAligned = false;
            Assert.Equal(0x400 + 2 * 2 + 2, map.GetCellAddress(1, 1));
            Assert.Equal(0x400 + 2 * 2, map.GetCellAddress(0, 1));
            Assert.Equal(100, map.GetRawCellValue(1, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => map.GetCellAddress(2, 0));

            var function = new Calibrations.CalibrationItems.Function
            {
                KeyColumn = DoubleColumn(0x300, typeof(byte), 1, 0, 10, 20, 30),
                ValueColumn = DoubleColumn(0x310, typeof(ushort), 0, 5, 6, 7, 8),
                Count = 4,
            };
            function.ValueColumn.Conversion = new ExpressionConversion("x*0.25", "x/0.25");
            Assert.Equal(0x304, function.GetCellAddress(0, 2));
            Assert.Equal(0x316, function.GetCellAddress(1, 3));
            Assert.Throws<ArgumentOutOfRangeException>(() => function.GetCellAddress(2, 0));
            Assert.Equal(32, function.GetValueRawCellValue(3));
            Assert.Equal(30, function.GetKeyRawCellValue(3));
            Assert.Throws<ArgumentOutOfRangeException>(() => function.GetKeyRawCellValue(4));

            var scalar = new Scalar { Value = 850, DataType = typeof(short), Conversion = new ExpressionConversion("x*0.25", "x/0.25") };
            Assert.Equal(3400, scalar.GetRawValue());
            scalar.Value = -10;
            Assert.Equal(0xFFD8, scalar.GetRawValue());
            Assert.Throws<NotSupportedException>(() => new Column<string>(1).GetRawValue(0));
        }

        [Fact]
        public void ConvertsTheUnitsOfAnItem()
        {
            var core = new UnitConversionCore(new CachedUnitConversionDataContext());
            var scalar = new Scalar { Value = 100, MinValue = 0, MaxValue = 500, Units = new CalibrationUnit(core, "kPa") };
            var psi = scalar.Units.ConvertibleOptions.Single(u => u.UnitAbbreviation == "psi");

            scalar.ConvertUnits(psi);
            Assert.Equal((14.503773773, 72.518868865), (Math.Round(scalar.Value, 9), Math.Round(scalar.MaxValue, 9)));
            Assert.Same(psi, scalar.Units.CurrentUnit);
            scalar.ConvertUnits(scalar.Units.DefaultUnit);
            Assert.Equal(100, scalar.Value, 9);

            var map = SparkMap(20);
            map.Units = new CalibrationUnit(core, "degC");
            map.ConvertUnits(map.Units.FindUnit(core.GetDatabaseUnit("degF")));
            Assert.Equal(68, (double)map.Values.Rows[1][1], 9);
            Assert.Equal(50, (double)map.Values.Rows[0][0], 9);
        }

        [Fact]
        public void AFunctionAnnouncesItsColumnChangesAndLetsThemBeVetoed()
        {
            var values = DoubleColumn(0x310, typeof(ushort), 0, 1, 2, 3);
            var function = new Calibrations.CalibrationItems.Function { ValueColumn = values, Count = 3 };
            var changes = new List<FunctionValueChangedEventArgs>();
            function.ValueChanged += (s, e) => changes.Add(e);
            function.PreviewValueChange += (s, e) => e.CancelChange = (double)e.NewValue > 100;

            values[0] = 50;
            values[1] = 500;
            Assert.Equal(new[] { 50.0, 2, 3 }, values.Values.Select(v => v.Value));
            var change = Assert.Single(changes);
            Assert.Equal((1.0, 50.0), ((double)change.OldValue, (double)change.NewValue));
            Assert.Same(values, change.Column);

            values.SetValues(new[] { 4.0, 5, 6 });
            values[2] = 600;
            values.Values[1].Value = 60;
            Assert.Equal(new[] { 4.0, 60, 6 }, values.Values.Select(v => v.Value));
            Assert.Equal(2, changes.Count);
        }

        [Fact]
        public void WritesTheChangeLogOfATuneAndGroupsTunesIntoAVehicle()
        {
            Calibration Calibration(double idle, double cell)
            {
                var calibration = new Calibration { ModuleType = "E38" };
                calibration.AddCalibrationItem(new Scalar { Id = "idle", Name = "Idle speed", Value = idle, DisplayFormat = "0", Address = 0x1A0 });
                calibration.AddCalibrationItem(new Scalar { Id = "fan", Name = "Fan on", Value = 95 });
                calibration.AddCalibrationItem(SparkMap(cell));
                return calibration;
            }
            var tune = new Tune { Calibration = Calibration(850, 30), FixedCalibration = Calibration(800, 26.5) };
            tune.Calibration.AddCalibrationItem(new Scalar { Id = "new", Name = "Launch rpm" });
            var path = LogFileTests.TempFile(".html");

            new HtmlChangeLog { TunedCalibrationName = "Tuned", FixedCalibrationName = "Stock", ShowAddress = true }.CreateCalibrationLog(tune, path);
            var html = File.ReadAllText(path);
            File.Delete(path);
            Assert.Contains("<h4>Idle speed (0x1A0)</h4>", html);
            Assert.Contains("<td style=\"color: red\">850</td>", html);
            Assert.Contains("<td>800</td>", html);
            Assert.Contains("<h4>Spark advance (0x400)</h4>", html);
            Assert.Contains("<h4>Launch rpm (0xFFFFFFFFFFFFFFFF) -- No fixed value available for comparison.</h4>", html);
            Assert.DoesNotContain("Fan on", html);
            Assert.Throws<ArgumentNullException>(() => new HtmlChangeLog().CreateCalibrationLog(new Tune(), path));

            var vehicle = new Vehicle();
            vehicle.AddTune(tune);
            var second = new Tune { Calibration = new Calibration { ModuleType = "e38" } };
            var duplicate = Assert.Throws<TuneException>(() => vehicle.AddTune(second));
            Assert.StartsWith("Duplicate tune candidate for controller type e38", duplicate.Message);
            vehicle.AddTune(new Tune { Calibration = new Calibration { ModuleType = "T87" } });
            Assert.Equal(new[] { "E38", "T87" }, vehicle.Tunes.Select(t => t.ModuleType));
        }
    }
}
