/*
 * Drives an application update through the AppLife update controller in three steps:
 * GetAvailableUpdate checks for an update, DownloadUpdate fetches it through the controller's
 * download dialog, and ApplyUpdate installs it. The steps share Status, which records the outcome
 * of the last step and gates ApplyUpdate, so they have to run in that order. Two private helpers
 * turn the controller's completion events or dialog result into tasks, and Dispose releases the
 * controller.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Kjs.AppLife.Update.Controller;
using Serilog;
using System.Configuration;

namespace NorveLor.PowerLog.ViewModels
{
    public class UpdaterLogicViewModel : IDisposable
    {
        #region Enumerations

        public enum ResultTypes
        {
            NotRunYet,
            AlreadyUpToDate,
            UpdateReadyToDownload,
            UpdateReadyToApply,
            UserCancelled,
            NetworkError,
            EncounteredError
        }
        #endregion Enumerations
        #region Properties

        /// <summary>
        /// Setting DownloadProgress or Status raises no change notification.
        /// </summary>
        private int _DownloadProgress;
        public int DownloadProgress
        {
            get { return _DownloadProgress; }
            set { _DownloadProgress = value; }
        }

        private ResultTypes _Status;
        public ResultTypes Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        public string UpdateSummary { get; private set; }
        #endregion Properties

        #region Private Member Variables

        /// <summary>
        /// Each check that finds an update overwrites this file with the update's HTML history.
        /// </summary>
        private readonly string ChangeLogPath = AppDomain.CurrentDomain.BaseDirectory + "\\ChangeLog.txt";
        UpdateController UpdateController;
        #endregion Private Member Variables

        #region Public Constructors

        public UpdaterLogicViewModel()
        {
            UpdateController = new UpdateController();
        }
        #endregion Public Constructors

        public void Dispose()
        {
            ((Component)this.UpdateController).Dispose();
        }

        public async Task<ResultTypes> GetAvailableUpdate( bool autoDownload )
        {
            // The executing assembly must carry a GuidAttribute; this lookup and Guid.Parse run
            // outside the try, so a failure here reaches the caller as an exception.
            var guid = Assembly.GetExecutingAssembly().GetCustomAttribute< GuidAttribute > ().Value;

            UpdateController.ApplicationId = Guid.Parse(guid);
            UpdateController.UseHostAssemblyVersion = true;
            UpdateController.ElevationType = UpdateElevationType.DownloadWithCurrentUserCredentials;
            UpdateController.PublicKeyToken = "<RSAKeyValue><Modulus>vOH5pUkq5NgD/cg+INFaD7XkZJBeYyjYLkPmqcCvqh/01Fmp/uuURP1k2P38JhUHaLD7x94Zw/L4BsgzvK2UZ4aPnQJ4F0qp8owxyqVtSf2f8Q6xrDics80607lnw/stqAYnBKvi8dpArRlClThOu3NFazfYZ5llPlYZTAZq99E=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
            // Read from the AppLifeUpdateLocation app setting; a missing key gives null.
            UpdateController.UpdateLocation = ConfigurationManager.AppSettings["AppLifeUpdateLocation"];
            Status = ResultTypes.UserCancelled;

            var hasUpdate = false;

            try
            {
                // A cancelled check comes back as a TaskCanceledException and a controller error
                // is rethrown here, and both end in the catch blocks below.
                hasUpdate = await CheckForUpdateAsync(UpdateController);

                if (!hasUpdate)
                {
                    Status = ResultTypes.AlreadyUpToDate;
                    return Status;
                }
                UpdateSummary = UpdateController.CurrentUpdate.SimpleSummary;
                
                File.WriteAllText(ChangeLogPath, UpdateController.CurrentUpdate.HistoricalSummaryHtml);

                Status = ResultTypes.UpdateReadyToDownload;

            }
            catch (DownloadException ex)
            {
                // Errors are sorted by message text: the two network messages give NetworkError
                // with no log entry, and any other message gives EncounteredError and is logged.
                if ( ex.Message.Contains("The network path was not found") || ex.Message.Contains("An error occurred while downloading a file") )
                {
                    Status = ResultTypes.NetworkError;
                }
                else
                {
                    Status = ResultTypes.EncounteredError;
                    Log.Logger.Error(ex, "Auto-updater failed while checking for updates");
                }
            }
            catch (Exception ex)
            {
                Status = ResultTypes.EncounteredError;
                Log.Logger.Error(ex, "Auto-updater failed while checking for updates");
            }
            // Downloads at once only when an update was found and the caller asked for it;
            // otherwise DownloadUpdate can be called later while Status is UpdateReadyToDownload.
            if( hasUpdate && autoDownload )
            {
                Status = await DownloadUpdate();
            }
            return Status;
        }

        public async Task<ResultTypes> DownloadUpdate()
        {
            try
            {
                // With showDialog true, the helper shows the modal download dialog. Closing it
                // with Cancel yields a cancelled task, which await turns into the
                // TaskCanceledException handled below.
                var completed = await DownloadUpdateAsync(UpdateController, true, (pct) => DownloadProgress = pct);
                if (completed)
                {
                    Status = ResultTypes.UpdateReadyToApply;
                }

            }
            catch (TaskCanceledException ex) 
            {
                Status = ResultTypes.UserCancelled;
                Log.Logger.Warning( ex, "Auto-updater download task canceled");
            }
            catch (Exception ex)
            {
                Status = ResultTypes.EncounteredError;
                Log.Logger.Error(ex, "Auto-updater failed while downloading an update");
            }
            return Status;
        }

        public void ApplyUpdate()
        {
            try
            {
                // Only a finished download allows applying; otherwise the exception message names
                // the current status.
                if (Status != ResultTypes.UpdateReadyToApply)
                {
                    throw new InvalidOperationException(
                        $"Cannot apply an update: updates check was '{Status}'");
                }

                if (!UpdateController.ApplyUpdate())
                {
                    throw new InvalidOperationException("Update was not applied, for unknown reason");
                }
            }
            catch (Exception ex)
            {
                // Status becomes EncounteredError before the rethrow, so after any failure the
                // download has to be repeated before ApplyUpdate will run again.
                Status = ResultTypes.EncounteredError;
                Log.Logger.Error(ex, "Auto-updater failed while applying an update");
                throw;
            }
        }

        /// <summary>
        /// Downloads the update from updateController.
        /// </summary>
        /// <param name="showDialog">if set to <c>true</c> shows the Download Update dialog.</param>
        /// <returns>Task of type bool which indicates success (true); cancelled when the download is cancelled</returns>
        private static Task<bool> DownloadUpdateAsync(UpdateController uc, bool showDialog, Action<int> progressCallback)
        {
            Log.Debug("Downloading update");
            var tcs = new TaskCompletionSource<bool>();
            // In dialog mode the method blocks while the modal dialog is open and returns a task
            // that is already complete, so the event path below is not used.
            if (showDialog)
            {
                if (uc.ShowDownloadUpdateDialog() == DialogResult.Cancel)
                {
                    tcs.SetCanceled();
                    return tcs.Task;
                }
                else
                {
                    tcs.SetResult(true);
                    return tcs.Task;
                }
            }
            //this event is fired after the file has been completely downloaded
            AsyncCompletedEventHandler eh = null;
            // The handler removes itself before completing the task, so it runs once and the
            // controller keeps no reference to it; eh is declared first so the lambda can refer to
            // itself.
            eh = (sender, e) =>
            {
                uc.DownloadUpdateCompleted -= eh;
                if (e.Cancelled)
                {
                    tcs.SetCanceled();
                }
                else if (e.Error != null)
                {
                    tcs.SetException(e.Error);
                }
                else
                {
                    tcs.SetResult(true);
                }
            };
            // Subscribing before the download starts means a completion raised right away is still
            // caught.
            uc.DownloadUpdateCompleted += eh;
            uc.DownloadUpdateAsync();

            return tcs.Task;
        }

        /// <summary>
        /// Checks for an update
        /// </summary>
        /// <returns>Task of type bool which indicates success (true) when an update is available or failure (false)</returns>
        private static Task<bool> CheckForUpdateAsync(UpdateController uc)
        {
            var tcs = new TaskCompletionSource<bool>();

            CheckForUpdateCompletedEventHandler eh = null;

            eh = (sender, e) =>
            {
                uc.CheckForUpdateCompleted -= eh;
                if (e.Cancelled)
                {
                    tcs.SetCanceled();
                }
                else if (e.Error != null)
                {
                    tcs.SetException(e.Error);
                }
                else
                {
                    // e.Result is true when an update is available, and GetAvailableUpdate takes
                    // it as hasUpdate.
                    tcs.SetResult(e.Result);
                }
            };
            uc.CheckForUpdateCompleted += eh;
            uc.CheckForUpdateAsync();

            return tcs.Task;
        }
    }
}
