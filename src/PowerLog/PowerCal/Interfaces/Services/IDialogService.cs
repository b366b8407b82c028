namespace PowerCal.Interfaces.Services
{
    /// <summary>
    /// Message, confirmation, folder, file and layout dialogs, shown by the UI (010's DialogService) for the view models.
    /// </summary>
    public interface IDialogService
    {
        bool ConfirmActionDialog(string message, string title);

        bool? ShowYesNoCancelDialog(string message, string title);

        void ShowErrorMessageDialog(string message, string title = "Error");

        void ShowInfoMessageDialog(string message, string title = "Information");

        bool FolderSelectFolderDialog(string title, string startInFolder, out string selectedFolder);

        string ShowSaveLayoutDialog(ILayoutSaveService layoutSaveService, IUserPreferenceReader userPrefences);

        /// <summary>
        /// Asks for a file to open; null when none is chosen.
        /// </summary>
        string ShowSelectFileDialog(string title, string initialPath, string filter, string defaultExtension, int filterIndex = 0);

        string ShowSaveLogDialog(string filters);
    }
}
