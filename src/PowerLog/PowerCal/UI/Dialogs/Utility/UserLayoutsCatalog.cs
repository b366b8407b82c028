/*
 * Lists the saved user layouts. RefreshLayouts clears the observable collection and fills it with
 * one FileDescription per *.pcaluser file in the folder named by the "UserLayoutsDir" preference.
 * FileDescription keeps the full path and shows the bare file name.
 */
using PowerCal.Interfaces;

using System.IO;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;

namespace PowerCal.UI.Dialogs.Utility
{
    public class UserLayoutsCatalog
    {
        public const string LayoutFileExtensionFilter = "*.pcaluser";

        public ObservableCollection<FileDescription> LayoutFiles { get; private set; } = new ObservableCollection<FileDescription>();

        private readonly IUserPreferenceReader preferenceReader;

        public UserLayoutsCatalog(IUserPreferenceReader preferenceReader)
        {
            this.preferenceReader = preferenceReader;
        }

        public async Task RefreshLayouts()
        {
            LayoutFiles.Clear();
            await PopulateLayouts();
        }

        private async Task PopulateLayouts()
        {
            // Directory.GetFiles searches only the top folder, and it throws if the folder does
            // not exist. Each Add raises its own collection-changed notification.
            Directory.GetFiles(await preferenceReader.ReadPlainPreference("UserLayoutsDir"), LayoutFileExtensionFilter).ToList()
                     .ForEach(item => LayoutFiles.Add(new FileDescription(item)));
        }

        

    }

    public class FileDescription
    {

        public string FullPath { get; set; }
        /// <summary>
        /// Removes the folder and extension, so "C:\L\Track.pcaluser" becomes "Track". ToString
        /// returns this so list controls show it.
        /// </summary>
        public string FileName { get { return Path.GetFileNameWithoutExtension(FullPath); } }

        public FileDescription(string path)
        {
            FullPath = path;
        }
        public FileDescription()
        {
            FullPath = string.Empty;
        }

        public override string ToString() { return FileName; }

    }
}
