/*
 * Keeps the list of PID item view models for the DAQ controller's active buffer and keeps their
 * displayed values current. StartListening hooks the controller's property and source-change
 * events and the active buffer's entry changes, then builds the items. A source change moves the
 * entry subscription to the new buffer and rebuilds the list. An item's color comes from the
 * per-user preferences file when a saved entry matches its PID name and offset, otherwise from
 * ColorGenerator. Values refresh from newly added entries, or from the entry nearest the cursor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using DataAcquisition.Common;
using DataAcquisition.Common.Interfaces;
using DataAcquisition.Interfaces;
using DataAcquisition.Models;
using DataAcquisition.Lorsatix.Pid;
using NorveLor.Preferences.Interfaces;
using PowerCalViewModels.Helpers;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.SerializeHelp;
using Serilog;

namespace Ixravo.PowerCal.ViewModels.Pids
{
    public class PidListViewModel : NotifyingBase, ICanListenForDaq, IDisposable
    {
        private readonly IPreferencesUnits _preferencesUnits;
        private DaqController _DaqController;
        private bool IsDisposed;
        /// <summary>
        /// Cleared and refilled on each rebuild; PidItems hands out a copy, so callers cannot
        /// change it.
        /// </summary>
        private readonly List<IBasePidItemViewModel> _pidItems = new List<IBasePidItemViewModel>();

        /// <summary>
        /// Subscribes at once; if the controller already has an active buffer, the list is built
        /// before the constructor returns.
        /// </summary>
        public PidListViewModel(DaqController daqController, IPreferencesUnits preferencesUnits)
        {
            DaqController = daqController;
            _preferencesUnits = preferencesUnits;
            StartListening();
        }

        public ObservableDaqBuffer ActiveBuffer => DaqController.ActiveBuffer;

        public DaqController DaqController
        {
            get { return _DaqController; }
            // ActiveBuffer and DaqObservable are raised on every set, even when the same
            // controller is assigned again. Assigning a controller does not move event
            // subscriptions; StartListening hooks only the controller current at that time.
            set
            {
                if (_DaqController != value)
                {
                    _DaqController = value;
                    OnPropertyChanged(nameof(DaqController));
                }
                OnPropertyChanged(nameof(ActiveBuffer));
                OnPropertyChanged(nameof(DaqObservable));
            }
        }

        /// <summary>
        /// Returns a new array on each read.
        /// </summary>
        public IEnumerable<IBasePidItemViewModel> PidItems => _pidItems.ToArray();

        public IDaqObservable DaqObservable => ActiveBuffer.DaqObservable;

        void ActiveBuffer_EntriesCollectionChanged(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for changes such as a reset, and items that are not DaqBuffer.Elem
            // are filtered out; a null is passed on, so UpdateCurrentValues falls back to the
            // cursor position.
            var daqElems = e.NewItems?.OfType<DaqBuffer.Elem>();

            UpdateCurrentValues(daqElems);
        }

        void AddPids(IEnumerable<IPid> pids, IPreferencesUnits preferencesUnits)
        {
            // Per-user file under the profile folder; when it does not exist, every PID gets a
            // generated color.
            var preferencesFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PowerCal", "LoggingColorPreferences.pcaluser");
            List<PidColorViewModel> userSavedPidColors = new List<PidColorViewModel>();
            if (File.Exists(preferencesFile))
            {
                userSavedPidColors = PidColorViewModelSerializer.DeSerializeFromFile(preferencesFile).ToList();
            }

            var assignedColors = new HashSet<Color>();

            // PIDs are grouped by name so duplicates get distinct offsets: two PIDs named "Rpm"
            // get offsets 0 and 1, and each offset looks up its own saved color.
            foreach (var gPids in pids.GroupBy(pid => pid.Name))
            {
                int offset = 0;
                foreach (var pid in gPids)
                {
                    string pidName = pid.Name;
                    // Matches a saved entry by name and offset; if the file holds several matches,
                    // the first one wins.
                    var pidColor = userSavedPidColors?.Where(pcolor => pcolor.PidName == pidName && pcolor.Offset == offset).FirstOrDefault();
                    if (pidColor == null)
                    {
                        pidColor = new PidColorViewModel(ColorGenerator.Generate(pidName, assignedColors), pidName, offset);
                    }
                    // Saved colors are added as well, so the set handed to the generator holds
                    // every color used so far in this pass.
                    assignedColors.Add(pidColor.Color);
                    var itemViewModel = PidItemViewModelFactory.New(pid, pidColor, preferencesUnits);
                    // The factory may return null for a PID it does not handle; such a PID is
                    // skipped and does not use up an offset.
                    if (itemViewModel != null)
                    {
                        _pidItems.Add(itemViewModel);
                        ++offset;
                    }
                }
            }

            OnPropertyChanged(nameof(PidItems));
            // Fills the new items' values from the cursor position.
            UpdateCurrentValues();
        }

        void DaqController_PropertyChanged(
            object sender,
            PropertyChangedEventArgs e)
        {
            // Only cursor moves trigger a refresh; other controller properties are ignored.
            if (e.PropertyName == nameof(DaqController.CursorPosition))
            {
                UpdateCurrentValues();
            }
        }

        void DaqController_DaqSourceChanged(
            object sender,
            DaqSourceChangedEventArgs e)
        {
            // The old source is unhooked before the new one is hooked, so entries from the old
            // source no longer update the items.
            if (e.PreviousSource != null)
            {
                e.PreviousSource.EntriesCollectionChanged -= ActiveBuffer_EntriesCollectionChanged;
            }
            if (e.ActiveSource != null)
            {
                e.ActiveSource.EntriesCollectionChanged += ActiveBuffer_EntriesCollectionChanged;

                // The list is rebuilt only when there is a new source; when the active source
                // becomes null, the old items stay.
                _pidItems.Clear();
                AddPids(e.ActiveSource.Pids, _preferencesUnits);
            }

            OnPropertyChanged(nameof(ActiveBuffer));
            OnPropertyChanged(nameof(DaqObservable));
        }

        /// <summary>
        /// Loads the whole preferences file, updates or appends this item's color, then writes the
        /// whole list back. Example: if the file holds Rpm offset 1 in red and the item is Rpm
        /// offset 1 in blue, that entry becomes blue; with no match, the item's own
        /// PidColorViewModel object is appended.
        /// </summary>
        public void SavePidColor(IBasePidItemViewModel pidItemViewModel)
        {
            var pidColor = pidItemViewModel.PidColor;
            var preferencesFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PowerCal", "LoggingColorPreferences.pcaluser");
            List<PidColorViewModel> userSavedPidColor = new List<PidColorViewModel>();
            if (File.Exists(preferencesFile))
            {
                userSavedPidColor = PidColorViewModelSerializer.DeSerializeFromFile(preferencesFile).ToList();
            }
            var savedPidColor = userSavedPidColor?.Where(saved => saved.PidName == pidColor.PidName && saved.Offset == pidColor.Offset).FirstOrDefault();
            if (savedPidColor != null)
            {
                savedPidColor.Color = pidColor.Color;
            }
            else
            {
                userSavedPidColor.Add(pidColor);
            }
            PidColorViewModelSerializer.SerializeToFile(preferencesFile, userSavedPidColor);
        }

        /// <summary>
        /// With elems, each item takes the newest of the given entries for its PID, and items with
        /// none among them keep their values; with null, each item takes the buffer entry closest
        /// to StartBoundary plus CursorPosition. Items whose PID has no entries in the buffer are
        /// skipped.
        /// </summary>
        void UpdateCurrentValues(IEnumerable<DaqBuffer.Elem> elems = null)
        {

            if (_pidItems == null)
            {
                return;
            }

            if (ActiveBuffer == null)
            {
                return;
            }

            foreach (var pidItemViewModel in _pidItems)
            {

                if (ActiveBuffer.EntryCount(pidItemViewModel.Pid) > 0)
                {
                    DaqBuffer.Elem firstEntry = null;
                    if (elems != null)
                    {
                        // Ordered by timestamp, newest first, so the latest sample in the batch
                        // wins.
                        firstEntry = elems.Where(e => e.Pid == pidItemViewModel.Pid).OrderByDescending(e => e.Timestamp).FirstOrDefault();
                        if (firstEntry == null)
                            continue;
                    }
                    else
                    {
                        var dt = DaqController.CursorPosition;
                        // The cursor position is added to the start boundary to get the timestamp
                        // that is looked up.
                        var firstEntryTimeStamp = DaqController.StartBoundary.Add(dt);
                        firstEntry = ActiveBuffer.ClosestEntry(pidItemViewModel.Pid, firstEntryTimeStamp);
                    }
                    var pidValue = firstEntry.Value;

                    switch (pidItemViewModel)
                    {
                        // Scalar items get the current value plus the buffer's min and max for
                        // that PID, so their range and DisplayFormat follow the whole buffer.
                        case ScalarPidItemViewModel scalarPidItemViewModel:
                            {

                                if (pidItemViewModel is ScalarPidItemViewModel)
                                {
                                    var minScalarValue = ActiveBuffer.Min(pidItemViewModel.Pid);
                                    var maxScalarValue = ActiveBuffer.Max(pidItemViewModel.Pid);
                                    scalarPidItemViewModel.UpdateCurrentValue(pidValue);
                                    scalarPidItemViewModel.UpdateMinValue(minScalarValue);
                                    scalarPidItemViewModel.UpdateMaxValue(maxScalarValue);
                                }
                            }
                            break;
                        // Enumerated items pass the value, converted to int, to the enum PID
                        // itself rather than to the view model; other item types match no case and
                        // get no update.
                        case EnumeratedPidItemViewModel enumeratedPidItemViewModel:
                            {
                                if (pidItemViewModel is EnumeratedPidItemViewModel)
                                {
                                    enumeratedPidItemViewModel.Pid.UpdateCurrentValue((int)pidValue);
                                }
                            }
                            break;
                    }
                }
            }
        }

        #region Open / Close
        /// <summary>
        /// Builds the item list from the buffer active at this moment, then refreshes values from
        /// the cursor.
        /// </summary>
        public void StartListening()
        {
            if (_DaqController != null)
            {
                _DaqController.PropertyChanged += DaqController_PropertyChanged;
                _DaqController.DaqSourceChanged += DaqController_DaqSourceChanged;
                var buffer = _DaqController.ActiveBuffer;
                if (buffer != null)
                {
                    buffer.EntriesCollectionChanged += ActiveBuffer_EntriesCollectionChanged;

                    _pidItems.Clear();
                    AddPids(buffer.Pids, _preferencesUnits);
                }

                UpdateCurrentValues();
            }
        }

        /// <summary>
        /// Call StopListening() when cleaning up.
        /// </summary>
        public void StopListening()
        {
            // Removes the controller handlers and unhooks the buffer that is active now.
            if (_DaqController != null)
            {
                _DaqController.PropertyChanged -= DaqController_PropertyChanged;
                _DaqController.DaqSourceChanged -= DaqController_DaqSourceChanged;
                var buffer = _DaqController.ActiveBuffer;

                if (buffer != null)
                {
                    buffer.EntriesCollectionChanged -= ActiveBuffer_EntriesCollectionChanged;
                }
            }
        }
        #endregion Open / Close

        #region IDisposable
        /// <summary>
        /// passing true = disposing
        /// called internally by clients .Dispose()
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The cleanup runs only on the first call; later calls do nothing.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Dispose managed objects
                    StopListening();
                    if (ActiveBuffer != null)
                    {
                        ActiveBuffer.EntriesCollectionChanged -= ActiveBuffer_EntriesCollectionChanged;
                    }
                }

                IsDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable
    }
}
