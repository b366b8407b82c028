using Calibrations.CalibrationItems;
using Calibrations.Exceptions;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Scalars;
using PowerCal.Model.Enums;
using PowerCal.Tunes;
using PowerCal.UI.Dialogs.SaveCalFile.ViewModels;
using PowerCal.UI.Dialogs.TuneLoadErrors;
using PowerCal.UI.Dialogs.Utility;
using PowerCal.UI.ViewModels;
using PowerCal.UserData;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace PowerLog.Tests
{
    public class CalibrationDialogTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("caldialogs").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        private static ScalarTuneItemViewModel ScalarViewModel(string id, double tune, double fix) =>
            (ScalarTuneItemViewModel)TuneItemViewModelFactory.Instance.New(
                new Scalar { Id = id, Name = id.ToUpper(), ModuleType = "E38", DataType = typeof(ushort), Value = tune, MinValue = 0, MaxValue = 5000 },
                new Scalar { Id = id, Name = id.ToUpper(), ModuleType = "E38", DataType = typeof(ushort), Value = fix, MinValue = 0, MaxValue = 5000 });

        [Fact]
        public void SavesACalFileOfTheChangedItemsAndAppliesItListingTheItemsNoTuneHolds()
        {
            TuneItemViewModelFactory.Instance.ClearRegistry();
            var idle = ScalarViewModel("idle", 850, 800);
            var boost = ScalarViewModel("boost", 20, 15);
            var fan = ScalarViewModel("fan", 90, 90);
            var save = new SaveCalFileViewModel(new Dictionary<string, IEnumerable<IBaseTuneItemViewModel>>
            {
                ["E38"] = new IBaseTuneItemViewModel[] { idle, boost, fan },
            }, false);
            Assert.Equal(new[] { "IDLE", "BOOST" }, save.SelectedTune.Select(i => i.Name));
            save.SelectedTune.Single(i => i.Name == "IDLE").ModificationSaveType = ModificationSaveType.Save;
            var path = Path.Combine(folder, "changes.cal");
            save.SaveCalFile(path);

            var calFile = new CalFile();
            calFile.Load(path);
            Assert.Equal(new[] { ("idle", ModificationSaveType.Save), ("boost", ModificationSaveType.FileSaveOnly) },
                calFile.Items.Select(i => (i.CalItemId, i.SaveType)));

            TuneItemViewModelFactory.Instance.ClearRegistry();
            var stockIdle = ScalarViewModel("idle", 800, 800);
            var apply = new SaveCalFileViewModel(new Dictionary<string, IEnumerable<IBaseTuneItemViewModel>>
            {
                ["E38"] = new IBaseTuneItemViewModel[] { stockIdle, ScalarViewModel("fan", 90, 90) },
            }, calFile) { CurrentMode = SaveCalFileViewModel.Mode.Apply };
            Assert.Equal(new[] { "BOOST" }, apply.UnusedItems);
            Assert.Equal(ModificationSaveType.Save, apply.SelectedTune.Single().ModificationSaveType);

            apply.ApplyCalFile();
            Assert.Equal(850.0, stockIdle.Value);
        }

        [Fact]
        public void TuneLoadErrorsAreListedWorstFirstAndSavedWithTheirDetails()
        {
            var unusable = new CalibrationItemException("SPARK", CalibrationItemException.ErrorType.Unusable);
            unusable.AddInternalMessage("address out of the image");
            var errors = new List<CalibrationItemException> { new CalibrationItemException("FAN"), unusable, new CalibrationItemException("BOOST") };
            var viewModel = new TuneLoadErrorsViewModel("E38AB", "3", errors);

            Assert.Equal(new[] { "SPARK", "BOOST", "FAN" }, viewModel.Errors.Select(e => e.CalibrationItemName));

            using var stream = new MemoryStream();
            viewModel.WriteErrorSummaryToStream(stream).Wait();
            var lines = Encoding.ASCII.GetString(stream.ToArray()).Split('\n');
            Assert.Equal("E38AB - Version 3", lines[0]);
            Assert.Equal(new[] { "SPARK:", "\t- address out of the image" }, lines.Skip(3).Take(2).Select(l => l.TrimEnd('\r')));
        }

        private class UserSettings : ApplicationSettingsBase
        {
            [UserScopedSetting]
            public string UserLayoutsDir { get => (string)this[nameof(UserLayoutsDir)]; set => this[nameof(UserLayoutsDir)] = value; }
        }

        [Fact]
        public void TheLayoutsCatalogListsTheUserLayoutsOfTheLayoutsFolder()
        {
            foreach (var name in new[] { "Dyno.pcaluser", "Track.pcaluser", "notes.txt" })
                File.WriteAllText(Path.Combine(folder, name), "{}");
            var catalog = new UserLayoutsCatalog(new LocalUserPreferences(new UserSettings { UserLayoutsDir = folder }));

            catalog.RefreshLayouts().Wait();

            Assert.Equal(new[] { "Dyno", "Track" }, catalog.LayoutFiles.Select(f => f.FileName).OrderBy(n => n));
        }

        private class Option : ParameterContextMenuOption
        {
            public Option(ParameterContextMenuViewModel owner, string text) : base(owner, text) { }
        }

        [Fact]
        public void TheContextMenuOffersTheOptionsItsGeneratorsGiveForTheSelection()
        {
            TuneItemViewModelFactory.Instance.ClearRegistry();
            var menu = new ParameterContextMenuViewModel();
            menu.AddOptionGenerator(selection => selection.Any() ? new[] { new Option(menu, "Copy " + selection.Count()) } : new Option[0]);
            menu.AddOptionGenerator(selection => selection.Where(s => s.IsChangedFromFixed).Select(s => new Option(menu, "Revert " + s.Name)));
            Assert.Empty(menu.MenuOptions);

            menu.OnParameterSelectionChanged(new IBaseTuneItemViewModel[] { ScalarViewModel("idle", 850, 800), ScalarViewModel("fan", 90, 90) });

            Assert.Equal(new[] { "Copy 2", "Revert IDLE" }, menu.MenuOptions.Select(o => o.DisplayText));
        }
    }
}
