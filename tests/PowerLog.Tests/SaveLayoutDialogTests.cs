using PowerCal.Interfaces.Services;
using PowerCal.UI.Dialogs.SaveLayoutDialogs;
using PowerCal.UserData;
using System.Collections.Generic;
using System.Configuration;
using Xunit;

namespace PowerLog.Tests
{
    public class SaveLayoutDialogTests
    {
        private class UserSettings : ApplicationSettingsBase
        {
            [UserScopedSetting, DefaultSettingValue("/layouts")]
            public string UserLayoutsDir => (string)this[nameof(UserLayoutsDir)];
        }

        private class LayoutSaver : ILayoutSaveService
        {
            public bool Result = true;
            public List<string> Saved = new List<string>();

            public bool SaveLayout(string folder, string name)
            {
                Saved.Add(folder + "|" + name);
                return Result;
            }
        }

        private class Dialogs : IDialogService
        {
            public List<string> Errors = new List<string>();

            public bool ConfirmActionDialog(string message, string title) => true;
            public bool? ShowYesNoCancelDialog(string message, string title) => true;
            public void ShowErrorMessageDialog(string message, string title = "Error") => Errors.Add(message);
            public void ShowInfoMessageDialog(string message, string title = "Information") { }
            public bool FolderSelectFolderDialog(string title, string startInFolder, out string selectedFolder) => (selectedFolder = null) != null;
            public string ShowSaveLayoutDialog(ILayoutSaveService layoutSaveService, PowerCal.Interfaces.IUserPreferenceReader userPrefences) => null;
            public string ShowSelectFileDialog(string title, string initialPath, string filter, string defaultExtension, int filterIndex = 0) => null;
            public string ShowSaveLogDialog(string filters) => null;
        }

        [Fact]
        public void ConfirmSaveSavesTheNamedLayoutInTheUserLayoutsFolder()
        {
            var saver = new LayoutSaver();
            var viewModel = new SaveLayoutDialogViewModel(new Dialogs(), saver, new LocalUserPreferences(new UserSettings()));
            SaveLayoutCompleteArg completed = null;
            viewModel.LayoutSaved += (s, e) => completed = e;

            viewModel.LayoutFileName = "Dyno pulls";
            viewModel.ConfirmSave.Execute(null);

            Assert.Equal(new[] { "/layouts|Dyno pulls" }, saver.Saved);
            Assert.True(completed.Result);
            Assert.Equal("Dyno pulls", completed.LocationToSave);
        }

        [Fact]
        public void InvalidNamesCannotBeSavedAndAFailedSaveIsReported()
        {
            var saver = new LayoutSaver { Result = false };
            var dialogs = new Dialogs();
            var viewModel = new SaveLayoutDialogViewModel(dialogs, saver, new LocalUserPreferences(new UserSettings()));
            SaveLayoutCompleteArg completed = null;
            viewModel.LayoutSaved += (s, e) => completed = e;

            foreach (var name in new[] { "  ", "a/b", new string('x', viewModel.MaxFileNameLength + 1) })
            {
                viewModel.LayoutFileName = name;
                Assert.False(viewModel.ConfirmSave.CanExecute(null));
                Assert.NotEmpty(viewModel[nameof(viewModel.LayoutFileName)]);
            }

            viewModel.LayoutFileName = "Track";
            Assert.Empty(viewModel[nameof(viewModel.LayoutFileName)]);
            viewModel.ConfirmSave.Execute(null);

            Assert.Equal(new[] { "Error saving layout" }, dialogs.Errors);
            Assert.False(completed.Result);
            Assert.Null(completed.LocationToSave);
        }
    }
}
