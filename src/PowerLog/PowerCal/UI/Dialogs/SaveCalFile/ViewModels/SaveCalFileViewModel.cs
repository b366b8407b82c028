using PowerCal.Model.Enums;
using PowerCal.Tunes;
using PowerCal.Tunes.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace PowerCal.UI.Dialogs.SaveCalFile.ViewModels
{
    /// <summary>
    /// View model of GridViewCalSaveDialog: the items of each open tune that a cal file saves (Save) or that a loaded
    /// cal file changes (Apply), with the save type of each; the cal file's items that match no open item are unused.
    /// </summary>
    public class SaveCalFileViewModel
    {
        public enum Mode { Save, Apply }

        private readonly ICalFile calFile;

        public Mode CurrentMode { get; set; }
        public ObservableCollection<TuneViewModel> Tunes { get; } = new ObservableCollection<TuneViewModel>();
        public TuneViewModel SelectedTune { get; set; }
        public IEnumerable<string> UnusedItems { get; private set; } = new List<string>();

        /// <summary>Save: the items changed from the fixed calibration, or all items when saveEntire.</summary>
        public SaveCalFileViewModel(Dictionary<string, IEnumerable<IBaseTuneItemViewModel>> tunes, bool saveEntire)
        {
            foreach (var tune in tunes)
            {
                var items = tune.Value.Where(t => saveEntire || t.IsChangedFromFixed).Select(t => new CalibrationItemViewModel(t));
                Tunes.Add(new TuneViewModel(tune.Key, items));
            }
            SelectedTune = Tunes.FirstOrDefault();
        }

        /// <summary>Apply: the open items the cal file holds, each with the save type the file gives it.</summary>
        public SaveCalFileViewModel(Dictionary<string, IEnumerable<IBaseTuneItemViewModel>> tunes, ICalFile calFile)
        {
            this.calFile = calFile;
            var modifiers = calFile?.Items.ToList() ?? new List<ITuneItemModifier>();
            var used = new HashSet<string>();
            foreach (var tune in tunes)
            {
                var items = new List<CalibrationItemViewModel>();
                foreach (var item in tune.Value)
                {
                    var modifier = modifiers.FirstOrDefault(m => m.CalItemId == item.TunableCalItem.Id);
                    if (modifier == null)
                        continue;
                    used.Add(modifier.CalItemId);
                    if (modifier is ILoadConstrained constrained && constrained.ForceLoadAsSaveType)
                        items.Add(new CalibrationItemViewModel(item, new[] { modifier.SaveType.ToString() }, modifier.SaveType));
                    else if (!modifier.SupportsModificationTypes)
                        items.Add(new CalibrationItemViewModel(item, new[] { modifier.SaveType.ToString() }) { ModificationSaveType = modifier.SaveType, SupportsModificationTypes = false });
                    else
                        items.Add(new CalibrationItemViewModel(item) { ModificationSaveType = modifier.SaveType });
                }
                Tunes.Add(new TuneViewModel(tune.Key, items));
            }
            UnusedItems = modifiers.Where(m => !used.Contains(m.CalItemId)).Select(m => m.CalItemDisplayName).ToList();
            SelectedTune = Tunes.FirstOrDefault();
        }

        private IEnumerable<CalibrationItemViewModel> SelectedItems => Tunes.SelectMany(t => t).Where(i => i.IsSelected);

        /// <summary>Writes the selected items, tuned and fixed, with their save types to a cal file.</summary>
        public void SaveCalFile(string path)
        {
            var file = new CalFile { Name = Path.GetFileNameWithoutExtension(path) };
            foreach (var item in SelectedItems)
            {
                var tuneItem = item.CalibrationItem.TunableCalItem;
                file.Items.Add(new CalFileItem(tuneItem.Id, tuneItem, item.CalibrationItem.FixedCalItem, item.ModificationSaveType));
            }
            if (!file.Save(path))
                throw new IOException($"The cal file {path} could not be saved.");
        }

        /// <summary>Applies the cal file's items to the selected open items, each with its chosen save type.</summary>
        public void ApplyCalFile()
        {
            foreach (var item in SelectedItems)
            {
                var modifier = calFile.Items.First(m => m.CalItemId == item.CalibrationItem.TunableCalItem.Id);
                if (modifier is CalFileItem calFileItem && !calFileItem.ForceLoadAsSaveType)
                    calFileItem.SaveType = item.ModificationSaveType;
                modifier.ApplyChange(item.CalibrationItem);
            }
        }
    }
}
