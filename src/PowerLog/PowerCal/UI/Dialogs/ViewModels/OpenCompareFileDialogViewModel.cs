/*
 * Lets the user pick one tuning file to compare against and loads it through the calibration image
 * loader, returning the image with its bare file name. Open asks BrowseForFile for a file,
 * starting in the last folder used or else the stored working directory.
 */
using Calibrations;
using Calibrations.Images;
using Microsoft.Win32;
using PowerCal.UserData.Interfaces;
using System;
using System.Configuration;
using System.IO;

namespace PowerCal.UI.Dialogs.ViewModels
{
    public class OpenCompareFileDialogViewModel
    {
        #region Private Properties
        private string InitialDirectory;
        private string LastFileLocation;
        private int FileTypeIndex;
        private string FileFilters;

        readonly private IUserPreferenceStore PreferenceStore;
        private CalibrationImageLoader CalLoaderChain;
        #endregion

        #region Public Methods
        public OpenCompareFileDialogViewModel(IUserPreferenceStore preferenceStore, Calibrations.CalibrationImageLoader imageLoader, int? fileTypeIndex, string InitalDirectory = null)
        {
            this.PreferenceStore = preferenceStore;
            // WorkingDir wins, and TunesDir is read only when WorkingDir is null. Both reads block
            // on their tasks.
            this.InitialDirectory = preferenceStore.ReadPlainPreference("WorkingDir").Result ??
                (preferenceStore.ReadPlainPreference("TunesDir").Result);
            this.FileFilters = ConfigurationManager.AppSettings["CalibrationFileFilter"];
            // A null index means the first filter. The value is one-based, as the file dialog
            // expects.
            this.FileTypeIndex = fileTypeIndex.HasValue ? fileTypeIndex.GetValueOrDefault() : 1;  // Default to the first type of filter
            this.CalLoaderChain = imageLoader;
        }

        public Tuple<ICalibrationImage, string> Open()
        {
            Tuple<ICalibrationImage, string> result = null;

            // LastFileLocation is set only after the user picks a file, and it is kept even when
            // loading that file fails.
            var location = string.IsNullOrEmpty(LastFileLocation) ? this.InitialDirectory : LastFileLocation;
            var dialog = BrowseForFile(location);
            if (dialog != null)
            {
                LastFileLocation = Path.GetDirectoryName(dialog.FileName);
                try
                {
                    result = new Tuple<ICalibrationImage, string>(CalLoaderChain.Load(dialog.FileName), dialog.SafeFileName);
                }
                catch
                {
                    // Any load failure is reported to the caller only as a null result, the same
                    // as a cancelled dialog.
                    result = null;
                }
            }
            return result;
        }
        #endregion

        #region Private Methods

        private OpenFileDialog BrowseForFile(string initialDirectory)
        {
            OpenFileDialog openFileDialog = null;
            try
            {
                openFileDialog = new OpenFileDialog()
                {
                    Filter = FileFilters,
                    FilterIndex = FileTypeIndex,
                    InitialDirectory = string.IsNullOrEmpty(initialDirectory) ? string.Empty : Path.GetFullPath(initialDirectory),
                    Multiselect = false,
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Title = "Open Compare Tuning File"
                };

                // A cancelled or closed dialog yields null, so callers treat a null return as no
                // file chosen.
                if (openFileDialog.ShowDialog() != true)
                {
                    openFileDialog = null;
                }
            }
            catch
            { }
            return openFileDialog;
        }

        #endregion
    }
}
