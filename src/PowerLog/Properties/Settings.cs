using System;
using System.ComponentModel;
using System.Configuration;
using System.Windows;
using UnitConversion.Unit;

namespace NorveLor.PowerLog.Properties
{
    /// <summary>
    /// PowerLog's user settings: the preferences and the main window's place. They are kept per user (user.config)
    /// and start from the defaults below.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("1280")]
        public double MainWindowWidth
        {
            get => (double)this[nameof(MainWindowWidth)];
            set => this[nameof(MainWindowWidth)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("800")]
        public double MainWindowHeight
        {
            get => (double)this[nameof(MainWindowHeight)];
            set => this[nameof(MainWindowHeight)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("50")]
        public int MainWindowTop
        {
            get => (int)this[nameof(MainWindowTop)];
            set => this[nameof(MainWindowTop)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("50")]
        public int MainWindowLeft
        {
            get => (int)this[nameof(MainWindowLeft)];
            set => this[nameof(MainWindowLeft)] = value;
        }

        /// <summary>
        /// Kept under its name (<see cref="MainWindowStateName"/>), so that the settings load where WPF is missing.
        /// </summary>
        public WindowState MainWindowState
        {
            get => Enum.Parse<WindowState>(MainWindowStateName);
            set
            {
                MainWindowStateName = value.ToString();
                OnPropertyChanged(this, new PropertyChangedEventArgs(nameof(MainWindowState)));
            }
        }

        [UserScopedSetting, DefaultSettingValue("Normal")]
        public string MainWindowStateName
        {
            get => (string)this[nameof(MainWindowStateName)];
            set => this[nameof(MainWindowStateName)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("DockManagerLayout.xml")]
        public string DockManagerLayoutFilePath
        {
            get => (string)this[nameof(DockManagerLayoutFilePath)];
            set => this[nameof(DockManagerLayoutFilePath)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("<Personal>/PowerLog/Logs")]
        public string LogPath
        {
            get => (string)this[nameof(LogPath)];
            set => this[nameof(LogPath)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("<Personal>/PowerLog/Layouts")]
        public string LayoutPath
        {
            get => (string)this[nameof(LayoutPath)];
            set => this[nameof(LayoutPath)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("Metric")]
        public MeasurementSystem Units
        {
            get => (MeasurementSystem)this[nameof(Units)];
            set => this[nameof(Units)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("10")]
        public int MaxStripChartPids
        {
            get => (int)this[nameof(MaxStripChartPids)];
            set => this[nameof(MaxStripChartPids)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("3")]
        public int MaxStripChartAxisDecimals
        {
            get => (int)this[nameof(MaxStripChartAxisDecimals)];
            set => this[nameof(MaxStripChartAxisDecimals)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool IsCursorCenteredWhenPanningWithKeyboard
        {
            get => (bool)this[nameof(IsCursorCenteredWhenPanningWithKeyboard)];
            set => this[nameof(IsCursorCenteredWhenPanningWithKeyboard)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsAutoSaveOnClose
        {
            get => (bool)this[nameof(IsAutoSaveOnClose)];
            set => this[nameof(IsAutoSaveOnClose)] = value;
        }
    }
}
