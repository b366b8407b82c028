/*
 * Modal preferences editor bound to a shared PreferencesViewModel; the view model can close the
 * window through CloseRequested, and closing with unsaved changes asks whether to discard them.
 */
using System.ComponentModel;
using System.Windows;
using Serilog;

namespace NorveLor.PowerLog {
	/// <summary>
	/// Interaction logic for PreferencesWindow.xaml
	/// </summary>
	public partial class PreferencesWindow : Window {
		private readonly ViewModels.PreferencesViewModel _preferencesViewModel;
		
		public PreferencesWindow(ViewModels.PreferencesViewModel fileSystemSettingsViewModel) {
			InitializeComponent();

			DataContext = fileSystemSettingsViewModel;
			_preferencesViewModel = fileSystemSettingsViewModel;
			
			_preferencesViewModel.CloseRequested += PreferencessViewModel_CloseRequested;
		}

		private void PreferencessViewModel_CloseRequested() {
			Close();
		}

		/// <summary>
		/// A clean model closes without asking. Yes runs ResetCommand to discard the edits before
		/// closing, and No cancels the close.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e) {
			if (!_preferencesViewModel.PreferencesModel.IsDirty) {
				return;
			}

			const string caption = "Unsaved Changes";
			const string message = "Would you like to continue and discard the changes?";
			var response = MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
			if (response == MessageBoxResult.Yes) {
				_preferencesViewModel.ResetCommand.Execute(null);
			}
			else {
				e.Cancel = true;
			}
		}
	}
}
