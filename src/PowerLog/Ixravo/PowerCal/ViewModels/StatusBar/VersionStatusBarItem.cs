/*
 * Status bar entry with a fixed title that shows the given version string and records whether an
 * update is needed.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace Ixravo.PowerCal.ViewModels.StatusBar
{
    public class VersionStatusBarItem : GeneralStatusItem
    {
        public bool NeedsUpdate { get; private set; }

        public VersionStatusBarItem(string version, bool needsUpdate = false)
            : base("PowerCal Version")
        {
            NeedsUpdate = needsUpdate;
            this.DisplayData = version;
        }
    }
}
