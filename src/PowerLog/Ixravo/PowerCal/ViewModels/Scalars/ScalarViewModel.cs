/*
 * Presents a group of scalar calibration items as one editable set: the full list lives in
 * TuneItems and the user's working set in SelectedItems. Edit commands on CalibrationCommands fan
 * out to each enabled selected item's own command, while clipboard copy and paste move selected
 * values as a single-row grid. Property-change handlers link items: a Value edit in the focused
 * instance spreads to the other selected items, and a display-mode change on one item is pushed to
 * every item. PropertyChangedGuard, WatchForChanges and each item's IsBeingModified flag stop
 * those handlers from reacting to changes they caused themselves.
 */
#region Using Directives

using Calibrations.Interfaces;
using Microsoft.Toolkit.Mvvm.Input;
using Ixravo.PowerCal.ViewModels.Commands;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.UI.Utils.WpfClipboard;
using Ixravo.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

#endregion

namespace Ixravo.PowerCal.ViewModels.Scalars
{
    public class ScalarViewModel : INotifyPropertyChanged, IDeselectable
    {
        /// <summary>
        /// The item the propagation loops in ScalarTuneItemPropertyChanged are writing to at that
        /// moment; change events from it are ignored so the write is not echoed back. It is null
        /// between writes.
        /// </summary>
        protected BaseScalarTuneItemViewModel PropertyChangedGuard;
        /// <summary>
        /// Starts at the enum's default value, so the setter only pushes a mode to the items when
        /// it gets a different value.
        /// </summary>
        private CalibrationDisplayMode currentDisplayMode;
        private Visibility _verticalToggleVisibility;
        
        /// <summary>
        /// Order matters: the SelectedItems handler must be attached before anything is selected,
        /// and CalibrationCommands must exist before SetUpTuningCommands assigns into it. TuneItems
        /// gets its handler last, so the one-item constructor's Add still subscribes to that item.
        /// </summary>
        public ScalarViewModel()
        {
            _verticalToggleVisibility = Visibility.Visible;
            TuneItems = new SmartObservableCollection<BaseScalarTuneItemViewModel>();
            RemoveCommand =
                new RelayCommand<IEnumerable<BaseScalarTuneItemViewModel>>(items => { RemoveItems(items); });
            SelectedItems = new ObservableCollection<BaseScalarTuneItemViewModel>();
            SelectedItems.CollectionChanged += SelectedItemsCollectionChanged;

            CalibrationCommands = new CalibrationCommands();
            SetUpTuningCommands();

            TuneItems.CollectionChanged += TuneItemsCollectionChanged;

            WatchForChanges = true;
        }

        /// <summary>
        /// Chains to the default constructor first, so the Add below goes through
        /// TuneItemsCollectionChanged and the item is subscribed to change events.
        /// </summary>
        public ScalarViewModel(BaseScalarTuneItemViewModel item): this()
        {
            TuneItems.Add(item);
        }

        public SmartObservableCollection<BaseScalarTuneItemViewModel> TuneItems { get; set; }

        /// <summary>
        /// True only in Tune mode; most edit commands check this in CanExecute, so in any other
        /// mode they are disabled.
        /// </summary>
        public bool DisplayTunedValues => CurrentDisplayMode == CalibrationDisplayMode.Tune;

        public ICommand RemoveCommand { get; }

        public ObservableCollection<BaseScalarTuneItemViewModel> SelectedItems { get; }

        public CalibrationCommands CalibrationCommands { get; }

        /// <summary>
        /// When false, ScalarTuneItemPropertyChanged ignores CurrentDisplayMode and IsVisible
        /// notifications from items. Value propagation checks the item's own WatchForChanges
        /// instead.
        /// </summary>
        public bool WatchForChanges { get; set; }

        /// <summary>
        /// Static, so it is shared by every instance. Only the instance stored here copies a Value
        /// edit across its selection.
        /// </summary>
        public static ScalarViewModel FocusedInstance { get; private set; }

        /// <summary>
        /// Setting a new mode passes it to every item through SetDataDisplay before notifying. An
        /// equal value returns early, which stops loops when items report the same mode back.
        /// </summary>
        public virtual CalibrationDisplayMode CurrentDisplayMode
        {
            get => currentDisplayMode;
            set
            {
                if (currentDisplayMode == value)
                {
                    return;
                }
                currentDisplayMode = value;
                SetDataDisplay(currentDisplayMode);

                OnPropertyChanged(nameof(CurrentDisplayMode));
            }
        }

        public Visibility VerticalToggleVisibility
        {
            get => _verticalToggleVisibility;
            set
            {
                if (_verticalToggleVisibility == value)
                {
                    return;
                }
                _verticalToggleVisibility = value;
                OnPropertyChanged(nameof(VerticalToggleVisibility));
            }
        }

        /// <summary>
        /// Replaces every aggregate command on CalibrationCommands with a new RelayCommand. It runs
        /// at construction, after each selection change and in Clear.
        /// </summary>
        private void SetUpTuningCommands()
        {
            SetUpIncrementCommand();
            SetUpDecrementCommand();
            SetupUndoCommand();
            SetupRedoCommand();
            SetupSetValueCommand();
            SetupAddCommand();
            SetupSubtractCommand();
            SetupMultiplyCommand();
            SetupDivideCommand();
            SetupAddPercentageCommand();
            SetupSubtractPercentageCommand();
            SetupRestoreFixedValuesCommand();
            SetupCopyCommand();
            SetupPasteCommand();
        }

        /// <summary>
        /// WatchForChanges is off while each item toggles, so the CurrentDisplayMode notifications
        /// the items raise are not spread across TuneItems. Each item switches on its own.
        /// </summary>
        public void ToggleFixedAndTuned()
        {
            WatchForChanges = false;
            foreach (var scalarTuneItemViewModel in TuneItems)
            {
                scalarTuneItemViewModel.ToggleFixedTuned();
            }
            WatchForChanges = true;
        }

        /// <summary>
        /// Walks the given sequence from last to first by index and rebuilds a list on each pass,
        /// so it also works when items is a lazy query. Removing an item from SelectedItems as well
        /// goes through SelectedItemsCollectionChanged, which unsubscribes it and raises
        /// ScalarCollectionChangedEvent.
        /// </summary>
        private void RemoveItems(IEnumerable<BaseScalarTuneItemViewModel> items)
        {
            for (var i = items.Count() - 1; i >= 0; i--)
            {
                var item = items.ToList()[i];
                TuneItems.Remove(item);

                if (SelectedItems.FirstOrDefault(si => si == item) != null)
                {
                    SelectedItems.Remove(item);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Uses only selected items whose own IncrementCommand can run for this increment type,
        /// then skips disabled ones. IsBeingModified is set around each call so the Value change it
        /// causes is not copied to the other selected items, each of which is incremented
        /// separately.
        /// </summary>
        private void SetUpIncrementCommand()
        {
            CalibrationCommands.IncrementCommand = new RelayCommand<IncrementType>
            (
                incrementType =>
                {
                    foreach (var scalarTuneItemViewModel in SelectedItems
                        .Where(si => si.CalibrationCommands.IncrementCommand.CanExecute(incrementType)))
                    {
                        if (scalarTuneItemViewModel.IsEnabled == false)
                        {
                            continue;
                        }
                        scalarTuneItemViewModel.IsBeingModified = true;
                        scalarTuneItemViewModel.CalibrationCommands.IncrementCommand.Execute(incrementType);
                        scalarTuneItemViewModel.IsBeingModified = false;
                    }
                },
                incrementType => SelectedItems.Count > 0 && DisplayTunedValues
                                                         && SelectedItems.Any(x => x.IsEnabled == true)
            );
        }

        /// <summary>
        /// Works like the increment command: each enabled selected item whose own DecrementCommand
        /// accepts the type is decremented, with IsBeingModified set so no cross-item copy happens.
        /// </summary>
        private void SetUpDecrementCommand()
        {
            CalibrationCommands.DecrementCommand = new RelayCommand<IncrementType>
            (
                incrementType =>
                {
                    // ReSharper disable once LoopCanBeConvertedToQuery
                    foreach (var scalarTuneItemViewModel in SelectedItems.Where(si =>
                        si.CalibrationCommands.DecrementCommand.CanExecute(incrementType)))
                    {
                        if (scalarTuneItemViewModel.IsEnabled == false)
                        {
                            continue;
                        }
                        scalarTuneItemViewModel.IsBeingModified = true;
                        scalarTuneItemViewModel.CalibrationCommands.DecrementCommand.Execute(incrementType);
                        scalarTuneItemViewModel.IsBeingModified = false;
                    }
                },
                incrementType => SelectedItems.Count > 0 && DisplayTunedValues
                                                         && SelectedItems.Any(x => x.IsEnabled == true)
            );
        }

        /// <summary>
        /// Sends undo to each enabled selected item's own history. Unlike increment, its CanExecute
        /// does not require Tune mode.
        /// </summary>
        private void SetupUndoCommand()
        {
            CalibrationCommands.UndoCommand = new RelayCommand
            (
                () =>
                {
                    foreach (var si in SelectedItems)
                    {
                        if (si.IsEnabled == false)
                        {
                            continue;
                        }
                        si.IsBeingModified = true;
                        si.CalibrationCommands.UndoCommand.Execute(null);
                        si.IsBeingModified = false;
                    }
                },
                () => SelectedItems.Count > 0 && SelectedItems.Any(x => x.IsEnabled == true)
            );
        }

        /// <summary>
        /// The redo counterpart of the undo command. It uses the same enabled-item filter and
        /// IsBeingModified bracketing.
        /// </summary>
        private void SetupRedoCommand()
        {
            CalibrationCommands.RedoCommand = new RelayCommand
            (
                () =>
                {
                    foreach (var si in SelectedItems)
                    {
                        if (si.IsEnabled == false)
                        {
                            continue;
                        }
                        si.IsBeingModified = true;
                        si.CalibrationCommands.RedoCommand.Execute(null);
                        si.IsBeingModified = false;
                    }
                },
                () => SelectedItems.Count > 0 && SelectedItems.Any(x => x.IsEnabled == true)
            );
        }

        /// <summary>
        /// Acts only on selected items whose value differs from the fixed value. Unlike the other
        /// commands here, it neither skips disabled items nor sets IsBeingModified, so a restored
        /// Value can pass through the propagation handler.
        /// </summary>
        private void SetupRestoreFixedValuesCommand()
        {
            CalibrationCommands.RestoreFixedValuesCommand = new RelayCommand<bool>
            (
                // ReSharper disable once LoopCanBeConvertedToQuery
                _ =>
                {
                    foreach (var si in SelectedItems.Where(s => s.IsChangedFromFixed))
                    {
                        si.CalibrationCommands.RestoreFixedValuesCommand.Execute(true);
                    }
                },
                _ => SelectedItems.Any(s => s.CalibrationCommands.RestoreFixedValuesCommand.CanExecute(true)) &&
                     DisplayTunedValues
            );
        }

        /// <summary>
        /// CanExecute ignores the argument, so any value, zero included, can be set. Compare the
        /// arithmetic commands, which use CanManipulateData.
        /// </summary>
        private void SetupSetValueCommand()
        {
            CalibrationCommands.SetValueCommand = new RelayCommand<double>
            (
                a =>
                {
                    foreach (var si in SelectedItems)
                    {
                        if (si.IsEnabled == false)
                        {
                            continue;
                        }
                        si.IsBeingModified = true;
                        si.CalibrationCommands.SetValueCommand.Execute(a);
                        si.IsBeingModified = false;
                    }
                },
                b => CanManipulateSelection()
            );
        }

        /// <summary>
        /// Like the other arithmetic commands below, it passes the operand unchanged to each
        /// enabled selected item and refuses a zero operand through CanManipulateData.
        /// </summary>
        private void SetupAddCommand()
        {
            CalibrationCommands.AddCommand = new RelayCommand<double>
            (
                a =>
                {
                    foreach (var si in SelectedItems)
                    {
                        if (si.IsEnabled == false)
                        {
                            continue;
                        }
                        si.IsBeingModified = true;
                        si.CalibrationCommands.AddCommand.Execute(a);
                        si.IsBeingModified = false;
                    }
                },
                b => CanManipulateData(b)
            );
        }

        private void SetupSubtractCommand()
        {
            CalibrationCommands.SubtractCommand = new RelayCommand<double>
            (
                a =>
                {
                    foreach (var si in SelectedItems)
                    {
                        if (si.IsEnabled == false)
                        {
                            continue;
                        }
                        si.IsBeingModified = true;
                        si.CalibrationCommands.SubtractCommand.Execute(a);
                        si.IsBeingModified = false;
                    }
                },
                b => CanManipulateData(b)
            );
        }

        private void SetupMultiplyCommand()
        {
            CalibrationCommands.MultiplyCommand = new RelayCommand<double>
            (
                a =>
                {
                    foreach (var si in SelectedItems)
                    {
                        if (si.IsEnabled == false)
                        {
                            continue;
                        }
                        si.IsBeingModified = true;
                        si.CalibrationCommands.MultiplyCommand.Execute(a);
                        si.IsBeingModified = false;
                    }
                },
                b => CanManipulateData(b)
            );
        }

        private void SetupDivideCommand()
        {
            CalibrationCommands.DivideCommand = new RelayCommand<double>
            (
                a =>
                {
                    foreach (var si in SelectedItems)
                    {
                        if (si.IsEnabled == false)
                        {
                            continue;
                        }
                        si.IsBeingModified = true;
                        si.CalibrationCommands.DivideCommand.Execute(a);
                        si.IsBeingModified = false;
                    }
                },
                b => CanManipulateData(b)
            );
        }

        private void SetupAddPercentageCommand()
        {
            CalibrationCommands.AddPercentCommand = new RelayCommand<double>
            (
                a =>
                {
                    foreach (var si in SelectedItems)
                    {
                        if (si.IsEnabled == false)
                        {
                            continue;
                        }
                        si.IsBeingModified = true;
                        si.CalibrationCommands.AddPercentCommand.Execute(a);
                        si.IsBeingModified = false;
                    }
                },
                b => CanManipulateData(b)
            );
        }

        private void SetupSubtractPercentageCommand()
        {
            CalibrationCommands.SubtractPercentCommand = new RelayCommand<double>
            (
                a =>
                {
                    foreach (var si in SelectedItems)
                    {
                        if (si.IsEnabled == false)
                        {
                            continue;
                        }
                        si.IsBeingModified = true;
                        si.CalibrationCommands.SubtractPercentCommand.Execute(a);
                        si.IsBeingModified = false;
                    }
                },
                b => CanManipulateData(b)
            );
        }

        /// <summary>
        /// Copy only needs some selection: disabled items are copied too, and Tune mode is not
        /// required.
        /// </summary>
        private void SetupCopyCommand()
        {
            CalibrationCommands.CopyCommand = new RelayCommand(Copy, () => SelectedItems.Any());
        }

        /// <summary>
        /// The clipboard is read each time CanExecute is evaluated. Paste also needs Tune mode and
        /// at least one enabled selected item.
        /// </summary>
        private void SetupPasteCommand()
        {
            CalibrationCommands.PasteCommand = new RelayCommand
            (
                Paste,
                () => ClipboardHelper.GetParameterData().SourceDataFormat != "NULL" &&
                      CurrentDisplayMode == CalibrationDisplayMode.Tune &&
                      SelectedItems.Any(x => x.IsEnabled == true)
            );
        }

        /// <summary>
        /// Builds a one-row grid with one column per selected item, in selection order. For
        /// example, selected values 1.5 and 2.0 give values[0,0]=1.5 and values[0,1]=2.0. A value
        /// that is not a double leaves a 0 in its column.
        /// </summary>
        private void Copy()
        {
            var values = new double[1, SelectedItems.Count];
            for (var i = 0; i < SelectedItems.Count; i++)
            {
                var itemScalarValue = SelectedItems[i].GetValue();
                if (itemScalarValue is double doubleData)
                {
                    values[0, i] = doubleData;
                }
            }

            ClipboardHelper.SetParameterData(
                new ParameterClipboardData(PowerCalDataFormats.PowerCalCalibrationItem, values));
        }

        /// <summary>
        /// A single clipboard value goes to every enabled selected item. Several values are written
        /// down the item list sorted by Group and then Name, starting at the first selected item.
        /// </summary>
        private void Paste()
        {
            var pasteData = ClipboardHelper.GetParameterData();

            if (pasteData.IsSingleValue)
            {
                PasteRepeatedValues(pasteData.Values[0, 0]);
            }
            else
            {
                // Sorting fixes the row order paste follows. It requires every TunableCalItem to
                // be an IScalarItem.
                var tuneItems = TuneItems
                    .OrderBy(x => (x.TunableCalItem as IScalarItem).Group)
                    .ThenBy(z => z.Name)
                    .ToList();

                // ReSharper disable once MergeSequentialChecksWhereAppropriate
                var startIndex = tuneItems.IndexOf(SelectedItems.FirstOrDefault());
                // Example: with 5 sorted items, the first selected at index 3 and YAxisLength 4,
                // rows 0 and 1 go to indices 3 and 4, and rows 2 and 3 are skipped because they
                // fall past the end. Disabled targets are skipped but still use up a row.
                for (var rowsCount = 0; rowsCount < pasteData.YAxisLength; rowsCount++)
                {
                    if (rowsCount + startIndex >= tuneItems.Count || !tuneItems[rowsCount + startIndex].IsEnabled)
                    {
                        continue;
                    }
                    tuneItems[rowsCount + startIndex].IsBeingModified = true;
                    tuneItems[rowsCount + startIndex].SetValue(pasteData.Values[0, rowsCount]);
                    tuneItems[rowsCount + startIndex].IsBeingModified = false;
                }
            }
        }

        /// <summary>
        /// A NaN paste value changes nothing. Otherwise every enabled selected item gets the same
        /// value, with IsBeingModified set so the change is not copied again.
        /// </summary>
        private void PasteRepeatedValues(double pasteValue)
        {
            if (double.IsNaN(pasteValue))
            {
                return;
            }

            foreach (var si in SelectedItems)
            {
                if (si.IsEnabled == false)
                {
                    continue;
                }
                si.IsBeingModified = true;
                si.SetValue(pasteValue);
                si.IsBeingModified = false;
            }
        }

        /// <summary>
        /// A zero operand is refused, so adding 0, multiplying by 0 or dividing by 0 is disabled.
        /// For example, CanExecute(0) is false, while CanExecute(2.5) is true in Tune mode with an
        /// enabled selected item.
        /// </summary>
        private bool CanManipulateData(double value)
        {
            return value != 0 && CanManipulateSelection();
        }

        /// <summary>
        /// Shared condition for the edit commands: Tune mode, a non-empty selection and at least
        /// one enabled item in it.
        /// </summary>
        private bool CanManipulateSelection()
        {
            return DisplayTunedValues && SelectedItems.Count != 0 &&
                   SelectedItems.Any(x => x.IsEnabled == true);
        }

        /// <summary>
        /// Subscribes newly selected items to Value, display-mode and visibility notifications and
        /// unsubscribes removed ones. It then forwards the change as ScalarCollectionChangedEvent
        /// and rebuilds the commands so their CanExecute state matches the new selection.
        /// </summary>
        private void SelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var itemsToFire = new List<BaseScalarTuneItemViewModel>();
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged += ScalarTuneItemPropertyChanged;
                    itemsToFire.Add((BaseScalarTuneItemViewModel) item);
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged -= ScalarTuneItemPropertyChanged;
                    itemsToFire.Add((BaseScalarTuneItemViewModel) item);
                }
            }

            // Only Add and Remove are forwarded. A Reset from Clear carries no items and is
            // dropped by FireScalarCollectionChangedEvent.
            FireScalarCollectionChangedEvent(e.Action, itemsToFire);

            SetUpTuningCommands();
            CalibrationCommands.RaiseAllCanExecuteChangedEvents();
        }

        /// <summary>
        /// Copies the selection before clearing because ObservableCollection.Clear raises Reset
        /// without the old items. The copy is then reported as a Remove, so listeners still learn
        /// which items were deselected.
        /// </summary>
        public void DeselectAll()
        {
            var items = new List<BaseScalarTuneItemViewModel>();
            foreach (var si in SelectedItems)
            {
                items.Add(si);
            }
            SelectedItems.Clear();
            FireScalarCollectionChangedEvent(NotifyCollectionChangedAction.Remove, items);
        }

        /// <summary>
        /// A null item clears the selection. An item that is not in TuneItems leaves the selection
        /// unchanged.
        /// </summary>
        public void SelectSingleItem(BaseScalarTuneItemViewModel pItem)
        {
            if (pItem == null)
            {
                DeselectAll();
                return;
            }
            
            if (!TuneItems.Contains(pItem))
            {
                return;
            }

            //first remove all items other than the item to select
            var itemsToDeselect = new List<BaseScalarTuneItemViewModel>();
            foreach (var si in SelectedItems)
            {
                if (si != pItem)
                {
                    itemsToDeselect.Add(si);    
                }
            }

            if (itemsToDeselect.Count > 0)
            {
                foreach (var item in itemsToDeselect)
                {
                    SelectedItems.Remove(item);
                }
            }

            // If the item was already selected, this avoids a duplicate entry and a second Add
            // event.
            if (!SelectedItems.Contains(pItem))
            {
                SelectedItems.Add(pItem);
            }
        }

        /// <summary>
        /// Carries the action, either Add or Remove, and the affected items for
        /// ScalarCollectionChangedEvent.
        /// </summary>
        public class ScalarCollectionChangedEventArgs : System.EventArgs
        {
            public ScalarCollectionChangedEventArgs(NotifyCollectionChangedAction pAction,
                IEnumerable<BaseScalarTuneItemViewModel> pItems)
            {
                Action = pAction;
                Items = pItems;
            }

            public IEnumerable<BaseScalarTuneItemViewModel> Items { get; private set; }
            public NotifyCollectionChangedAction Action { get; private set; }
        }

        public delegate void ScalarCollectionChangedEventHandler(object sender, ScalarCollectionChangedEventArgs e);

        public event ScalarCollectionChangedEventHandler ScalarCollectionChangedEvent;

        private void FireScalarCollectionChangedEvent(NotifyCollectionChangedAction pAction,
            IEnumerable<BaseScalarTuneItemViewModel> pItems)
        {
            if (pAction == NotifyCollectionChangedAction.Add || pAction == NotifyCollectionChangedAction.Remove)
            {
                ScalarCollectionChangedEvent?.Invoke(this, new ScalarCollectionChangedEventArgs(pAction, pItems));
            }
        }

        /// <summary>
        /// Handles three kinds of item notification, each with its own guard; the property names
        /// are matched as literal strings.
        /// </summary>
        private void ScalarTuneItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the focused instance copies a Value edit, and only when more than one item is
            // selected. The sender must not be the item being written, must not be in a command's
            // IsBeingModified window, and must have WatchForChanges set.
            if (e.PropertyName == "Value" && FocusedInstance == this)
            {
                if (sender is BaseScalarTuneItemViewModel item)
                {
                    if (item != PropertyChangedGuard && !item.IsBeingModified && item.WatchForChanges && SelectedItems.Count > 1)
                    {
                        foreach (var si in SelectedItems)
                        {
                            // Marks the target as the guard so that its own resulting Value
                            // notification fails the item != PropertyChangedGuard test and is not
                            // spread again.
                            PropertyChangedGuard = si;
                            if (si.GetValue() != item.GetValue() && si.IsEnabled)
                            {
                                si.SetValue(item.GetValue());
                            }
                            PropertyChangedGuard = null;
                        }
                    }
                }
            }

            // One item changing mode moves every item to that mode. WatchForChanges is false from
            // the first write until the end, so the notifications these writes trigger, including
            // those from SetDataDisplay inside the CurrentDisplayMode setter, are ignored.
            if (e.PropertyName == "CurrentDisplayMode")
            {
                if (sender is BaseScalarTuneItemViewModel item)
                {
                    if (item != PropertyChangedGuard && WatchForChanges)
                    {
                        foreach (var si in TuneItems)
                        {
                            PropertyChangedGuard = si;
                            WatchForChanges = false;
                            si.CurrentDisplayMode = item.CurrentDisplayMode;
                            PropertyChangedGuard = null;
                        }

                        // Aligns this view model's own mode without a further change, because the
                        // items already have this mode when SetDataDisplay reassigns it.
                        CurrentDisplayMode = item.CurrentDisplayMode;
                        WatchForChanges = true;
                    }
                }
            }

            // Checked only for the ScalarTuneItemViewModel type. An item that becomes invisible is
            // dropped from TuneItems and unsubscribed. It stays in SelectedItems if it was
            // selected.
            if (e.PropertyName == "IsVisible")
            {
                if (sender is ScalarTuneItemViewModel item)
                {
                    if (item != PropertyChangedGuard && WatchForChanges)
                    {
                        if (item.IsVisible == false)
                        {
                            TuneItems.Remove(item);
                            item.PropertyChanged -= ScalarTuneItemPropertyChanged;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// New items take the mode of the first item in the list. If the list was empty before the
        /// add, the first item is the new one, so it keeps its own mode. Removed items are not
        /// unsubscribed here.
        /// </summary>
        private void TuneItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && TuneItems.Count > 0)
            {
                var displayMode = TuneItems.First().CurrentDisplayMode;
                foreach (BaseScalarTuneItemViewModel item in e.NewItems)
                {
                    ((INotifyPropertyChanged) item).PropertyChanged += ScalarTuneItemPropertyChanged;
                    item.CurrentDisplayMode = displayMode;
                }
            }
        }

        /// <summary>
        /// Each assignment raises the item's CurrentDisplayMode notification. The setter's equality
        /// check and the WatchForChanges guard in the handler stop this from looping.
        /// </summary>
        private void SetDataDisplay(CalibrationDisplayMode displayMode)
        {
            foreach (var scalarTuneItemViewModel in TuneItems)
            {
                scalarTuneItemViewModel.CurrentDisplayMode = displayMode;
            }
        }

        /// <summary>
        /// Deselects first so listeners get Remove events for the selected items, then empties
        /// TuneItems and rebuilds the commands for the empty state.
        /// </summary>
        public void Clear()
        {
            DeselectAll();
            TuneItems.Clear();
            SetUpTuningCommands();
        }

        /// <summary>
        /// Losing focus sets FocusedInstance to null whichever instance held it, which stops Value
        /// propagation in every instance until one reports focus again.
        /// </summary>
        public void UpdateFocusedInstance(bool scalarViewIsFocused)
        {
            FocusedInstance = scalarViewIsFocused ? this : null;
        }
    }
}
