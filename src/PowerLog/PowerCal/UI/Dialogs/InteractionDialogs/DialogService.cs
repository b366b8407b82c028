/*
 * Shows message boxes and file, folder and layout dialogs for the application, returning the
 * user's choice as simple values. Message boxes and the select-file dialog are routed through a
 * helper that runs them on the dispatcher's thread, so background code can call them and block
 * until the user answers. Several methods are virtual so a subclass can change how boxes are shown
 * or replace dialogs that are not available.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using PowerCal.Interfaces;
using PowerCal.Interfaces.Services;
using PowerCal.UI.Dialogs.SaveLayoutDialogs;

namespace PowerCal.UI.Dialogs.InteractionDialogs
{
    /// <summary>
    /// Service interface for message and/or dialog boxes.
    /// </summary>
    public class DialogService : IDialogService
    {
        /// <summary>
        /// Returns true only when the user presses OK; Cancel or closing the box gives false.
        /// </summary>
        public bool ConfirmActionDialog(string message, string title)
        {
            MessageBoxResult MBR = MessageBoxResult.Cancel;

            MBR = ShowMessageBox(message, title, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.None);
            return MBR == MessageBoxResult.OK || MBR == MessageBoxResult.Yes;
        }

        public bool? ShowYesNoCancelDialog(string message, string title)
        {
            MessageBoxResult MBR = MessageBoxResult.Cancel;

            MBR = ShowMessageBox(message, title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.None);
            // Cancel, including closing the box, maps to null; Yes is true and No is false.
            if (MBR == MessageBoxResult.Cancel)
            {
                return null;
            }
            return MBR == MessageBoxResult.Yes;
        }

        public void ShowErrorMessageDialog(string message, string title = "Error")
        {
            ShowMessageBox(message, title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
        }

        public void ShowInfoMessageDialog(string message, string title = "Information")
        {
            ShowMessageBox(message, title, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
        }

        /// <summary>
        /// The one place the other message methods display a box; overriding it changes every
        /// message and confirmation dialog.
        /// </summary>
        protected virtual MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, System.Windows.MessageBoxResult defaultResult = System.Windows.MessageBoxResult.None)
        {
            return ShowMessageBoxOnUiThread(() => MessageBox.Show(messageBoxText, caption, button, icon, defaultResult));
        }

        protected MessageBoxResult ShowMessageBoxOnUiThread(Func<MessageBoxResult> showMsgBoxDelegate)
        {
            // Already on the UI thread the delegate runs directly; from any other thread
            // Dispatcher.Invoke blocks the caller until the box is closed and returns its result.
            if (Application.Current.Dispatcher.Thread == Thread.CurrentThread)
            {
                // Program is already running on the main ui thread.
                return showMsgBoxDelegate.Invoke();
            }
            return Application.Current.Dispatcher.Invoke(() => showMsgBoxDelegate.Invoke());
        }

        /// <summary>
        /// Same thread marshalling as for message boxes, returning the chosen path or null.
        /// </summary>
        protected string ShowFileDialogBox(Func<string> showFileBoxDelegate)
        {
            if (Application.Current.Dispatcher.Thread == Thread.CurrentThread)
            {
                // Program is already running on the main ui thread.
                return showFileBoxDelegate.Invoke();
            }
            return Application.Current.Dispatcher.Invoke(() => showFileBoxDelegate.Invoke());
        }
        

        /// <summary>
        /// Opens a single-folder picker; a blank start folder falls back to the user's Documents
        /// folder. Returns false with a null path when the user cancels.
        /// </summary>
        public virtual bool FolderSelectFolderDialog(string title, string startInFolder, out string selectedFolder)
        {
            var dialog = new CommonOpenFileDialog();
            dialog.EnsureReadOnly = true;
            dialog.IsFolderPicker = true;
            dialog.AllowNonFileSystemItems = false;
            dialog.Multiselect = false;
            dialog.EnsureValidNames = true;

            if (string.IsNullOrWhiteSpace(startInFolder))
            {
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                dialog.InitialDirectory = startInFolder;
            }

            dialog.Title = $"Select a folder";
            var selected = dialog.ShowDialog();
            if (selected == CommonFileDialogResult.Ok)
            {
                selectedFolder = dialog.FileName;
                return true;
            }
            selectedFolder = null;
            return false;
        }

        public virtual string ShowSaveLayoutDialog(ILayoutSaveService layoutSaveService, IUserPreferenceReader userPrefences)
        {
            // The layout dialog gets its own view model, which is given this service so it can
            // show its own messages.
            SaveLayoutDialogViewModel saveViewModel = new SaveLayoutDialogViewModel(this, layoutSaveService, userPrefences);
            SaveLayoutDialog saveLayoutDialog = new SaveLayoutDialog();
            saveLayoutDialog.DataContext = saveViewModel;
            // A null dialog result, as well as false, counts as cancelled and yields null.
            var saveResult = saveLayoutDialog.ShowDialog().GetValueOrDefault();
            if (saveResult)
            {
                return saveLayoutDialog.DataContext.LayoutFileName;
            }
            return null;
        }

        /// <inheritdoc/>
        public virtual string ShowSelectFileDialog(string title, string initialPath, string filter, string defaultExtension, int filterIndex = 0)
        {
            Func<string> showDelegate = () =>
            {
                var OpenDialog = new OpenFileDialog();

                // Set filter for file extension and default file extension 
                OpenDialog.Title = title;
                OpenDialog.InitialDirectory = initialPath;
                OpenDialog.DefaultExt = defaultExtension;
                OpenDialog.Filter = filter;
                OpenDialog.FilterIndex = filterIndex;

                // Display OpenFileDialog by calling ShowDialog method 
                bool? result = OpenDialog.ShowDialog(Application.Current.MainWindow);

                // Get the selected file name
                if (result.HasValue && result.Value)
                {
                    return OpenDialog.FileName;
                }
                return null;
            };

            return ShowFileDialogBox(showDelegate);
        }
        
        /// <summary>
        /// Dialog to save a log file.
        /// </summary>
        public virtual string ShowSaveLogDialog(string filters)
        {
            // Prompts before overwriting and appends ".log" when the user types no extension;
            // returns null on cancel.
            var dlg = new SaveFileDialog();
            {
                 // Set filter for file extension and default file extension
                dlg.Filter = filters;
                dlg.AddExtension = true;
                dlg.CheckFileExists = false;
                dlg.DefaultExt = ".log";
                dlg.OverwritePrompt = true;
            };

            var result = dlg.ShowDialog();
            if (result.GetValueOrDefault())
            {
                return dlg.FileName;
            }
            return null;
        }
    }
}
