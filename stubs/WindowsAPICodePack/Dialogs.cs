// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (Windows API Code Pack), which no registry here serves: the common
// open dialog as a file or folder picker, handed on to WPF's own OpenFileDialog and OpenFolderDialog.
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            bool? chosen;
            if (IsFolderPicker)
            {
                var dialog = new OpenFolderDialog { Title = Title, InitialDirectory = InitialDirectory, Multiselect = Multiselect, ValidateNames = EnsureValidNames };
                chosen = dialog.ShowDialog();
                FileName = dialog.FolderName;
            }
            else
            {
                var dialog = new OpenFileDialog { Title = Title, InitialDirectory = InitialDirectory, Multiselect = Multiselect, ReadOnlyChecked = EnsureReadOnly, ValidateNames = EnsureValidNames };
                chosen = dialog.ShowDialog();
                FileName = dialog.FileName;
            }
            return chosen == true ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }
    }
}
