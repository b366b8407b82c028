using Calibrations.CalibrationItems;
using Calibrations.CalibrationItems.Conversions;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.PowerCal.ViewModels.Scalars;
using Ixravo.PowerCal.ViewModels.SerializeHelp;
using Ixravo.PowerCal.ViewModels.StatusBar;
using Ixravo.PowerCal.ViewModels.Support;
using Ixravo.UI.Utils.WpfClipboard;
using Ixravo.UI.Utils.WpfClipboard.DataFormatParsers;
using PowerCalViewModels.Replay;
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace PowerLog.Tests
{
    public class CalibrationEditorTests
    {
        private static Column<double> DoubleColumn(long address, params double[] values)
        {
            var column = new Column<double>(values.Length) { Address = address, DataType = typeof(ushort), Step = 2 };
            column.SetValues(values);
            return column;
        }

        internal static Function Normalizer(string id, long address, params double[] values) =>
            new Function { Id = id, Name = id, ModuleType = "E38", Count = values.Length, ValueColumn = DoubleColumn(address, values) };

        internal static Map SparkMap(double[,] cells)
        {
            var values = new DataTable();
            for (int x = 0; x < cells.GetLength(1); x++)
            {
                values.Columns.Add(new DataColumn(x.ToString(), typeof(double)));
            }
            for (int y = 0; y < cells.GetLength(0); y++)
            {
                values.Rows.Add(Enumerable.Range(0, cells.GetLength(1)).Select(x => (object)cells[y, x]).ToArray());
            }
            return new Map
            {
                Id = "spark", Name = "Spark advance", ModuleType = "E38", Address = 0x400, DataType = typeof(ushort),
                RowCount = cells.GetLength(0), ColumnCount = cells.GetLength(1), Values = values, Quadrant = 2,
                MinValue = -100, MaxValue = 1000,
                ColumnNormalizer = Normalizer("rpm", 0x500, Enumerable.Range(1, cells.GetLength(1)).Select(i => i * 1000.0).ToArray()),
                RowNormalizer = Normalizer("load", 0x600, Enumerable.Range(1, cells.GetLength(0)).Select(i => i * 10.0).ToArray()),
            };
        }

        [Fact]
        public void TheFactoryBuildsAViewModelForEachKindOfItemWithItsFixedCounterpart()
        {
            var factory = TuneItemViewModelFactory.Instance;
            factory.ClearRegistry();
            var scalar = (ScalarTuneItemViewModel)factory.New(
                new Scalar { Id = "idle", Name = "Idle", ModuleType = "E38", Value = 850, MinValue = 0, MaxValue = 2000 },
                new Scalar { Id = "idle", Name = "Idle", ModuleType = "E38", Value = 800, MinValue = 0, MaxValue = 2000 });
            Assert.Equal((850.0, 800.0), (scalar.Value, scalar.FixedValue));
            Assert.True(scalar.IsChangedFromFixed);
            var alone = (ScalarTuneItemViewModel)factory.New(new Scalar { Id = "rev", Name = "Rev limit", ModuleType = "E38", Value = 6000, MaxValue = 8000 });
            Assert.True(alone.UpdateFixedCalItem(new Scalar { Id = "rev", Name = "Rev limit", ModuleType = "E38", Value = 6500, MaxValue = 8000 }, out _));
            Assert.Equal(6500.0, alone.FixedValue);

            var text = (StringScalarTuneItemViewModel)factory.New(new StringScalar { Id = "vin", Name = "VIN", ModuleType = "E38", Value = "ABC" });
            Assert.Equal("ABC", text.GetValue());

            var map = (MapTuneItemViewModel)factory.New(SparkMap(new double[,] { { 1, 2 }, { 3, 4 } }), SparkMap(new double[,] { { 1, 2 }, { 3, 5 } }));
            Assert.Equal(new[] { 1000.0, 2000 }, map.XAxisValues.Select(v => v.Value));
            Assert.True(map.IsChangedFromFixed);
            Assert.IsType<FunctionTuneItemViewModelEx>(map.XAxisNormalizer);
            Assert.Same(map, factory.New(map.TunableCalItem, null, true, tryReusing: true));
        }

        internal static MapTuneItemViewModel MapViewModel(double[,] tune, double[,] fix)
        {
            TuneItemViewModelFactory.Instance.ClearRegistry();
            return (MapTuneItemViewModel)TuneItemViewModelFactory.Instance.New(SparkMap(tune), SparkMap(fix));
        }

        internal static SelectionInformation Select(int left, int top, int width, int height) =>
            new SelectionInformation(
                (from y in Enumerable.Range(top, height) from x in Enumerable.Range(left, width) select new UtilsStd.Index(x, y)).ToList(),
                width, height);

        internal static double[,] Cells(MapTuneItemViewModel map) =>
            Matrix(map.Values.Rows.Count, map.Values.Columns.Count, (y, x) => ((MapValueViewModel)map.Values.Rows[y][x]).CurrentValue);

        internal static double[,] Matrix(int rows, int columns, Func<int, int, double> cell)
        {
            var result = new double[rows, columns];
            for (int y = 0; y < rows; y++)
                for (int x = 0; x < columns; x++)
                    result[y, x] = cell(y, x);
            return result;
        }

        [Fact]
        public void MapCommandsEditTheSelectionAndAreUndoneAndRedone()
        {
            var map = MapViewModel(new double[,] { { 10, 10, 10 }, { 20, 20, 20 }, { 30, 60, 90 } }, new double[,] { { 10, 10, 10 }, { 20, 20, 20 }, { 30, 30, 30 } });
            var commands = map.CalibrationCommands;
            var spark = (Map)map.TunableCalItem;

            map.CurrentSelection = Select(0, 0, 2, 1);
            commands.AddCommand.Execute(5.0);
            commands.MultiplyCommand.Execute(2.0);
            commands.AddPercentCommand.Execute(10.0);
            Assert.Equal(new double[,] { { 33, 33, 10 }, { 20, 20, 20 }, { 30, 60, 90 } }, Cells(map));
            Assert.Equal(33.0, (double)spark.Values.Rows[0][1], 9);

            map.CurrentSelection = Select(1, 1, 1, 1);
            commands.SubtractCommand.Execute(4.0);
            commands.DivideCommand.Execute(2.0);
            commands.SubtractPercentCommand.Execute(50.0);
            commands.IncrementCommand.Execute(IncrementType.Minor);
            Assert.Equal(5.0, ((MapValueViewModel)map.Values.Rows[1][1]).CurrentValue, 9);
            commands.SetValueCommand.Execute(7.0);
            commands.DecrementCommand.Execute(IncrementType.Major);
            Assert.Equal(6.0, ((MapValueViewModel)map.Values.Rows[1][1]).CurrentValue, 9);

            commands.UndoCommand.Execute(null);
            commands.UndoCommand.Execute(null);
            Assert.Equal(5.0, ((MapValueViewModel)map.Values.Rows[1][1]).CurrentValue, 9);
            commands.RedoCommand.Execute(null);
            Assert.Equal(7.0, ((MapValueViewModel)map.Values.Rows[1][1]).CurrentValue, 9);

            map.CurrentSelection = Select(1, 2, 1, 1);
            commands.SetValueCommand.Execute(1.0);
            map.CurrentSelection = Select(0, 2, 2, 1);
            Assert.False(commands.LinearBlendCommand.CanExecute("Horizontal"));
            map.CurrentSelection = Select(0, 2, 3, 1);
            Assert.True(commands.LinearBlendCommand.CanExecute("Horizontal"));
            Assert.False(commands.LinearBlendCommand.CanExecute("Vertical"));
            commands.LinearBlendCommand.Execute("Horizontal");
            Assert.Equal(new double[] { 30, 60, 90 }, Enumerable.Range(0, 3).Select(x => ((MapValueViewModel)map.Values.Rows[2][x]).CurrentValue));

            map.CurrentSelection = Select(0, 0, 3, 3);
            commands.SmoothingCommand.Execute(1.0);
            Assert.NotEqual(7.0, ((MapValueViewModel)map.Values.Rows[1][1]).CurrentValue);
            commands.UndoCommand.Execute(null);
            Assert.Equal(7.0, ((MapValueViewModel)map.Values.Rows[1][1]).CurrentValue, 9);

            commands.RestoreFixedValuesCommand.Execute(true);
            Assert.Equal(new double[,] { { 10, 10, 10 }, { 20, 20, 20 }, { 30, 30, 30 } }, Cells(map));
            Assert.False(map.IsChangedFromFixed);
        }

        [Fact]
        public void AMapCellCanBeSetToZero()
        {
            var map = MapViewModel(new double[,] { { 1, 2 }, { 3, 4 } }, new double[,] { { 1, 2 }, { 3, 4 } });
            map.CurrentSelection = Select(1, 0, 1, 1);
            Assert.True(map.CalibrationCommands.SetValueCommand.CanExecute(0.0));
            map.CalibrationCommands.SetValueCommand.Execute(0.0);
            Assert.Equal(new double[,] { { 1, 0 }, { 3, 4 } }, Cells(map));
        }

        private static Function Curve(params double[] values) => new Function
        {
            Id = "curve", Name = "Fan curve", ModuleType = "E38", Count = values.Length, MinValue = 0, MaxValue = 100,
            KeyColumn = DoubleColumn(0x700, 10, 20, 30, 40), ValueColumn = DoubleColumn(0x710, values),
        };

        private static double[] FunctionValues(FunctionTuneItemViewModelEx function) =>
            Enumerable.Range(0, function.FunctionValues.Rows.Count)
                .Select(y => (double)((ICellValueViewModel)function.FunctionValues.Rows[y][function.ValuesColumnIndex]).Value).ToArray();

        [Fact]
        public void FunctionCommandsEditAColumnRunUnlessReadOnly()
        {
            TuneItemViewModelFactory.Instance.ClearRegistry();
            var function = (FunctionTuneItemViewModelEx)TuneItemViewModelFactory.Instance.New(Curve(5, 0, 0, 20), Curve(0, 0, 0, 20));
            var commands = function.CalibrationCommands;
            int column = function.ValuesColumnIndex;

            function.CurrentSelection = new SelectionInformation(Enumerable.Range(0, 4).Select(y => new UtilsStd.Index(column, y)).ToList(), 1, 4);
            Assert.True(commands.LinearBlendCommand.CanExecute(null));
            commands.LinearBlendCommand.Execute(null);
            Assert.Equal(new double[] { 5, 10, 15, 20 }, FunctionValues(function));
            Assert.Equal(new double[] { 5, 10, 15, 20 }, Enumerable.Range(0, 4).Select(i => (double)function.TunableCalItem.ValueColumn.GetAt(i).Value));

            function.CurrentSelection = new SelectionInformation(new[] { new UtilsStd.Index(column, 3) }, 1, 1);
            commands.AddCommand.Execute(10.0);
            Assert.Equal(30.0, FunctionValues(function)[3]);
            commands.UndoCommand.Execute(null);
            Assert.Equal(20.0, FunctionValues(function)[3]);
            commands.UndoCommand.Execute(null);
            Assert.Equal(new double[] { 5, 0, 0, 20 }, FunctionValues(function));

            var first = (ICellValueViewModel)function.FunctionValues.Rows[0][column];
            first.CurrentDisplayMode = CalibrationDisplayMode.PercentageChanged;
            Assert.Equal(0.0, (double)first.Value);

            function.IsReadOnly = true;
            Assert.False(commands.AddCommand.CanExecute(1.0));
            Assert.False(commands.LinearBlendCommand.CanExecute(null));
        }

        [Fact]
        public void AFunctionKeepsOneValueCellPerRowWhenItsFixedItemChanges()
        {
            TuneItemViewModelFactory.Instance.ClearRegistry();
            var function = (FunctionTuneItemViewModelEx)TuneItemViewModelFactory.Instance.New(Curve(5, 0, 0, 20), Curve(0, 0, 0, 20));
            Assert.True(function.UpdateFixedCalItem(Curve(1, 1, 1, 1), out _));
            Assert.Equal(4, function.ValueColumnList.Count);
        }

        [Fact]
        public void ScalarEditsAreClampedRoundedAndValidated()
        {
            TuneItemViewModelFactory.Instance.ClearRegistry();
            Scalar Idle(double value, string conversion, string inverse)
            {
                var idle = new Scalar
                {
                    Id = "idle", Name = "Idle", ModuleType = "E38", DataType = typeof(ushort), Value = value, MinValue = 500, MaxValue = 1500,
                    Conversion = new ExpressionConversion(conversion, inverse),
                };
                idle.ValueDisplayOptions.Add(new Scalar.ScalarDisplayValue(600, "Low"));
                idle.ValueDisplayOptions.Add(new Scalar.ScalarDisplayValue(900, "High"));
                return idle;
            }
            var scalar = (ScalarTuneItemViewModel)TuneItemViewModelFactory.Instance.New(Idle(850, "x*0.25", "x/0.25"), Idle(800, "x*0.5", "x/0.5"));

            scalar.CalibrationCommands.SetValueCommand.Execute(900.1);
            Assert.Equal(900.0, scalar.Value);
            scalar.CalibrationCommands.AddCommand.Execute(1000.0);
            Assert.Equal(1500.0, scalar.Value);
            scalar.CalibrationCommands.UndoCommand.Execute(null);
            Assert.Equal(900.0, scalar.Value);
            Assert.Equal(new[] { "Low", "High" }, scalar.DropDownDataOptions.Select(o => o.Description));
            Assert.Equal(new byte[] { 0x10, 0x0E }, scalar.RawTunedValue);
            Assert.Equal(new byte[] { 0x40, 0x06 }, scalar.RawFixedValue);

            var vin = new StringScalar { Id = "vin", Name = "VIN", ModuleType = "E38", Value = "ABC", MinimumLength = 2, MaximumLength = 4, DisallowedCharacters = "Q" };
            var text = (StringScalarTuneItemViewModel)TuneItemViewModelFactory.Instance.New(vin);
            text.Value = "ABCDEF";
            Assert.Equal("ABCD", text.Value);
            text.Value = "X";
            text.Value = "QQQ";
            Assert.Equal("ABCD", vin.Value);
        }

        [Fact]
        public void CellTracingScalesAThreePointNormalizerPieceByPiece()
        {
            var scale = new LinearPiecewiseScale(new[] { Tuple.Create(1000.0, 0.0), Tuple.Create(2000.0, 1.0), Tuple.Create(4000.0, 2.0) });
            Assert.Equal(0.5, scale.Scale(1500), 9);
            Assert.Equal(1.5, scale.Scale(3000), 9);
            var falling = new LinearPiecewiseScale(new[] { Tuple.Create(80.0, 0.0), Tuple.Create(40.0, 1.0) });
            Assert.Equal(0.25, falling.Scale(70), 9);
            Assert.Throws<ArgumentException>(() => new LinearPiecewiseScale(new[] { Tuple.Create(1.0, 0.0), Tuple.Create(3.0, 1.0), Tuple.Create(2.0, 2.0) }));
        }

        [Fact]
        public void HistogramCellsAreCalculatedEachWay()
        {
            var values = new[] { 3.0, 1, 2 };
            Assert.Equal(new[] { 2.0, 3, 2, 3, 1 }, new Func<System.Collections.Generic.IEnumerable<double>, double>[]
            {
                BasicHistogramCalculations.CalculateAverage, BasicHistogramCalculations.CalculateCount, BasicHistogramCalculations.CalculateLastValue,
                BasicHistogramCalculations.CalculateMax, BasicHistogramCalculations.CalculateMin,
            }.Select(calculate => calculate(values)));
            Assert.True(double.IsNaN(BasicHistogramCalculations.CalculateCount(new double[0])));
        }

        [Fact]
        public void AMapComparedWithItsFixedCalibrationShowsEachValueAndTracksWhatIsUnsaved()
        {
            var fix = SparkMap(new double[,] { { 10, 0 }, { 20, 40 } });
            fix.DisplayFormat = "0.00";
            TuneItemViewModelFactory.Instance.ClearRegistry();
            var map = (MapTuneItemViewModel)TuneItemViewModelFactory.Instance.New(SparkMap(new double[,] { { 10, 5 }, { 20, 50 } }), fix);
            var cell = (MapValueViewModel)map.Values.Rows[1][1];
            Assert.True(map.IsChangedFromFixed);
            Assert.Equal("0.00", map.FixedValueMetadata.DisplayFormat);

            Assert.Equal(50.0, cell.DisplayValue);
            map.ToggleFixedTuned();
            Assert.Equal((40.0, "40.00"), (cell.DisplayValue, cell.DisplayValueFormattedString));
            map.ToggleDiffMode();
            Assert.Equal(10.0, cell.DisplayValue);
            map.TogglePercentageDiff();
            Assert.Equal(25.0, cell.DisplayValue, 9);
            Assert.Equal(0.0, ((MapValueViewModel)map.Values.Rows[0][1]).DisplayValue);
            map.TogglePercentageDiff();

            Assert.False(map.IsDirty);
            map.CurrentSelection = Select(1, 1, 1, 1);
            map.CalibrationCommands.SetValueCommand.Execute(40.0);
            Assert.True(map.IsDirty);
            map.SetSavePoint();
            Assert.False(map.IsDirty);
            map.CurrentSelection = Select(1, 0, 1, 1);
            map.CalibrationCommands.RestoreFixedValuesCommand.Execute(false);
            Assert.True(map.IsDirty);
            Assert.False(map.IsChangedFromFixed);
        }

        [Fact]
        public void TheSurfaceMeshFollowsTheMapsQuadrantAndItsEdits()
        {
            var cells = new double[,] { { 1, 2, 3 }, { 4, 5, 6 } };
            var map = MapViewModel(cells, cells);
            var mesh = map.SurfaceMeshViewModel.CreateMesh();
            Assert.Equal((3, 2, 3000.0, 20.0), (mesh.XSize, mesh.ZSize, mesh.GetX(2), mesh.GetZ(1)));
            Assert.Equal((1.0, 6.0), (mesh[0, 0], mesh[1, 2]));
            Assert.False(map.SurfaceMeshViewModel.FlipXAxis || map.SurfaceMeshViewModel.FlipZAxis);

            var edits = new System.Collections.Generic.List<MeshValueChangedEventArgs>();
            map.SurfaceMeshViewModel.MeshValueChanged += (s, e) => edits.Add(e);
            map.CurrentSelection = Select(2, 1, 1, 1);
            map.CalibrationCommands.SetValueCommand.Execute(9.0);
            Assert.Equal((2, 1, 9.0), (edits[0].X, edits[0].Z, edits[0].NewValue));

            var topLeft = SparkMap(cells);
            topLeft.Quadrant = 1;
            topLeft.ColumnNormalizer.Quadrant = 1;
            topLeft.RowNormalizer.Quadrant = 1;
            TuneItemViewModelFactory.Instance.ClearRegistry();
            var flipped = (MapTuneItemViewModel)TuneItemViewModelFactory.Instance.New(topLeft);
            mesh = flipped.SurfaceMeshViewModel.CreateMesh();
            Assert.Equal(new double[,] { { 4, 5, 6 }, { 1, 2, 3 } }, Cells(flipped));
            Assert.Equal((1.0, 6.0), (mesh[0, 0], mesh[1, 2]));
            Assert.True(flipped.SurfaceMeshViewModel.FlipXAxis && flipped.SurfaceMeshViewModel.FlipZAxis);
        }

        [Fact]
        public void AMapViewModelIsSavedToJsonAndReadBackButNoForeignType()
        {
            var tune = SparkMap(new double[,] { { 1, 2 }, { 3, 4 } });
            var fix = SparkMap(new double[,] { { 1, 2 }, { 3, 5 } });
            tune.ColumnNormalizer = tune.RowNormalizer = fix.ColumnNormalizer = fix.RowNormalizer = null;
            TuneItemViewModelFactory.Instance.ClearRegistry();
            var json = TuneItemViewModelSerializer.Serialize(TuneItemViewModelFactory.Instance.New(tune, fix));

            var copy = (MapTuneItemViewModel)TuneItemViewModelSerializer.Deserialize(json);
            Assert.Equal(new double[,] { { 1, 2 }, { 3, 4 } }, Cells(copy));
            Assert.Equal(5.0, ((MapValueViewModel)copy.Values.Rows[1][1]).FixedValue);
            Assert.Equal("Spark advance", copy.Name);

            var foreign = json.Replace("\"$type\":\"Calibrations.CalibrationItems.Conversions.ExpressionConversion, PowerLog\"",
                "\"$type\":\"System.Diagnostics.Process, System.Diagnostics.Process\"");
            Assert.NotEqual(json, foreign);
            Assert.Throws<Newtonsoft.Json.JsonSerializationException>(() => TuneItemViewModelSerializer.Deserialize(foreign));
        }

        [Fact]
        public void RecordedArithmeticIsReplayedOnAnotherMap()
        {
            ActionReplayService.ClearReplayableActions();
            var first = MapViewModel(new double[,] { { 1, 2 }, { 3, 4 } }, new double[,] { { 1, 2 }, { 3, 4 } });
            first.CurrentSelection = Select(0, 1, 2, 1);
            first.CalibrationCommands.MultiplyCommand.Execute(10.0);
            var second = MapViewModel(new double[,] { { 5, 6 }, { 7, 8 } }, new double[,] { { 5, 6 }, { 7, 8 } });

            var recorded = Assert.Single(ActionReplayService.LastActionHero());
            recorded.ApplyTo(second);
            Assert.Equal(new double[,] { { 5, 6 }, { 70, 80 } }, Cells(second));
            ActionReplayService.Pop();
            Assert.Equal(0, ActionReplayService.StackSize);
        }

        [Fact]
        public void ATreeGroupAggregatesItsItemsFlags()
        {
            var same = new double[,] { { 1, 2 }, { 3, 4 } };
            var first = MapViewModel(same, same);
            var second = MapViewModel(same, same);
            var group = new AssetTreeItemViewModel { GroupName = "Spark" };
            group.Add(first);
            group.Add(second);
            Assert.False(group.IsDirty || group.IsChangedFromFixed);
            Assert.Equal("Spark_TreeItemGroup", group.Name);

            first.CurrentSelection = Select(0, 0, 1, 1);
            first.CalibrationCommands.SetValueCommand.Execute(9.0);
            Assert.True(group.IsDirty && group.IsChangedFromFixed);
            first.CalibrationCommands.UndoCommand.Execute(null);
            Assert.False(group.IsDirty || group.IsChangedFromFixed);

            first.IsEnabled = false;
            Assert.True(group.IsEnabled);
            second.IsEnabled = false;
            Assert.False(group.IsEnabled);
        }

        [Fact]
        public void TheStatusBarShowsWhetherTheEditorIsOnline()
        {
            var statusBar = new StatusBarViewModel();
            var online = OnlineStatusItem.Instance;
            Assert.Equal("Offline", statusBar.CurrentStatus);
            online.SetToolTipMessage("The server can't be reached");
            online.SetOnlineStatus(PowerCal.Interfaces.Enums.OnlineStatus.Online);
            Assert.Equal(("Online", (string)null), (statusBar.CurrentStatus, online.ToolTipMessage));
            online.SetOnlineStatus(PowerCal.Interfaces.Enums.OnlineStatus.Offline);
            Assert.Equal("Offline", statusBar.CurrentStatus);
        }

        [Fact]
        public void CopiedValuesTravelAsCommaAndTabSeparatedText()
        {
            var pasted = new TabSeparatedValueSerializer().DeSerialize("1\t2\r\n3\t4");
            Assert.Equal(new double[,] { { 1, 3 }, { 2, 4 } }, pasted);
            var nl = Environment.NewLine;
            Assert.Equal($"1,2{nl}3,4{nl}", new CommaSeparatedValueSerializer().Serialize(new ParameterClipboardData("Text", pasted)));
            Assert.Equal($"1\t2{nl}3\t4", new TabSeparatedValueSerializer().Serialize(new ParameterClipboardData("Text", pasted)));
            Assert.Equal(pasted, new CommaSeparatedValueSerializer().Deserialize("1,2\r\n3,4\r\n"));
            Assert.Null(new CommaSeparatedValueSerializer().Deserialize("1,2\r\n3\r\n"));
        }

        [Fact]
        public void PastedTextKeepsItsRowsWhateverItsLastLineBreak()
        {
            Assert.Equal(new double[,] { { 1, 3 }, { 2, 4 } }, new TabSeparatedValueSerializer().DeSerialize("1\t2\r\n3\t4\r\n"));
            Assert.Equal(new double[,] { { 1, 3 }, { 2, 4 } }, new CommaSeparatedValueSerializer().Deserialize("1,2\r\n3,4"));
        }
    }
}
