using NorveLor.PowerLog.Interfaces;
using NorveLor.PowerLog.Models;
using NorveLor.PowerLog.Properties;
using NorveLor.PowerLog.ViewModels;
using PowerCal.Interfaces.Services;
using Serilog.Core;
using System;
using System.IO;
using System.Reflection;
using UnitConversion.Unit;
using Xunit;

namespace PowerLog.Tests
{
    public class PreferencesModelTests : IDisposable
    {
        // The user's answer to every confirmation the view model asks for.
        public class Answer : DispatchProxy
        {
            public static bool Yes;

            protected override object Invoke(MethodInfo targetMethod, object[] args) => Yes;
        }

        private readonly string _folder = Directory.CreateTempSubdirectory("preferences").FullName;

        public PreferencesModelTests()
        {
            Settings.Default.Reset();
            Settings.Default.LogPath = Path.Combine(_folder, "Logs");
            Settings.Default.LayoutPath = Path.Combine(_folder, "Layouts");
        }

        public void Dispose()
        {
            Settings.Default.Reset();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ChangesAreSavedOrDiscarded()
        {
            var preferences = new PreferencesModel(Logger.None);
            Assert.True(Directory.Exists(Path.Combine(_folder, "Layouts")));
            PreferencesChangedEventArgs changed = null;
            preferences.Changed += (s, e) => changed = e;

            preferences.MaxStripChartPids = 4;
            Assert.True(preferences.IsDirty);
            preferences.Reload();
            Assert.False(preferences.IsDirty);
            Assert.Equal(10, preferences.MaxStripChartPids);

            preferences.Units = MeasurementSystem.English;
            preferences.IsAutoSaveOnClose = true;
            preferences.Save();
            Assert.False(preferences.IsDirty);
            Assert.Equal((MeasurementSystem.Metric, MeasurementSystem.English), (changed.Previous.Units, changed.Current.Units));
            Settings.Default.Reload();
            Assert.True(new PreferencesModel(Logger.None).Equals(preferences));
        }

        [Fact]
        public void ResetGoesBackToTheDefaults()
        {
            var preferences = new PreferencesModel(Logger.None);
            preferences.MaxStripChartAxisDecimals = 6;
            preferences.Save();
            PreferencesChangedEventArgs changed = null;
            preferences.Changed += (s, e) => changed = e;
            var home = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", _folder); // <Personal> of the default folders: ~/Documents
            Directory.CreateDirectory(Path.Combine(_folder, "Documents"));

            preferences.Reset();
            Environment.SetEnvironmentVariable("HOME", home);

            Assert.Equal((6, 3), (changed.Previous.MaxStripChartAxisDecimals, preferences.MaxStripChartAxisDecimals));
            Assert.Equal(_folder + "/Documents/PowerLog/Layouts", preferences.LayoutPath);
            Assert.True(Directory.Exists(preferences.LogPath));
            Assert.False(preferences.IsDirty);
        }

        [Fact]
        public void SaveKeepsTheChangesAndClosesDiscardDropsThemAndDefaultsNeedConsent()
        {
            var viewModel = new PreferencesViewModel(DispatchProxy.Create<IDialogService, Answer>(), new PreferencesModel(Logger.None));
            var closed = 0;
            viewModel.CloseRequested += () => closed++;
            var preferences = viewModel.PreferencesModel;

            preferences.MaxStripChartPids = 4;
            viewModel.ResetCommand.Execute(null);
            Assert.Equal((10, 0), (preferences.MaxStripChartPids, closed));

            preferences.MaxStripChartPids = 6;
            viewModel.SaveCommand.Execute(null);
            Settings.Default.Reload();
            Assert.Equal((6, 1), (Settings.Default.MaxStripChartPids, closed));

            Answer.Yes = false;
            viewModel.RestoreDefaultsCommand.Execute(null);
            Assert.Equal(6, preferences.MaxStripChartPids);

            var home = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", _folder); // the default folders are under ~/Documents
            Answer.Yes = true;
            viewModel.RestoreDefaultsCommand.Execute(null);
            Environment.SetEnvironmentVariable("HOME", home);
            Assert.Equal(10, preferences.MaxStripChartPids);
            Assert.False(preferences.IsDirty);
        }
    }
}
