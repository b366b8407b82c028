/*
 * A base view model for one calibration item that pairs a fixed item and a tunable item, both read
 * from Data. It turns Data's property changes into its own notifications. It switches the cell
 * display among Tune, Fixed, Diff and PercentageChanged through toggle commands, which can run
 * only while HasFixedCalItemErrors is false. It also fills CalibrationCommands with undo, redo,
 * tuning and paste commands, and every paste variant goes through PasteWithModifier with a
 * combining function. Subclasses supply the difference scan, the display refresh and the editing
 * commands. Notifications can be held back and replayed later, and Dispose detaches from Data and
 * drops all subscribers.
 */
using Calibrations;
using Calibrations.Exceptions;
using Calibrations.Interfaces;
using Microsoft.Toolkit.Mvvm.Input;
using Ixravo.PowerCal.ViewModels.Commands;
using Ixravo.PowerCal.ViewModels.EventArgs;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Properties;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.TuneItemDataModels;
using Ixravo.UI.Utils;
using Ixravo.UI.Utils.Interfaces;
using Ixravo.UI.Utils.WpfClipboard;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using UnitConversion.Interfaces;

namespace Ixravo.PowerCal.ViewModels
{
	public abstract class BaseTuneItemViewModel : IBaseTuneItemViewModel, ITreeViewableBaseItemViewModel, IBaseItemViewModel, INotifyPropertyChanged, IDisposable, ISelectable
	{
		#region Commands

		private ICommand _ToggleFixedTunedCommand;

		private ICommand showDiffCommand;

		private ICommand _ToggleHeatMapCommand;

		public ICommand ToggleFixedTunedCommand => _ToggleFixedTunedCommand;

		public ICommand ShowDiffCommand => showDiffCommand;

		public ICommand ShowPercentageDiff { get; }

		public ICommand ToggleHeatMapCommand => _ToggleHeatMapCommand;

		public bool IsVisibleForSearchFilter { get; set; } = true;

		#endregion  // Commands

		#region "Max Value Store"
		/// <summary>
		/// Static, so every instance shares it. Each call to the data constructor rebuilds it, and
		/// GetMaxValueForDataType reads it.
		/// </summary>
		protected static Dictionary<Type, double> maxValueStore;
		#endregion

		#region SuspendingPropertyNotifications 
		/// <summary>
		/// Names of the notifications held back while suspended. Because it is a set, a property
		/// raised many times during a suspension is replayed only once.
		/// </summary>
		private HashSet<string> suspendedNotificationList;

		// backing store to suspend/start propchange notifications
		private bool _propertyChangeNoticationSuspended;
		#endregion

		private bool _isDirty, _isChangedFromFixed, _IsVisible, _isSelected;
		private bool _IsEnabled;

		private CalibrationDisplayMode currentDisplayMode;

		private TuneItemValueViewModel firstSelectedCell;

		/// <summary>
		/// A public backing field for HasFixedCalItemErrors. Writing it directly skips both the
		/// notification and the refresh of the toggle commands' can-execute state.
		/// </summary>
		public bool _HasFixedCalItemErrors;
		private bool _IsHeatMapEnabled;
		#region Dispose Fields
		private bool _disposed;
		#endregion

		#region Error Callbacks
		/// <summary>
		/// Runs MessageBox.Show on a thread-pool thread through Task.Run, so the task completes
		/// when the user dismisses the box.
		/// </summary>
		protected readonly Func<Task> MultipleSelectionCopyErrorCallback = async () =>
		{
			await Task.Run(()=>
				MessageBox.Show(
					Properties.Resources.MULTIPLE_SELECTION_COPY_ERROR_TEXT,
					Properties.Resources.MULTIPLE_SELECTION_COPY_ERROR_TITLE,
					MessageBoxButton.OK));
		};
		/// <summary>
		/// Resolves to true only when the user picks Yes. Closing the box or picking No gives
		/// false.
		/// </summary>
		protected readonly Func<Task<bool>> SelectionSizeMismatchWarningHandler = async () => await Task.Run(() =>
			MessageBox.Show(
				Properties.Resources.SELECTION_SIZE_MISMATCH_TEXT,
				Properties.Resources.SELECTION_SIZE_MISMATCH_TITLE,
				MessageBoxButton.YesNo) == MessageBoxResult.Yes);
		/// <summary>
		/// Used by PasteMultiplyCustomPct when the custom-percent dialog is not confirmed.
		/// </summary>
		protected readonly Func<Task> InvalidPasteSelectionRegionErrorHandler = async () =>
		{
			await Task.Run(() =>
				MessageBox.Show(
					Properties.Resources.INVALID_PASTE_MULTIPLE_SELECTIONS_ERROR_TEXT,
					Properties.Resources.INVALID_PASTE_MULTIPLE_SELECTIONS_ERROR_TITLE,
					MessageBoxButton.OK));
		};
		#endregion

		#region Class Event Handling
		public event EventHandler<NotifySelectedTuneItemCellChangeEventArgs> SelectedCellChanged;
		#endregion
		/// <summary>
		/// Unlike the data constructor, this one does not assign Data, subscribe to it, set
		/// _IsEnabled or fill maxValueStore.
		/// </summary>
		public BaseTuneItemViewModel()
		{
			PropertyChangeNotificationSuspended = false;
			suspendedNotificationList = [];
			WatchForChanges = true;
			_HasFixedCalItemErrors = false;
			// The three display toggles stay disabled while HasFixedCalItemErrors is true.
			// NotifyPropertyChanged re-queries them whenever that property is raised.
			showDiffCommand = new RelayCommand(() => this.ToggleDiffMode(), () => HasFixedCalItemErrors == false);
			_ToggleFixedTunedCommand = new RelayCommand(() => this.ToggleFixedTuned(), () => HasFixedCalItemErrors == false);
			ShowPercentageDiff = new RelayCommand(() => this.TogglePercentageDiff(), () => HasFixedCalItemErrors == false);
			CalibrationCommands = new CalibrationCommands();
			// SetUpTuningCommands calls virtual and abstract members from the constructor, so
			// subclass overrides run before the derived constructor body has executed.
			SetUpTuningCommands();
			DisplayAdapters = [];
			_ToggleHeatMapCommand = new RelayCommand(() => this.ToggleHeatMap());
		}

		/// <summary>
		/// Assigns Data before SetUpTuningCommands, so subclass command setup can already read
		/// Data.
		/// </summary>
		public BaseTuneItemViewModel(BaseTuneItemData data)
		{
			PropertyChangeNotificationSuspended = false;
			suspendedNotificationList = [];
			Data = data;
			currentDisplayMode = CalibrationDisplayMode.Tune;
			WatchForChanges = true;
			_HasFixedCalItemErrors = false;
			showDiffCommand = new RelayCommand(() => this.ToggleDiffMode(), () => HasFixedCalItemErrors == false);
			_ToggleFixedTunedCommand = new RelayCommand(() => this.ToggleFixedTuned(), () => HasFixedCalItemErrors == false);
			ShowPercentageDiff = new RelayCommand(() => this.TogglePercentageDiff(), () => HasFixedCalItemErrors == false);
			CalibrationCommands = new CalibrationCommands();
			SetUpTuningCommands();
			DisplayAdapters = [];
			_ToggleHeatMapCommand = new RelayCommand(() => this.ToggleHeatMap());
			// Dispose removes this subscription again.
			Data.PropertyChanged += Data_PropertyChanged;
			_IsEnabled = true;
			// Rebuilds the shared table on every construction, replacing the one other instances
			// were using.
			InitMaxValueStore();
		}

		/// <summary>
		/// initialize the max valeus that can be stored in the data type of the cell
		/// this gets used for scaling the heatmap since we always want scale to the max value, not the max value in the current cal
		/// </summary>
		private static void InitMaxValueStore()
		{
			maxValueStore = new Dictionary<Type, double>()
			{
				{typeof(byte), byte.MaxValue},
				{typeof(sbyte), sbyte.MaxValue},
				{typeof(short), short.MaxValue},
				{typeof(ushort), ushort.MaxValue},
				{typeof(int), int.MaxValue},
				{typeof(uint), uint.MaxValue},
				{typeof(float), float.MaxValue},
				{typeof(double), double.MaxValue},
				{typeof(long), long.MaxValue},
				{typeof(ulong), ulong.MaxValue}
			};
		}
		#region Property Changed Event Handlers
		/// <summary>
		/// Maps Data's property names onto this view model's properties. A replaced fixed or tune
		/// item triggers a rescan of differences before the notification, and any other property
		/// name is ignored.
		/// </summary>
		private void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "FixedItem")
			{
				ScanForDifferences();
				NotifyPropertyChanged(nameof(FixedCalItem));
			}
			else if (e.PropertyName == "TuneItem")
			{
				ScanForDifferences();
				NotifyPropertyChanged(nameof(TunableCalItem));
			}
			else if (e.PropertyName is "IsFixedItemEnabled" or "IsTuneItemEnabled")
			{
				NotifyPropertyChanged(nameof(IsEnabled));
			}
			else if (e.PropertyName is "IsTuneItemVisible" or "IsFixedItemVisible")
			{
				NotifyPropertyChanged(nameof(IsVisible));
			}
		}
		#endregion

		public virtual BaseTuneItemData Data { get; protected set; }

		public CalibrationCommands CalibrationCommands { get; }

		public ICalibrationItem FixedCalItem
		{
			get
			{
				return Data.FixedItem;
			}
		}

		public ICalibrationItem TunableCalItem
		{
			get
			{
				return Data.TuneItem;
			}
		}
		public bool IsDirty
		{
			get { return _isDirty; }
			set
			{
				if (value != _isDirty)
				{
					_isDirty = value;
					NotifyPropertyChanged("IsDirty");
				}
			}
		}

		public bool IsChangedFromFixed
		{
			get { return _isChangedFromFixed; }
			set
			{
				if (value != _isChangedFromFixed)
				{
					_isChangedFromFixed = value;
					NotifyPropertyChanged(nameof(IsChangedFromFixed));
				}
			}
		}

		public bool IsVisible
		{
			// The effective visibility needs both the local flag and the tunable item's own flag.
			get { return _IsVisible && TunableCalItem.IsVisible; }
			set
			{
				// Compares the effective value before and after the write, so a notification fires
				// only when the combination changes. For example, while the tunable item is
				// hidden, setting the local flag from true to false raises nothing.
				bool oldValue = IsVisible;
				_IsVisible = value;
				if (oldValue != IsVisible)
					NotifyPropertyChanged(nameof(IsVisible));
			}
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				if (_isSelected == value) return;
				_isSelected = value;
				NotifyPropertyChanged(nameof(IsSelected));
			}
		}

		public bool IsEnabled
		{
			// Like IsVisible, the effective value combines the local flag with the tunable item's
			// flag, and the setter notifies only when that combination changes.
			get { return _IsEnabled && TunableCalItem.IsEnabled; }
			set
			{
				bool oldValue = IsEnabled;
				_IsEnabled = value;
				if (oldValue != IsEnabled)
					NotifyPropertyChanged("IsEnabled");
			}
		}

		// implement search filter properties
		public string Name => ((ISearchableCalItem) this.TunableCalItem)?.Name;

		public string Description
		{
			get
			{
				// Builds the description followed by a newline, then appends the comment. A part
				// that is null or whitespace is dropped. For example, description "Idle" and
				// comment "raised" give "Idle\nraised", and two blank parts give an empty string.
				string firstPart = string.IsNullOrWhiteSpace(((ISearchableCalItem) this.TunableCalItem)?.Description)
					? null
					: ((ISearchableCalItem) this.TunableCalItem)?.Description + "\n";
				string secondPart = string.IsNullOrWhiteSpace(((ISearchableCalItem) this.TunableCalItem)?.Comment)
					? null
					: ((ISearchableCalItem) this.TunableCalItem)?.Comment ?? "";
				return firstPart + secondPart;
			}
		}

		public bool WatchForChanges { get; set; }

		/// <summary>
		/// The setter ignores a repeated value. Otherwise it stores the new mode, lets the subclass
		/// refresh its cells through SetDataDisplay, and only then notifies.
		/// </summary>
		public virtual CalibrationDisplayMode CurrentDisplayMode
		{

			get
			{
				return currentDisplayMode;
			}
			set
			{
				if (currentDisplayMode == value) return;
				currentDisplayMode = value;
				SetDataDisplay(currentDisplayMode);
				NotifyPropertyChanged("CurrentDisplayMode");
			}
		}

		public TuneItemValueViewModel FirstSelectedCell
		{
			get { return firstSelectedCell; }
			// Raises a notification even when the same cell is assigned again.
			protected set
			{
				firstSelectedCell = value;
				NotifyPropertyChanged(nameof(FirstSelectedCell));
			}
		}

		#region Error Handling
		public virtual bool HasTunedConversionErrors { get; protected set; }
		public virtual bool HasFixedConversionErrors { get; protected set; }
		public virtual bool HasFixedCalItemErrors
		{
			get
			{
				return _HasFixedCalItemErrors;
			}
			set
			{
				if (_HasFixedCalItemErrors != value)
				{
					_HasFixedCalItemErrors = value;
					NotifyPropertyChanged("HasFixedCalItemErrors");
				}
			}
		}

		public Dictionary<string, ITuneItemDisplayAdapter> DisplayAdapters { get; }

		public virtual bool IsHeatMapEnabled
		{
			get
			{
				return _IsHeatMapEnabled;
			}
			set
			{
				if (value != _IsHeatMapEnabled)
				{
					_IsHeatMapEnabled = value;
					NotifyPropertyChanged("IsHeatMapEnabled");
				}
			}
		}
		#endregion
		#region Property Notifications

		public delegate void TuneValueChangedEventHandler(object sender, PropertyChangedEventArgs e);
		public event TuneValueChangedEventHandler TuneValueChanged;

		public bool PropertyChangeNotificationSuspended
		{
			get
			{
				return _propertyChangeNoticationSuspended;
			}
			// Resuming replays each held notification once, then empties the list so a later
			// suspension starts fresh.
			set
			{
				if (_propertyChangeNoticationSuspended == value)
					return;
				_propertyChangeNoticationSuspended = value;
				// when turned back on, send the ones we missed
				if (_propertyChangeNoticationSuspended == false)
				{
					foreach (string suspendedProperty in suspendedNotificationList)
						NotifyPropertyChanged(suspendedProperty);
					suspendedNotificationList.Clear();
				}
			}
		}

		#endregion

		#region CleanUp

		/// <summary>
		/// An empty hook that subclasses can override.
		/// </summary>
		public virtual void CleanUp()
		{
		}

		#endregion

		#region Abstract Methods
		public abstract void ScanForDifferences();

		public abstract void SetSavePoint();

		protected abstract void SetDataDisplay(CalibrationDisplayMode displayMode);
		#endregion
		#region Extra Methods
		public virtual void Focused()
		{

		}
		public virtual void LostFocus()
		{

		}
		/// <summary>
		/// toggles display mode from fixed to tuned
		/// </summary>
		public void ToggleFixedTuned()
		{
			// From Fixed this returns to Tune. From any other mode, Diff and PercentageChanged
			// included, it goes to Fixed.
			CurrentDisplayMode = CurrentDisplayMode == CalibrationDisplayMode.Fixed
				? CalibrationDisplayMode.Tune
				: CalibrationDisplayMode.Fixed;
		}
		/// <summary>
		/// toggles display value mode from value to diff
		/// </summary>
		public void ToggleDiffMode()
		{
			// From Diff this returns to Tune. Any other mode switches to Diff.
			CurrentDisplayMode = CurrentDisplayMode == CalibrationDisplayMode.Diff
				? CalibrationDisplayMode.Tune
				: CalibrationDisplayMode.Diff;
		}

		public void TogglePercentageDiff()
		{
			// From PercentageChanged this returns to Tune. Any other mode switches to
			// PercentageChanged.
			CurrentDisplayMode = currentDisplayMode == CalibrationDisplayMode.PercentageChanged
				? CalibrationDisplayMode.Tune
				: CalibrationDisplayMode.PercentageChanged;
		}

		/// <summary>
		/// Toggles display mode from diff to tune, or fixed to tune
		/// </summary>
		public void ToggleTuneMode()
		{
			if (CurrentDisplayMode != CalibrationDisplayMode.Tune)
			{
				CurrentDisplayMode = CalibrationDisplayMode.Tune;
			}
		}
		/// <summary>
		/// toggles heatmap
		/// </summary>
		public void ToggleHeatMap()
		{
			IsHeatMapEnabled = !IsHeatMapEnabled;
		}

		public virtual void ConvertUnits(IUnit toUnit)
		{
			// A null unit leaves both items unchanged. Otherwise the fixed item is converted
			// before the tunable one.
			if (toUnit == null)
				return;
			FixedCalItem.ConvertUnits(toUnit);
			TunableCalItem.ConvertUnits(toUnit);
		}

		protected void FireTuneValueChanged(
			object sender,
			PropertyChangedEventArgs e)
		{
			TuneValueChanged?.Invoke(sender, e);
		}

		protected virtual void FireSelectedTuneValueChanged(
			TuneItemValueViewModel oldValue,
			TuneItemValueViewModel newValue)
		{
			// The event args are built with the new cell first and the old cell second.
			SelectedCellChanged?.Invoke(this, new NotifySelectedTuneItemCellChangeEventArgs(newValue, oldValue));
		}

		protected void FireSelectedTuneValueChanged(ICellValueViewModel pCellVm)
		{
			SelectedCellChanged?.Invoke(this, new NotifySelectedTuneItemCellChangeEventArgs(pCellVm));
		}

		#endregion

		#region SetDirty
		/// <summary>
		/// Registers the action with the global undo manager keyed by this view model. The undo and
		/// redo commands below use the same key.
		/// </summary>
		public virtual void UpdateUndoManager(IUniversalUndoableCommand pUndoableAction)
		{
			UndoManager.GlobalUndoManager.AddUndo(this, pUndoableAction);
		}
		#endregion

		#region Tuning Functions
		/// <summary>
		/// The paste setup methods are not called from here, and neither is SetupCopyCommand.
		/// </summary>
		protected virtual void SetUpTuningCommands()
		{
			SetupUndoCommand();
			SetupRedoCommand();
			SetUpIncrementCommand();
			SetUpDecrementCommand();
			SetupRestoreFixedValuesCommand();
			SetupSetValueCommand();
			SetupAddCommand();
			SetupSubtractCommand();
			SetupMultiplyCommand();
			SetupDivideCommand();
			SetupAddPercentageCommand();
			SetupSubtractPercentageCommand();
		}
		protected abstract void SetUpIncrementCommand();
		protected abstract void SetUpDecrementCommand();
		protected virtual void SetupPasteCommand()
		{
			CalibrationCommands.PasteCommand = CreatePastingCommand(Paste);
		}
		protected virtual void SetupPasteAndAddCommand()
		{
			CalibrationCommands.PasteAndAddCommand = CreatePastingCommand(PasteAndAdd);
		}
		protected virtual void SetupPasteAndSubtractCommand()
		{
			CalibrationCommands.PasteAndSubtractCommand = CreatePastingCommand(PasteAndSubtract);
		}
		protected virtual void SetupPasteAndOffsetPctCommand()
		{
			// Offsets each cell by clipboard value times 1 percent. For example, a cell of 200
			// with a clipboard value of 5 gives 200 × 0.05 + 200 = 210.
			CalibrationCommands.PasteAndOffsetPctCommand = CreatePastingCommand(() => PasteAndOffsetPercent(0.01));
		}
		protected virtual void SetupPasteAndOffset50PctCommand()
		{
			// Uses a factor of 0.005. For example, a cell of 200 with a clipboard value of 5 gives
			// 200 × 0.025 + 200 = 205.
			CalibrationCommands.PasteAndOffset50PctCommand = CreatePastingCommand(() => PasteAndOffsetPercent(0.005));
		}
		protected virtual void SetupPasteAndMultiplyCommand()
		{
			CalibrationCommands.PasteAndMultiplyCommand = CreatePastingCommand(PasteAndMultiply);
		}
		protected virtual void SetupPasteMultiply10PctCommand()
		{
			// Multiplies the cell by the clipboard value and by 0.1. For example, 200 and 5 give
			// 100.
			CalibrationCommands.PasteMultiply10PctCommand = CreatePastingCommand(() => PasteAndMultiplyPercent(0.1));
		}

		protected virtual void SetupPasteMultiply50PctCommand()
		{
			// Multiplies the cell by the clipboard value and by 0.5. For example, 200 and 5 give
			// 500.
			CalibrationCommands.PasteMultiply50PctCommand = CreatePastingCommand(() => PasteAndMultiplyPercent(0.5));
		}

		protected virtual void SetupPasteMultiplyCustomPctCommand()
		{
			CalibrationCommands.PasteMultiplyCustomPctCommand = CreatePastingCommand(PasteMultiplyCustomPct);
		}
		protected abstract void SetupRestoreFixedValuesCommand();
		protected abstract void SetupSetValueCommand();
		protected abstract void SetupAddCommand();
		protected abstract void SetupSubtractCommand();
		protected abstract void SetupMultiplyCommand();
		protected abstract void SetupDivideCommand();
		protected abstract void SetupAddPercentageCommand();
		protected abstract void SetupSubtractPercentageCommand();
		protected virtual void SetupCopyCommand() { }
		public virtual Task Paste() => Task.CompletedTask;
		public abstract bool UpdateFixedCalItem(ICalibrationItem pNewFixedCalItem, out CalibrationItemException error);
		protected virtual void SetupUndoCommand()
		{
			// Undo and redo are available only while IsEnabled is true.
			CalibrationCommands.UndoCommand = new RelayCommand(() => UndoManager.GlobalUndoManager.Undo(this), () => IsEnabled);
		}
		protected virtual void SetupRedoCommand()
		{
			CalibrationCommands.RedoCommand = new RelayCommand(() => UndoManager.GlobalUndoManager.Redo(this), () => IsEnabled);
		}
		/// <summary>
		/// The base predicate always answers false, so paste commands stay disabled unless a
		/// subclass overrides this.
		/// </summary>
		protected virtual Func<bool> PasteCommandsCanExecute(object p0) => () => false;

		protected virtual IRelayCommand CreatePastingCommand(Func<Task> method)
		{
			// The can-execute predicate is obtained once, when the command is created, and the
			// command keeps reusing that same function.
			return new AsyncRelayCommand(method, this.PasteCommandsCanExecute(null));
		}
		protected abstract void InvalidateFixedCalItem();
		/// <summary>
		/// Returns NaN for a type missing from the table, such as decimal. It depends on a data
		/// constructor having filled maxValueStore first.
		/// </summary>
		public static double GetMaxValueForDataType(Type pDataType)
		{
			double maxValue = double.NaN;
			if (maxValueStore.ContainsKey(pDataType))
			{
				maxValue = maxValueStore[pDataType];
			}
			return maxValue;
		}

		#region Paste Modifying

		public async Task PasteMultiplyCustomPct()
		{
			// Reads the clipboard parameter data before the modal dialog opens.
			ClipboardHelper.GetParameterData();
			var window = new CustomPastePct();
			var result = window.ShowDialog();
			// The integer percent is read before the dialog is closed. OK divides it by 100, so 25
			// becomes a factor of 0.25, while any other result shows the invalid-paste error.
			int pct = window.CustomPct;
			window.Close();
			if (result != null && result == true)
			{
				await PasteAndMultiplyPercent(pct / 100.0);
			}
			else
			{
				await InvalidPasteSelectionRegionErrorHandler();
			}
		}

		public async Task PasteAndAdd()
		{
			await PasteWithModifier((dataValue, clipboardValue) => dataValue + clipboardValue);
		}

		public async Task PasteAndSubtract()
		{
			await PasteWithModifier((dataValue, clipboardValue) => dataValue - clipboardValue);
		}

		public async Task PasteAndOffsetPercent(double offsetMultiply)
		{
			// The result is the cell plus the cell times (clipboard value × offsetMultiply), which
			// raises the cell by that percentage of itself.
			await PasteWithModifier((dataValue, clipboardValue) => dataValue * (clipboardValue * offsetMultiply) + dataValue);
		}

		public async Task PasteAndMultiply()
		{
			await PasteWithModifier((dataValue, clipboardValue) => dataValue * clipboardValue);
		}

		public async Task PasteAndMultiplyPercent(double decimalPercent)
		{
			// decimalPercent is applied on top of the plain product of cell and clipboard value.
			await PasteWithModifier((dataValue, clipboardValue) => dataValue * clipboardValue * decimalPercent);
		}

		/// <summary>
		/// The base version does nothing and completes at once. Every paste variant above routes
		/// through it with a function of (cell value, clipboard value).
		/// </summary>
		public virtual Task PasteWithModifier(Func<double, double, double> modifier) => Task.CompletedTask;

		#endregion
		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string psProperty = null)
		{
			// While suspended, the name is queued and nothing is raised. This includes
			// HasFixedCalItemErrors, so the command refresh waits until the replay.
			if (this.PropertyChangeNotificationSuspended)
			{
				this.suspendedNotificationList.Add(psProperty);
				return;
			}
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(psProperty));
			// Re-queries the display toggle commands, whose can-execute checks depend on
			// HasFixedCalItemErrors.
			if (psProperty == nameof(HasFixedCalItemErrors))
			{
				(showDiffCommand as IRelayCommand)?.NotifyCanExecuteChanged();
				(_ToggleFixedTunedCommand as IRelayCommand)?.NotifyCanExecuteChanged();
				(ShowPercentageDiff as IRelayCommand)?.NotifyCanExecuteChanged();
			}
		}
		#endregion

		#region IDispose Methods
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Runs at most once. When called with disposing false, it only marks the object as
		/// disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (this._disposed) return;
			if (disposing)
			{
				PropertyChanged = null;
				Data.PropertyChanged -= Data_PropertyChanged;
				PropertyChanged = null;
				SelectedCellChanged = null;
				TuneValueChanged = null;
			}
			_disposed = true;
		}
		#endregion
	}
}
