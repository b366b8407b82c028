/*
 * Keeps Infragistics dock panes in step with the view model's collection of strip chart pane view
 * models, and persists the dock layout and window placement. The constructor builds the view
 * model, sets it as DataContext and then wires the dock-layout and chart-pane handlers. Those
 * handlers dereference _mainWindowViewModel, so they must run after it is assigned. Adds and
 * removes in the view model collection create or close ContentPanes, while a user closing a pane
 * is sent back through RemoveChartPaneCommand. On load, the window state is bound to saved
 * settings, the default layout is loaded, and a first command-line argument is opened as a file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Xml;
using Infragistics.Windows.DockManager;
using Infragistics.Windows.DockManager.Events;
using Infragistics.Windows.Ribbon;
using Ixravo.PowerCal.ViewModels.Pids;
using Ixravo.PowerCal.ViewModels.StripChart;
using NorveLor.PowerLog.Models;
using NorveLor.PowerLog.Properties;
using NorveLor.PowerLog.ViewModels;
using NorveLor.Preferences.Interfaces;
using NorveLor.Wpf.Infragistics;
using PowerCal.UI.Controls.StripChart;
using PowerCal.UI.Dialogs.InteractionDialogs;
using Serilog;

namespace NorveLor.PowerLog {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window {
		/// <summary>
		/// Layout file path from settings with environment variables expanded; set in
		/// DockManager_Constructor and read by DockManager_LoadDefaultLayout.
		/// </summary>
		private string _layoutPath;
		private readonly MainWindowViewModel _mainWindowViewModel;
		private readonly ILogger _logger;
		/// <summary>
		/// Command-line arguments; only the first is used, as a file to open on load, and the field
		/// is then cleared.
		/// </summary>
		private string[] _args;

		#region Chart

		/// <summary>
		/// Called from the constructor after _mainWindowViewModel is assigned, because it
		/// subscribes to that view model's collection.
		/// </summary>
		public void ChartPane_Constructor() {
			_mainWindowViewModel.ChartPaneViewModels.CollectionChanged += ChartPaneViewModels_CollectionChanged;
			ChartTabGroupPane.SelectionChanged += ChartTabGroupPane_SelectionChanged;
		}

		/// <summary>
		/// Removal runs before addition, so for a Replace the old pane is closed before the new one
		/// is inserted; a Reset carries null item lists, so both helpers return without change.
		/// </summary>
		private void ChartPaneViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			_logger.Debug("Adapting chart pane views to {ViewModel} collection change", nameof(_mainWindowViewModel.ChartPaneViewModels));

			// Remove
			RemoveChartPanes(e.OldItems?.OfType<StripChartPaneViewModel>());

			// Add
			AddChartPanes(e.NewItems?.OfType<StripChartPaneViewModel>());
		}

		/// <summary>
		/// Items are sorted by Index so lower tab positions are inserted first; a null sequence
		/// returns early.
		/// </summary>
		private void AddChartPanes(IEnumerable<StripChartPaneViewModel> chartPaneViewModels) {
			if (chartPaneViewModels == null) {
				return;
			}

			var preferencesModel = _mainWindowViewModel.PreferencesViewModel.PreferencesModel;
			foreach (var stripChartPaneViewModel in chartPaneViewModels.OrderBy(c => c.Index).ToList()) {
				_logger.Debug("Adding chart pane view for {ChartPaneViewModel}", stripChartPaneViewModel);
				// Lets the view model ask for the Name of its dock parent, answered by
				// ChartPaneViewModel_GetParentName.
				stripChartPaneViewModel.GetParentInfo += ChartPaneViewModel_GetParentName;

				var panelContent = new StripChartPaneContent(stripChartPaneViewModel, preferencesModel);

				// Content Pane
				var contentPane = new ContentPane {
					DataContext = stripChartPaneViewModel,
					Name = stripChartPaneViewModel.ContentPaneName,
					Content = panelContent,
					CloseAction = PaneCloseAction.RemovePane
				};

				// Header
				var headerBinding = new Binding(nameof(stripChartPaneViewModel.Header)) {
					Source = stripChartPaneViewModel,
					Mode = BindingMode.TwoWay
				};

				// TwoWay binding sends header edits made in the dock back to the view model's
				// Header.
				BindingOperations.SetBinding(contentPane, HeaderedContentControl.HeaderProperty, headerBinding);

				// Routes a user close to the view model; RemoveChartPanes detaches this handler
				// before closing a pane itself.
				contentPane.Closing += ContentPane_Closing;

				// Insert anchorable into dock
				var insertIndex = stripChartPaneViewModel.Index > ChartTabGroupPane.Items.Count
					? 0
					: stripChartPaneViewModel.Index;
				// An Index beyond the tab count falls back to 0: Index 5 with 3 tabs inserts at 0,
				// while Index 3 with 3 tabs appends at 3. When dockManager.Insert throws
				// ArgumentException for the ParentName target, the pane goes straight into
				// ChartTabGroupPane at the same index.
				try {
					dockManager.Insert(insertIndex, contentPane, stripChartPaneViewModel.ParentName);
				}
				catch (ArgumentException e) {
					_logger.Debug(e, "Failed to insert a content pane into its parent");
					ChartTabGroupPane.Items.Insert(insertIndex, contentPane);
				}
				// Only a view model flagged IsSelected gets its pane activated.
				if (stripChartPaneViewModel.IsSelected) {
					contentPane.Activate();
				}
			}
		}

		/// <summary>
		/// Finds the ContentPane for the asking view model and writes the Name of the pane's parent
		/// element into e.Name; if no pane is found, e.Name is left unchanged.
		/// </summary>
		private void ChartPaneViewModel_GetParentName(object sender, ParentInfoEventArgs e) {
			var contentPane = dockManager.GetContentPane(sender);
			if (contentPane == null) {
				return;
			}
			var parent = contentPane.Parent as FrameworkElement;
			// ReSharper disable once PossibleNullReferenceException
			var name = parent.Name;
			e.Name = name;
		}

		/// <summary>
		/// The Closing handler is detached before the Close command, otherwise ContentPane_Closing
		/// would execute RemoveChartPaneCommand for a view model already leaving the collection. A
		/// failed close is only logged, and the content is disposed either way.
		/// </summary>
		private void RemoveChartPanes(IEnumerable<StripChartPaneViewModel> chartPaneViewModels) {
			if (chartPaneViewModels == null) {
				return;
			}

			foreach (var stripChartPaneViewModel in chartPaneViewModels) {
				_logger.Debug("Removing chart pane view for {ChartPaneViewModel}", stripChartPaneViewModel);

				var contentPane = dockManager.GetContentPane(stripChartPaneViewModel);
				contentPane.Closing -= ContentPane_Closing;

				var removeSuccess = contentPane.ExecuteCommand(ContentPaneCommands.Close);
				if (!removeSuccess) {
					_logger.Warning("Failed to remove chart pane view for {ChartPaneViewModel}", stripChartPaneViewModel);
				}

				var stripChartPaneContent = contentPane.Content as StripChartPaneContent;
				stripChartPaneContent.Dispose();
			}
		}

		/// <summary>
		/// Passes the pane's DataContext view model to RemoveChartPaneCommand, which the removal
		/// path above then reacts to through the collection change.
		/// </summary>
		private void ContentPane_Closing(object sender, PaneClosingEventArgs e) {
			_logger.Debug("{ControlName} is closing", nameof(ContentPane));
			var contentPane = sender as ContentPane;
			var stripChartPaneViewModel = contentPane.DataContext as StripChartPaneViewModel;
			_mainWindowViewModel.RemoveChartPaneCommand.Execute(stripChartPaneViewModel);
		}

		/// <summary>
		/// An empty selection returns before any view model is touched; otherwise only the first
		/// added ContentPane is used.
		/// </summary>
		private void ChartTabGroupPane_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (e.AddedItems.Count < 1) {
				_logger.Debug("{ControlName} has no selected items", nameof(ChartTabGroupPane));
				return;
			}

			var contentPane = e.AddedItems.OfType<ContentPane>().FirstOrDefault();
			var stripChartPaneContent = contentPane.Content as StripChartPaneContent;
			// The view model is read from the content's DataContext rather than the pane's.
			var stripChartViewModel = stripChartPaneContent.DataContext as StripChartPaneViewModel;
			_mainWindowViewModel.UpdateSelectedStripChartPane(stripChartViewModel);

			_logger.Debug("{ControlName} selection changed to {SelectionName}", nameof(ChartTabGroupPane), contentPane.Header);

			// After each non-empty selection change, every pane view model's Index is rewritten to
			// its tab position.
			UpdateTabIndexes();
		}

		/// <summary>
		/// Writes each tab's position into its view model's Index, skipping unchanged ones: tabs
		/// ordered [B, A] with A.Index 0 and B.Index 1 become B.Index 0 and A.Index 1.
		/// </summary>
		private void UpdateTabIndexes() {
			_logger.Debug("Updating {ControlName} indexes", nameof(ChartTabGroupPane));
			var stripChartPaneContents = ChartTabGroupPane.Items.Cast<ContentPane>().ToList();
			foreach (var panel in stripChartPaneContents) {
				var stripChartPaneContent = panel.Content as StripChartPaneContent;
				var stripChartPaneViewModel = stripChartPaneContent.DataContext as StripChartPaneViewModel;
				var index = ChartTabGroupPane.Items.IndexOf(panel);

				if (stripChartPaneViewModel.Index != index) {
					_logger.Debug("{TabName} index changed to {Index}", panel.Header, index);
					stripChartPaneViewModel.Index = index;
				}
			}
		}

		#endregion

		#region DockManager
		/// <summary>
		/// Lets the view model pull the current layout as a string and push a layout to apply.
		/// </summary>
		public void DockManager_Constructor() {
			_layoutPath = Environment.ExpandEnvironmentVariables(Settings.Default.DockManagerLayoutFilePath);

			_mainWindowViewModel.GetViewLayout += MainWindowViewModel_GetViewLayout;
			_mainWindowViewModel.SetViewLayout += MainWindowViewModel_SetViewLayout;
		}

		/// <summary>
		/// Called from MainWindow_Loaded. After loading the layout, ParameterContentPane and
		/// ZoomBar are bound to IsLoggerActive; false maps to Collapsed through
		/// BooleanToVisibilityConverter.
		/// </summary>
		private void DockManager_Loaded(object sender, RoutedEventArgs e) {
			DockManager_LoadDefaultLayout();

			var parameterPaneVisibilityBinding = new Binding(nameof(_mainWindowViewModel.IsLoggerActive)) {
				Converter = new BooleanToVisibilityConverter(),
				Source = DataContext
			};
			BindingOperations.SetBinding(ParameterContentPane, VisibilityProperty, parameterPaneVisibilityBinding);
			BindingOperations.SetBinding(ZoomBar, VisibilityProperty, parameterPaneVisibilityBinding);

			_logger.Debug("DockManager loaded");
		}

		/// <summary>
		/// A missing file only logs a warning, and any load exception is logged and swallowed,
		/// leaving the current layout in place.
		/// </summary>
		private void DockManager_LoadDefaultLayout() {
			var dockManagerLayoutExists = System.IO.File.Exists(_layoutPath);
			if (!dockManagerLayoutExists) {
				_logger.Warning("DockManager default layout file not found");
				return;
			}
			try {
				using (var fs = new FileStream(_layoutPath, FileMode.Open, FileAccess.Read)) {
					dockManager.LoadLayout(fs);
					_logger.Debug("DockManager default layout loaded");
				}
			}
			catch (Exception e) {
				_logger.Error(e, "Error while loading DockManager default layout: {LayoutPath}", _layoutPath);
			}
		}

		private string MainWindowViewModel_GetViewLayout() {
			return dockManager.SaveLayout();
		}

		/// <summary>
		/// Malformed XML or an InvalidOperationException falls back to the default layout file;
		/// other exceptions propagate to the caller.
		/// </summary>
		private void MainWindowViewModel_SetViewLayout(string layout) {
			_logger.Debug("Loading custom Infragistics DockManager layout");
			try {
				dockManager.LoadLayout(layout);
			}
			catch (Exception e) when (e is XmlException || e is InvalidOperationException) {
				_logger.Debug(e, "Error while setting custom layout");
				DockManager_LoadDefaultLayout();
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// The Initialized handler is attached before InitializeComponent so it sees
		/// initialization. The view model is created after it, then set as DataContext before the
		/// two helpers that subscribe to it.
		/// </summary>
		public MainWindow(ILogger logger, string[] args) {
			_logger = logger;
			_args = args;

			var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
			Name = $"{assemblyName}";

			Initialized += MainWindow_Initialized;

			InitializeComponent();

			this.Loaded += MainWindow_Loaded;
			Closing += MainWindow_Closing;

			_mainWindowViewModel = new MainWindowViewModel(new DialogService(), logger, new PreferencesModel(logger));
			_mainWindowViewModel.PropertyChanged += MainWindowViewModel_PropertyChanged;

			DataContext = _mainWindowViewModel;

			DockManager_Constructor();
			ChartPane_Constructor();
		}

		/// <summary>
		/// Only PidListViewModel changes are acted on. The assignment goes through
		/// Dispatcher.Invoke so it works when the change is raised off the UI thread.
		/// </summary>
		private void MainWindowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			switch (e.PropertyName) {
				case nameof(_mainWindowViewModel.PidListViewModel):
					_logger.Debug("{ViewModelName} is updating the {PropertyName} of its {ControlName}",
						nameof(MainWindowViewModel), nameof(ItemsControl.DataContext), nameof(PidListControl));
					Dispatcher.Invoke(() => PidListControl.DataContext = _mainWindowViewModel.PidListViewModel);
					break;
				default:
					_logger.Verbose("{WindowName} ignoring property change: {ViewModelName}.{PropertyName}",
						nameof(MainWindow), nameof(MainWindowViewModel), e.PropertyName);
					break;
			}
		}

		/// <summary>
		/// A minimized state is written back to settings as Normal. A window that WindowManagement
		/// reports as off screen gets its size and location reset to defaults.
		/// </summary>
		private void MainWindow_Initialized(object sender, EventArgs e) {
			_logger.Debug("MainWindow initialized");
			Settings.Default.PropertyChanged += Default_PropertyChanged;
			if (WindowState == WindowState.Minimized) Settings.Default.MainWindowState = WindowState.Normal;
			var windowManagement = new WindowManagement(_logger);
			if (!windowManagement.IsVisibleOnScreen(this)) ResetSizeAndLocation();
		}

		/// <summary>
		/// If the view model declines closure the close is canceled; otherwise the streaming view
		/// model is disposed.
		/// </summary>
		private void MainWindow_Closing(object sender, CancelEventArgs e) {
			_logger.Debug("MainWindow closing");
			if (!_mainWindowViewModel.PromptToAllowClosureOfLoggingSession()) {
				_logger.Debug("User canceled close");
				e.Cancel = true;
				return;
			}
			_mainWindowViewModel.VehicleStreamingViewModel.Dispose();
		}

		/// <summary>
		/// The TwoWay binding writes window state changes into Settings, which
		/// Default_PropertyChanged saves immediately.
		/// </summary>
		private async void MainWindow_Loaded(object sender, RoutedEventArgs e) {
			_logger.Debug("MainWindow loaded");

			// Bind saved settings
			var mainWindowStateBinding = new Binding(nameof(Settings.MainWindowState)) {
				Source = Settings.Default,
				Mode = BindingMode.TwoWay
			};
			BindingOperations.SetBinding(this, WindowStateProperty, mainWindowStateBinding);

			DockManager_Loaded(sender, e);
			// Only the first argument is opened, and _args is cleared so a later Loaded does not
			// reopen it.
			if (_args?.Any() == true) {
				await _mainWindowViewModel.OpenFile(_args[0]);
				_args = null;
			}
		}

		/// <summary>
		/// Every settings change triggers a save, including each assignment in
		/// ResetSizeAndLocation.
		/// </summary>
		private void Default_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			_logger.Verbose("MainWindow setting changed: {SettingName}", e.PropertyName);
			Settings.Default.Save();
		}

		/// <summary>
		/// Parses each setting's declared default from its string form, width and height as double
		/// and top and left as int; a default that fails to parse leaves that setting unchanged.
		/// </summary>
		private void ResetSizeAndLocation() {
			_logger.Debug("Reseting window size and location");
			var width = Settings.Default.Properties["MainWindowWidth"].DefaultValue as string;
			var height = Settings.Default.Properties["MainWindowHeight"].DefaultValue as string;
			var top = Settings.Default.Properties["MainWindowTop"].DefaultValue as string;
			var left = Settings.Default.Properties["MainWindowLeft"].DefaultValue as string;
			if (double.TryParse(width, out double doubleWidth)) Settings.Default.MainWindowWidth = doubleWidth;
			if (double.TryParse(height, out double doubleHeight)) Settings.Default.MainWindowHeight = doubleHeight;
			if (int.TryParse(top, out var intTop)) Settings.Default.MainWindowTop = intTop;
			if (int.TryParse(left, out var intLeft)) Settings.Default.MainWindowLeft = intLeft;
		}

		private void PreferencesButtonTool_Click(object sender, RoutedEventArgs e) {
			// Modal and owned by this window, editing the same PreferencesViewModel the main view
			// model holds.
			var preferenceWindow = new PreferencesWindow(_mainWindowViewModel.PreferencesViewModel) {Owner = this};
			preferenceWindow.ShowDialog();
		}

		private void ExitButtonTool_Click(object sender, RoutedEventArgs e) {
			// Close raises Closing, so exiting passes through the logging-session prompt.
			Close();
		}

		#endregion
	}
}
