/*
 * Code-behind for the open-calibration window; the work happens in the
 * OpenCalibrationDialogViewModel set as DataContext. On load it makes sure at least one tab
 * exists, selects the last tab, and opens the calibration browse command when the first tab has no
 * file. Clicking the placeholder tab runs the view model's new-tab command. Closing notifies the
 * view model through Canceled.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PowerCal.UI.Dialogs.ViewModels;
using WindowsCommon.Extensions;

namespace PowerCal.UI.Dialogs.Views
{
    [Obsolete]
	public partial class OpenCalibrationDialog : Window
	{
		public OpenCalibrationDialog()
		{
			InitializeComponent();
			this.CenterOnOwner(Application.Current.MainWindow);
			Closing += OpenCalibrationDialog_Closing;
		}

		/// <summary>
		/// Runs on every close, whatever the reason, and does nothing when DataContext is not the
		/// expected view model.
		/// </summary>
		private void OpenCalibrationDialog_Closing(object sender, CancelEventArgs e)
		{
			(DataContext as OpenCalibrationDialogViewModel)?.Canceled();

		}

		#region Open Calibration Tabs

		void Click_AddTabHandler(object sender, MouseButtonEventArgs e)
		{
			var tabItem = sender as TabItem;
			if (tabItem != null)
			{
				if (tabItem.Header.ToString() == "{NewItemPlaceholder}")
				{
					TabControl parentTabControl = (sender as UIElement).FindParent<TabControl>();
					if (parentTabControl != null)
					{
						(DataContext as OpenCalibrationDialogViewModel).NewTabCommand.Execute(null);
						// The new tab is taken to be appended, so the last item is selected.
						parentTabControl.SelectedItem = parentTabControl.Items[parentTabControl.Items.Count - 1];
					}
				}
			}
		}

		private void TabControl_Loaded(object sender, RoutedEventArgs e)
		{
			var tabControl = sender as TabControl;
			var vm = (DataContext as OpenCalibrationDialogViewModel);
            if (vm != null && vm.Tabs.Count == 0)
            {
                vm.NewTabCommand.Execute(null);
            }
            tabControl.SelectedItem = tabControl.Items[tabControl.Items.Count - 1];

            // Loaded? Show load dialog
            if (vm != null && String.IsNullOrWhiteSpace(vm.Tabs.First().CalibrationFile))
            {
                vm.BrowseForCalibrationCommand.Execute(vm.Tabs.First());
            }
		}

		/// <summary>
		/// Typing is blocked so file paths come only from browsing or paste: Ctrl+A, Ctrl+C, Ctrl+V
		/// and navigation keys pass, while every other key is marked handled.
		/// </summary>
		private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.A:
				case Key.C:
				case Key.V:
					if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
					{
						e.Handled = true;
					}
					break;
				case Key.Left:
				case Key.Right:
				case Key.Up:
				case Key.Down:
				case Key.Home:
				case Key.End:
				case Key.PageUp:
				case Key.PageDown:
					break;
				default:
					e.Handled = true;
					break;
			}
		}

		#endregion
	}
}
