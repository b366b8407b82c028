using Calibrations;
using Calibrations.CalibrationItems;
using Calibrations.Exceptions;
using Calibrations.Images;
using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.PowerCal.ViewModels.Scalars;
using NorvoRix.Security;
using PowerCal.Model.Enums;
using PowerCal.Tunes;
using PowerCal.Tunes.Legacy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace PowerLog.Tests
{
    public class CalibrationFileTests
    {
        private const string Image = "E38AB12345678.bin";

        // The example's template and image (examples/OpenCalibration), linked into Data/Calibrations.
        private static string Folder => LogFileTests.DataFile("Calibrations");

        private static CalibrationImageLoader Loader() => new BinaryCalibrationImageLoader(null, Folder);

        private static string TempFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static T Item<T>(Calibration calibration, string id) where T : class => calibration.FindCalibrationItem(id) as T;

        private class LoadPidLink : ILinkedPidRepository
        {
            public LinkedPidData[] GetPidLinks(string psParamName, string psModule) =>
                psParamName == "Load axis" && psModule == "E38AB" ? new[] { new LinkedPidData { Name = "Engine load" } } : new LinkedPidData[0];
        }

        [Fact]
        public void OpensABinaryCalibrationWithItsTemplateThroughTheLoaderChain()
        {
            var image = new BinaryCalibrationImageLoader(new LoadPidLink(), Folder).Load(Path.Combine(Folder, Image));
            var calibration = image.LoadCalibration();

            Assert.Empty(calibration.LoadErrors);
            Assert.Equal(("E38AB12345678", "E38AB"), (calibration.Id, calibration.TemplateName));
            Assert.Equal("STOCK E38 2011", Item<StringScalar>(calibration, "DESCRIPTION").Value);
            Assert.Equal(600, Item<Scalar>(calibration, "IDLE_RPM").Value);
            var fan = Item<Function>(calibration, "FAN");
            Assert.Equal(new double[] { 60, 80, 100, 120 }, ((Column<double>)fan.KeyColumn).Values.Select(v => v.Value));
            Assert.Equal(new double[] { 0, 500, 1500, 3000 }, ((Column<double>)fan.ValueColumn).Values.Select(v => v.Value));
            var spark = Item<Calibrations.CalibrationItems.Map>(calibration, "SPARK");
            Assert.Equal((3, 2), (spark.RowCount, spark.ColumnCount));
            Assert.Equal(new object[] { 10.0, 12.0 }, spark.Values.Rows[0].ItemArray);
            Assert.Equal(new object[] { 18.0, 20.0 }, spark.Values.Rows[2].ItemArray);
            Assert.Equal(new[] { "20", "50", "80" }, spark.RowHeaders.Select(h => h.Value.ToString()));
            Assert.Equal("Engine load", Assert.Single(spark.RowNormalizer.LinkedPids).Name);
            Assert.Empty(spark.ColumnNormalizer.LinkedPids);

            var unsupported = Path.Combine(TempFolder(), "E38AB12345678.hex");
            File.WriteAllBytes(unsupported, new byte[16]);
            var refused = Assert.ThrowsAny<CalibrationException>(() => Loader().Load(unsupported));
            Assert.Equal("UnsupportedCalibrationFileTypeException", refused.GetType().Name);
        }

        [Fact]
        public void WritesAChangedItemBackAndListsTheChangesNoItemHolds()
        {
            var image = (BinaryCalibrationImage)Loader().Load(Path.Combine(Folder, Image));
            var calibration = image.LoadCalibration();
            var idle = Item<Scalar>(calibration, "IDLE_RPM");
            idle.Value = 650;
            idle.Save(image);
            var spark = Item<Calibrations.CalibrationItems.Map>(calibration, "SPARK");
            spark.Values.Rows[1][1] = 30.0;
            spark.Save(image);

            var tuned = Path.Combine(TempFolder(), Image);
            using (var file = File.Create(tuned))
            {
                image.WriteToStream(file, false);
            }
            var bytes = File.ReadAllBytes(tuned);
            Assert.Equal(new byte[] { 0x0A, 0x28 }, bytes.Skip(0x10).Take(2));
            Assert.Equal(107, bytes[0x43]);
            bytes[0x51] = 0; // outside every item of the template
            File.WriteAllBytes(tuned, bytes);

            var reloaded = Loader().Load(tuned);
            Assert.Equal(650, Item<Scalar>(reloaded.LoadCalibration(), "IDLE_RPM").Value);
            var difference = Assert.Single(reloaded.FindUnsupportedModifications(Loader().Load(Path.Combine(Folder, Image))));
            Assert.Equal((0x51L, (byte?)0, (byte?)0xAD), (difference.Address, difference.Value, difference.ComparisonValue));
        }

        [Fact]
        public void BuildsATuneFromACalibrationAndItsStockFile()
        {
            var tunes = TempFolder();
            var tuned = Path.Combine(tunes, Image);
            var bytes = File.ReadAllBytes(Path.Combine(Folder, Image));
            bytes[0x11] = 0x70; // idle 0x0970 = 2416 raw
            File.WriteAllBytes(tuned, bytes);

            var tune = new TuneFactory(Loader(), new FolderStockFileRepository(Folder)).Build(tuned);

            Assert.Equal("E38AB12345678", tune.Name);
            Assert.Equal(604, Item<Scalar>(tune.Calibration, "IDLE_RPM").Value);
            Assert.Equal(600, Item<Scalar>(tune.FixedCalibration, "IDLE_RPM").Value);
            Assert.Empty(tune.UnsupportedModifications);
            Assert.Throws<FileNotFoundException>(() => new TuneFactory(Loader(), new FolderStockFileRepository(TempFolder())).Build(tuned));
        }

        private static Tune OpenTune()
        {
            var image = Loader().Load(Path.Combine(Folder, Image));
            var tune = new Tune { Name = "Demo", Description = "Idle up", Calibration = image.LoadCalibration(), FixedCalibration = image.LoadCalibration() };
            var idle = Item<Scalar>(tune.Calibration, "IDLE_RPM");
            idle.Value = 650;
            idle.PhysicalUnits = "°C";
            return tune;
        }

        [Fact]
        public async Task SavesJsonCalibrationsAndTunesAndLoadsThemBack()
        {
            var path = Path.Combine(TempFolder(), "tuned.cal");
            JsonCalibration.Write(path, OpenTune().Calibration);
            var calibration = JsonCalibration.Read(path);
            Assert.Equal("E38AB", JsonCalibration.ReadHeader(path).TemplateName);
            var idle = Item<Scalar>(calibration, "IDLE_RPM");
            Assert.Equal((650.0, "°C"), (idle.Value, idle.PhysicalUnits));
            Assert.Equal(new double[] { 0, 500, 1500, 3000 }, ((Column<double>)Item<Function>(calibration, "FAN").ValueColumn).Values.Select(v => v.Value));
            var fan = (Column<double>)Item<Function>(calibration, "FAN").ValueColumn;
            fan[1] = 750; // a loaded item stays editable
            Assert.Equal(750, fan[1]);
            Assert.Equal(18.0, Item<Calibrations.CalibrationItems.Map>(calibration, "SPARK").Values.Rows[2][0]);

            var file = new JsonTuneFile();
            await file.LoadAsync(new JsonTuneFile(OpenTune()).Write());
            Assert.Equal(("Demo", "Idle up"), (file.Tune.Name, file.Tune.Description));
            Assert.Equal(650, Item<Scalar>(file.Tune.Calibration, "IDLE_RPM").Value);
            Assert.Equal(600, Item<Scalar>(file.Tune.FixedCalibration, "IDLE_RPM").Value);

            Assert.Throws<FileLoadException>(() => JsonCalibration.Read(new MemoryStream(new byte[] { 0, 0, 0, 2, (byte)'{', (byte)'}', 1, 2 })));
        }

        [Fact]
        public async Task SavesAVehicleFileWithItsNotesAndLoadsItBack()
        {
            var tune = OpenTune();
            tune.Notes = new List<string> { "Idle raised for the cam" };
            var vehicle = new Vehicle();
            vehicle.AddTune(tune);
            var path = Path.Combine(TempFolder(), "truck.veh");
            new VehicleFile(vehicle).Save(path);

            var file = new VehicleFile();
            await file.LoadAsync(path);
            var loaded = Assert.Single(file.Vehicle.Tunes);
            Assert.Equal(("Demo", "E38AB"), (loaded.Name, loaded.ModuleType));
            Assert.Equal(new[] { "Idle raised for the cam" }, loaded.Notes);
            Assert.Equal(650, Item<Scalar>(loaded.Calibration, "IDLE_RPM").Value);
        }

        [Fact]
        public void SavesACalFileOfModifiedItemsAndLoadsItBack()
        {
            var tune = OpenTune();
            var fixedIdle = Item<Scalar>(tune.FixedCalibration, "IDLE_RPM");
            fixedIdle.PhysicalUnits = Item<Scalar>(tune.Calibration, "IDLE_RPM").PhysicalUnits = "degC";
            var calFile = new CalFile { Comments = "idle" };
            calFile.Items.Add(new CalFileItem("IDLE_RPM", tune.Calibration.FindCalibrationItem("IDLE_RPM"), tune.FixedCalibration.FindCalibrationItem("IDLE_RPM"), ModificationSaveType.PreserveDifference));
            calFile.Items.Add(new CalFileItem("FAN", tune.Calibration.FindCalibrationItem("FAN"), tune.FixedCalibration.FindCalibrationItem("FAN"), ModificationSaveType.Save, true));
            var path = Path.Combine(TempFolder(), "idle.cal");
            Assert.True(calFile.Save(path));

            var loaded = new CalFile();
            Assert.True(loaded.Load(path));
            Assert.Equal(new[] { "IDLE_RPM", "FAN" }, loaded.Items.Select(i => i.CalItemId));
            var idle = loaded.Items[0];
            Assert.Equal((ModificationSaveType.PreserveDifference, 650.0, 600.0), (idle.SaveType, ((Scalar)idle.TuneItem).Value, ((Scalar)idle.FixedItem).Value));
            // Tuned and fixed item convert their units each on its own, as a cal file applied in another unit needs.
            idle.TuneItem.ConvertUnits(idle.TuneItem.Units.ConvertibleOptions.First(u => u.UnitAbbreviation == "degF"));
            idle.FixedItem.ConvertUnits(idle.TuneItem.Units.CurrentUnit);
            Assert.Equal((1202.0, 1112.0), (((Scalar)idle.TuneItem).Value, ((Scalar)idle.FixedItem).Value));
            Assert.True(loaded.Items[1].ForceLoadAsSaveType);
            Assert.Equal(new double[] { 60, 80, 100, 120 }, ((Column<double>)((Function)loaded.Items[1].TuneItem).KeyColumn).Values.Select(v => v.Value));
        }

        private static IBaseTuneItemViewModel ViewModel(Tune tune, string id) =>
            TuneItemViewModelFactory.Instance.New(tune.Calibration.FindCalibrationItem(id), tune.FixedCalibration.FindCalibrationItem(id));

        private static double[,] Cells(Tune tune) =>
            CalibrationEditorTests.Matrix(3, 2, (y, x) => (double)Item<Calibrations.CalibrationItems.Map>(tune.Calibration, "SPARK").Values.Rows[y][x]);

        [Fact]
        public void AppliesSavedScalarFunctionAndMapItemsToTheViewModelsOfAnOpenTune()
        {
            var saved = OpenTune(); // idle 650 over 600
            Item<Scalar>(saved.Calibration, "IDLE_RPM").PhysicalUnits = null; // a loaded unit applies only to an item with units
            ((Column<double>)Item<Function>(saved.Calibration, "FAN").ValueColumn)[1] = 750;
            var savedSpark = Item<Calibrations.CalibrationItems.Map>(saved.Calibration, "SPARK");
            savedSpark.Values.Rows[0][0] = 20.0;
            savedSpark.Values.Rows[2][1] = 25.0;
            var calFile = new CalFile();
            foreach (var (id, type) in new[] { ("IDLE_RPM", ModificationSaveType.PreserveDifference), ("FAN", ModificationSaveType.Save), ("SPARK", ModificationSaveType.PreserveDifference) })
            {
                calFile.Items.Add(new CalFileItem(id, saved.Calibration.FindCalibrationItem(id), saved.FixedCalibration.FindCalibrationItem(id), type));
            }
            var path = Path.Combine(TempFolder(), "applied.cal");
            Assert.True(calFile.Save(path));
            var items = new CalFile();
            Assert.True(items.Load(path));

            var open = OpenTune();
            var fan = (Column<double>)Item<Function>(open.Calibration, "FAN").ValueColumn;
            fan[1] = 600;
            Item<Calibrations.CalibrationItems.Map>(open.Calibration, "SPARK").Values.Rows[0][0] = 11.0;
            TuneItemViewModelFactory.Instance.ClearRegistry();
            var idle = (ScalarTuneItemViewModel)ViewModel(open, "IDLE_RPM");
            var map = (MapTuneItemViewModel)ViewModel(open, "SPARK");
            map.CurrentDisplayMode = CalibrationDisplayMode.Diff; // the user's choice stays
            for (int i = 0; i < 3; i++)
            {
                items.Items[i].ApplyChange(new IBaseTuneItemViewModel[] { idle, ViewModel(open, "FAN"), map }[i]);
            }
            Assert.Equal(700, idle.Value);
            Assert.Equal(new double[] { 0, 750, 1500, 3000 }, fan.Values.Select(v => v.Value));
            Assert.Equal(new double[,] { { 21, 12 }, { 14, 16 }, { 18, 25 } }, Cells(open));
            Assert.Equal(CalibrationDisplayMode.Diff, map.CurrentDisplayMode);

            map.CalibrationCommands.UndoCommand.Execute(null); // one step undoes the whole item
            Assert.Equal(new double[,] { { 11, 12 }, { 14, 16 }, { 18, 20 } }, Cells(open));
            items.Items[2].SaveType = ModificationSaveType.Save;
            items.Items[2].ForceLoadAsSaveType = true;
            items.Items[2].ApplyChange(map);
            Assert.Equal(new double[,] { { 20, 12 }, { 14, 16 }, { 18, 25 } }, CalibrationEditorTests.Cells(map));
        }

        [Fact]
        public void AppliesASavedFunctionWithoutKeysToAFunctionWithKeys()
        {
            var saved = OpenTune();
            ((Column<double>)Item<Function>(saved.Calibration, "FAN").ValueColumn)[1] = 750;
            Item<Function>(saved.Calibration, "FAN").KeyColumn = Item<Function>(saved.FixedCalibration, "FAN").KeyColumn = null;
            var open = OpenTune();
            TuneItemViewModelFactory.Instance.ClearRegistry();

            new CalFileItem("FAN", saved.Calibration.FindCalibrationItem("FAN"), saved.FixedCalibration.FindCalibrationItem("FAN"), ModificationSaveType.Save).ApplyChange(ViewModel(open, "FAN"));
            Assert.Equal(new double[] { 0, 750, 1500, 3000 }, ((Column<double>)Item<Function>(open.Calibration, "FAN").ValueColumn).Values.Select(v => v.Value));
            Assert.Equal(new double[] { 60, 80, 100, 120 }, ((Column<double>)Item<Function>(open.Calibration, "FAN").KeyColumn).Values.Select(v => v.Value));
        }

        [Fact]
        public void AppliesALegacyCmrOverlayToAMapInTheCalibrationsRowOrder()
        {
            var open = OpenTune();
            Item<Calibrations.CalibrationItems.Map>(open.Calibration, "SPARK").Quadrant = 1; // shown upside down
            TuneItemViewModelFactory.Instance.ClearRegistry();
            var map = (MapTuneItemViewModel)ViewModel(open, "SPARK");
            var overlay = new CmrTuneDataOverlay("SPARK", 3, 2);
            Buffer.BlockCopy(new double[] { 1, 2, 3, 4, 5, 6 }, 0, overlay.Values, 0, 6 * sizeof(double));

            overlay.ApplyChange(map);
            Assert.Equal(new double[,] { { 1, 2 }, { 3, 4 }, { 5, 6 } }, Cells(open));
            Assert.Equal(new double[] { 5, 6 }, Enumerable.Range(0, 2).Select(x => ((MapValueViewModel)map.Values.Rows[0][x]).CurrentValue));
        }

        // The cipher that CmrCalFileDecryptor reverses: swap the nibbles, add (index + 1 + length), with one more
        // when that gives at most the added value, and swap the nibbles again.
        private static byte[] Record(string line)
        {
            var data = Encoding.ASCII.GetBytes(line);
            for (int i = 0; i < data.Length; i++)
            {
                int key = i + 1 + data.Length;
                int sum = (byte)(((data[i] << 4) & 0xF0) | (data[i] >> 4)) + key;
                int encrypted = (byte)sum < key ? (byte)(sum + 1) : (byte)sum;
                Assert.NotEqual(key, (byte)sum); // a value the cipher can't carry
                data[i] = (byte)(((encrypted << 4) & 0xF0) | (encrypted >> 4));
            }
            return BitConverter.GetBytes(data.Length).Concat(data).ToArray();
        }

        [Fact]
        public void DecryptsALegacyCmrCalFileAndReadsItsItems()
        {
            var path = Path.Combine(TempFolder(), "legacy.cmr");
            File.WriteAllBytes(path, new[] { "Ver:2.1", "Desc:Idle and fan", "IDLE_RPM,1,1,650", "FAN,2,2,60,0.5,80,1500", "BROKEN,2,2,1" }.SelectMany(Record).ToArray());

            var file = new CmrCalFile();
            Assert.Equal(2, file.Read(path));
            Assert.Equal(("2.1", "Idle and fan"), (file.Version, file.Description));
            Assert.Equal(new[] { "IDLE_RPM", "FAN" }, file.Items.Select(i => i.CalItemId));
            Assert.Equal(650, file.Items.First().Values[0, 0]);
            Assert.Equal(new double[,] { { 60, 0.5 }, { 80, 1500 } }, file.Items.Last().Values);

            File.WriteAllBytes(path, Record("Desc:no version"));
            Assert.Equal(-1, file.Read(path));
        }
    }
}
