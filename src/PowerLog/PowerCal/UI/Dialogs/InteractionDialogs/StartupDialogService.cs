/*
 * Dialog service used during startup: message boxes are shown with the DefaultDesktopOnly option,
 * and all other behaviour is inherited except the folder and layout dialogs, which throw
 * NotImplementedException.
 */
using System;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;

namespace PowerCal.UI.Dialogs.InteractionDialogs
{
    /// <summary>
    /// Service interface for message and dialog boxes used during startup.
    /// </summary>
    public class StartupDialogService : DialogService
    {
        protected override MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            // Only the added MessageBoxOptions.DefaultDesktopOnly differs from the base; thread
            // marshalling is still inherited.
            return ShowMessageBoxOnUiThread(() => MessageBox.Show(messageBoxText, caption, button, icon, defaultResult, MessageBoxOptions.DefaultDesktopOnly));
        }

        public override bool FolderSelectFolderDialog(string title, string startInFolder, out string selectedFolder)
        {
            throw new NotImplementedException();
        }

        public override string ShowSaveLayoutDialog(Interfaces.Services.ILayoutSaveService layoutSaveService, Interfaces.IUserPreferenceReader userPrefences)
        {
            throw new NotImplementedException();
        }
    }
}
