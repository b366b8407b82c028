// Stand-in for the Kjs AppLife update controller: the members PowerLog's UpdaterLogicViewModel calls. It knows no
// update server, so every check completes with no update, and there is nothing to download or apply.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Kjs.AppLife.Update.Controller
{
    public enum UpdateElevationType
    {
        DownloadWithCurrentUserCredentials
    }

    public delegate void CheckForUpdateCompletedEventHandler(object sender, CheckForUpdateCompletedEventArgs e);

    public class CheckForUpdateCompletedEventArgs : AsyncCompletedEventArgs
    {
        public CheckForUpdateCompletedEventArgs(bool result, Exception error, bool cancelled) : base(error, cancelled, null)
        {
            Result = result;
        }

        /// <summary>True when an update is available.</summary>
        public bool Result { get; }
    }

    public class DownloadException : Exception
    {
        public DownloadException(string message) : base(message)
        {
        }
    }

    /// <summary>An available update.</summary>
    public class UpdateInfo
    {
        public string SimpleSummary { get; set; }

        public string HistoricalSummaryHtml { get; set; }
    }

    public class UpdateController : Component
    {
        public Guid ApplicationId { get; set; }

        public bool UseHostAssemblyVersion { get; set; }

        public UpdateElevationType ElevationType { get; set; }

        public string PublicKeyToken { get; set; }

        public string UpdateLocation { get; set; }

        /// <summary>The update the last check found: none.</summary>
        public UpdateInfo CurrentUpdate { get; private set; }

        public event CheckForUpdateCompletedEventHandler CheckForUpdateCompleted;

        public event AsyncCompletedEventHandler DownloadUpdateCompleted;

        public void CheckForUpdateAsync()
        {
            CurrentUpdate = null;
            CheckForUpdateCompleted?.Invoke(this, new CheckForUpdateCompletedEventArgs(false, null, false));
        }

        public void DownloadUpdateAsync()
        {
            DownloadUpdateCompleted?.Invoke(this, new AsyncCompletedEventArgs(new DownloadException("There is no update to download."), false, null));
        }

        public DialogResult ShowDownloadUpdateDialog() => DialogResult.Cancel;

        public bool ApplyUpdate() => false;
    }
}
