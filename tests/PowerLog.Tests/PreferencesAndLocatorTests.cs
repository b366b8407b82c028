using Common;
using Common.Interfaces;
using DataAcquisition;
using DataAcquisition.Interfaces;
using PowerCal.UserData;
using System.Configuration;
using System.Linq;
using UnitConversion.Interfaces;
using Xunit;

namespace PowerLog.Tests
{
    public class PreferencesAndLocatorTests
    {
        private class UserSettings : ApplicationSettingsBase
        {
            [UserScopedSetting, DefaultSettingValue(@"%TEMP%\Logs")]
            public string DataLogDir => (string)this[nameof(DataLogDir)];
        }

        [Fact]
        public void ManagerSavesAPreferenceAndReadsItBack()
        {
            var manager = new UserPrefencesManager();
            var local = new LocalUserPreferences(new UserSettings());
            manager.RegisterPreferenceReaderWriter(local, PreferenceKeys.LocalApplication);

            manager.GetWriter(PreferenceKeys.LocalApplication).SavePreference("DataLogDir", "/logs/%PREF_TEST%").Wait();
            manager.GetWriter(PreferenceKeys.LocalApplication).SavePreference("me.ShowComments", true).Wait();
            System.Environment.SetEnvironmentVariable("PREF_TEST", "truck");

            Assert.Equal("/logs/truck", manager.ReadPlainPreference("DataLogDir").Result);
            Assert.True(manager.ReadTypedPreference<bool>("me.ShowComments", PreferenceKeys.LocalApplication).Result);
            Assert.Equal(7, local.ReadOrCreateTypedPreference("me.Theme", 7).Result);
            Assert.Equal(7, local.ReadTypedPreference<int>("me.Theme").Result);
        }

        private class LayoutSettings : ApplicationSettingsBase
        {
            [UserScopedSetting, DefaultSettingValue("/layouts")]
            public string UserLayoutsDir => (string)this[nameof(UserLayoutsDir)];
        }

        [Fact]
        public void ManagerReadsAPreferenceFromTheReaderThatHoldsIt()
        {
            var manager = new UserPrefencesManager();
            manager.RegisterPreferenceReader(new LocalUserPreferences(new UserSettings()), PreferenceKeys.LocalApplication);
            manager.RegisterPreferenceReader(new LocalUserPreferences(new LayoutSettings()), "Layouts");

            Assert.Equal("/layouts", manager.ReadPlainPreference("UserLayoutsDir").Result);
            Assert.Equal("/layouts", manager.ReadTypedPreference<string>("UserLayoutsDir").Result);
        }

        [Fact]
        public void LocatorCreatesSharedClassesWithTheirImportsFilled()
        {
            var daq = DILocator.Instance.One<IDataAcquisition>();

            Assert.IsType<DataAcquisitionCore>(daq);
            Assert.Same(daq, DILocator.Instance.One<IDataAcquisition>());
            Assert.NotSame(DILocator.Instance.One<IPidLoaderLocator>(), DILocator.Instance.One<IPidLoaderLocator>());
            Assert.NotNull(DILocator.Instance.One<IPidLoaderLocator>().Locate("LogReader"));
            Assert.Same(DILocator.Instance.One<IUnitConversion>(), DILocator.Instance.One<IUnitConversion>());
            Assert.IsType<SerilogLog>(DILocator.Instance.One<ILog>());
            Assert.NotNull(daq.Locate("Replayer"));
        }
    }
}
