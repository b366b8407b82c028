using System;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.Input;
using NorveLor.PowerLog.Interfaces;
using PowerCal.Interfaces.Services;

namespace NorveLor.PowerLog.ViewModels
{
    /// <summary>
    /// The preferences window's view model: the preferences are edited in place, then saved, discarded (back to the
    /// saved ones) or reset to their defaults.
    /// </summary>
    public class PreferencesViewModel : ObservableObject
    {
        private readonly IDialogService _dialogService;
        private RelayCommand _saveCommand;
        private RelayCommand _resetCommand;
        private RelayCommand _restoreDefaultsCommand;

        public PreferencesViewModel(IDialogService dialogService, IPreferences preferences)
        {
            _dialogService = dialogService;
            PreferencesModel = preferences;
        }

        public IPreferences PreferencesModel { get; }

        /// <summary>
        /// Raised when the preferences window should close.
        /// </summary>
        public event Action CloseRequested;

        /// <summary>
        /// Saves the changes and closes the window.
        /// </summary>
        public RelayCommand SaveCommand => _saveCommand ??= new RelayCommand(() =>
        {
            PreferencesModel.Save();
            CloseRequested?.Invoke();
        });

        /// <summary>
        /// Discards the changes: the preferences go back to the saved ones.
        /// </summary>
        public RelayCommand ResetCommand => _resetCommand ??= new RelayCommand(PreferencesModel.Reload);

        /// <summary>
        /// Resets the preferences to their defaults, once the user confirms.
        /// </summary>
        public RelayCommand RestoreDefaultsCommand => _restoreDefaultsCommand ??= new RelayCommand(() =>
        {
            if (_dialogService.ConfirmActionDialog("Reset all preferences to their defaults?", "Reset Preferences"))
            {
                PreferencesModel.Reset();
            }
        });
    }
}
