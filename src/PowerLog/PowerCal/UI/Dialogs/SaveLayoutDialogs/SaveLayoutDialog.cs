/*
 * Backs the save-layout dialog: it validates a layout file name and saves the current layout into
 * the folder named by the "UserLayoutsDir" preference. The ConfirmSave command and the
 * IDataErrorInfo indexer both check the name with IsValidFileName. When the command runs, SaveFile
 * asks before replacing an existing .pcaluser file, then passes the folder and name to the save
 * service and raises LayoutSaved with the result. If the user declines to replace the file, no
 * event is raised.
 */
using PowerCal.Interfaces;
using PowerCal.Interfaces.Services;

using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.Input;
using Microsoft.Toolkit.Mvvm.Messaging;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;

namespace PowerCal.UI.Dialogs.SaveLayoutDialogs
{
    public class SaveLayoutDialogViewModel : ObservableRecipient, IDataErrorInfo 
    {
        #region Properties
        private const int maxPathLength = 259; //Windows has a max of 260 characters for the path name
        public ICommand ConfirmSave { get; }
        private readonly IDialogService dialogService;
        private readonly ILayoutSaveService layoutSaveService;
        private readonly string layoutFolderLocation;

        private string layoutFileName;
        public string LayoutFileName
        {
            get => layoutFileName;
            set
            {
                layoutFileName = value;
                // Raising the change and refreshing the command makes the Save button query
                // CanExecute again, so it turns on or off as the name becomes valid or invalid.
                OnPropertyChanged(nameof(LayoutFileName));
                (ConfirmSave as RelayCommand)?.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Room left for the name once the folder path is counted. For a folder such as C:\Layouts
        /// (10 characters) this gives 259 - 10 = 249, so a 250-character name fails.
        /// </summary>
        public int MaxFileNameLength => maxPathLength - layoutFolderLocation.Length;

        public event EventHandler<SaveLayoutCompleteArg> LayoutSaved;

        private string errorMessage;

        public string Error
        {
            get => errorMessage;
            private set
            {
                errorMessage = value;
                OnPropertyChanged(nameof(Error));
            }
        }
        #endregion Properties

        #region Constructors

        public SaveLayoutDialogViewModel(IDialogService dialogService, ILayoutSaveService layoutSaveService, IUserPreferenceReader userPrefences)
        {
            this.dialogService = dialogService;
            this.layoutSaveService = layoutSaveService;

            this.layoutFolderLocation = userPrefences.ReadPlainPreference("UserLayoutsDir").Result;

            // Placeholder text shown when the dialog opens; the window selects all of it on load.
            this.layoutFileName = "Layout File Name";


            // CanExecute reuses the validator and writes its message straight into the
            // errorMessage field, so the Error property raises no change notification on this
            // path.
            ConfirmSave = new RelayCommand(() => SaveFile(), () => IsValidFileName(layoutFileName, out errorMessage));
        }

        #endregion Constructors

        /// <summary>
        /// IDataErrorInfo lookup: an empty string means the property is valid. Only LayoutFileName
        /// is checked, and every other name returns empty.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string returnString = string.Empty;

                switch (columnName)
                {
                    case nameof(LayoutFileName):
                        if (!IsValidFileName(layoutFileName, out errorMessage))
                        {
                            returnString = errorMessage;
                        }
                        break;
                }

                return returnString;
            }
        }

        /// <summary>
        /// Runs every check instead of stopping at the first, so the message can hold several
        /// lines. It returns true only if no check fails.
        /// </summary>
        private bool IsValidFileName(string fileName, out string errorMessage)
        { 
            bool isValidFileName = true;

            StringBuilder sb = new StringBuilder();

            if (string.IsNullOrWhiteSpace(fileName) || string.IsNullOrEmpty(fileName))
            {
                isValidFileName = false;
                sb.AppendLine("Name of layout file must have a name and cannot be all spaces.");
            }

            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                isValidFileName = false;
                sb.Append("Name of layout file can not contain the following characters ");
                // Lists only the printable invalid characters, each followed by ", ", and skips
                // control characters so the message stays readable.
                Path.GetInvalidFileNameChars().Where(c => !char.IsControl(c)).ToList().ForEach(c => sb.Append($"{c}, "));

                // Remove the comma and space from the end of the list.
                sb = sb.Remove(sb.Length - 2, 2);

                sb.AppendLine();
            }

            if (fileName.Length > MaxFileNameLength)
            {
                isValidFileName = false;
                sb.AppendLine($"File length can not exceed {MaxFileNameLength}");
            }

            errorMessage = sb.ToString();
            return isValidFileName;
        }

        private bool CanSaveToRequestedLocaiton(string locationToSave)
        {
            var canSaveToLocation = true;

            // Builds the full target path, so folder C:\Layouts and name Track give
            // C:\Layouts\Track.pcaluser.
            var locationToSaveFile = $@"{layoutFolderLocation}\{locationToSave}.pcaluser";

            if (File.Exists(locationToSaveFile))
            {
                canSaveToLocation = dialogService.ConfirmActionDialog($"The file {locationToSave} already exsists. Are you sure you want to replace it?", "Replace Layout File");
            }

            return canSaveToLocation;
        }

        private void SaveFile()
        {
            if (CanSaveToRequestedLocaiton(layoutFileName))
            {
                var completeArg = new SaveLayoutCompleteArg();
                // The service receives the folder and the bare name separately. Its boolean
                // decides whether the name is reported back or an error dialog is shown.
                var saved = layoutSaveService.SaveLayout(layoutFolderLocation, layoutFileName);
                if (saved)
                {
                    completeArg.LocationToSave = layoutFileName;
                }
                else
                {
                    dialogService.ShowErrorMessageDialog("Error saving layout", "Layout Save Error");
                }

                completeArg.Result = saved;
                // Raised on both success and failure; listeners read Result to tell them apart,
                // and LocationToSave stays unset on failure.
                LayoutSaved?.Invoke(this, completeArg);
            }

        }
    }

    public class SaveLayoutCompleteArg : EventArgs
    {
        public string LocationToSave { get; internal set; }

        public bool Result { get; internal set; }

        public SaveLayoutCompleteArg()
        {
        }
    }
}
