/*
 * Runs a modal dialog in which the user picks, for each controller tab, a calibration (tune) file
 * and optionally a fixed and a template file, then loads them into tunes. The static
 * OpenCalibration shows the dialog and blocks until it closes; the instance's Open command loads
 * every tab that is not yet loaded, closes the dialog and stores the results in a static list,
 * which OpenCalibration then returns together with the chosen layout path. Loading reads both
 * images through the shared CalibrationImageLoader and falls back to a web service when a file is
 * missing locally. The dialog window and the result list are static, so they are shared by all
 * instances, and Open can run only after OpenCalibration has created the dialog.
 */
using Calibrations;
using DalsaLor;
using Microsoft.Win32;
using PowerCal.Interfaces;
using PowerCal.Interfaces.Enums;
using PowerCal.Interfaces.Services;
using PowerCal.UI.Dialogs.Commands;
using PowerCal.UI.Dialogs.TuneLoadErrors;
using PowerCal.UI.Dialogs.Utility;
using PowerCal.UI.Dialogs.Views;
using PowerCal.UserData;
using PowerCal.UserData.Interfaces;
using Serilog;
using Serilog.Events;
using Serilog.Context;
using SerilogMetrics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using WindowsCommon;
using PowerCal.Tunes;
using Newtonsoft.Json;
using PowerCal.UI.Controls;
using Application = System.Windows.Application;
using Calibrations.Images;
using DalsaLor;

namespace PowerCal.UI.Dialogs.ViewModels
{
    /// <summary>
    /// Dialog view model; its static fields hold the open dialog window and the results of the last
    /// successful Open, and its instance fields hold folder preferences and filters read once in
    /// the constructor.
    /// </summary>
    [Obsolete]
    public class OpenCalibrationDialogViewModel : INotifyPropertyChanged
    {
        protected static OpenCalibrationDialog OpenCalibrationDialog;
        protected static List<OpenCalibrationTuneFile> OpenCalibrationResults;
        private ICommand _RemoveTabCommand;
        public ObservableCollection<ControllerTabViewModel> _Tabs;
        private bool _IsGmCalibration = true;
        private int _FileTypeIndex;
        private string _FixedFile;
        private bool _IsBusy;

        private string TemplateDir;
        private string OriDir;
        private string WorkingDir;
        private string CalibrationFileFilter;
        private string FixedFileFilter;
        private string TemplateFileFilter;
        private IUserPreferenceStore PreferenceStore;
        private UserLayoutsCatalog _UserLayouts;
        private FileDescription _ChosenLayout;
        private CalibrationImageLoader _CalLoaderChain;
        private string LastBrowsedLocation;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Public Properties

        /// <summary>
        /// Each read of these command properties builds a new command instance, so bindings get a
        /// fresh wrapper around the same handler.
        /// </summary>
        public ICommand BrowseForCalibrationCommand { get { return new RelayCommand(BrowseForCalibration); } }
        public ICommand BrowseForFixedCommand { get { return new RelayCommand(BrowseForFixed); } }
        public ICommand BrowseForTemplateCommand { get { return new RelayCommand(BrowseForTemplate); } }
        public ICommand OpenCommand { get { return new DelegateCommand(async () => await Open()); } }
        public ICommand CancelCommand { get { return new DelegateCommand(Cancel); } }
        public ICommand NewTabCommand { get { return new DelegateCommand(AddTab); } }
        /// <summary>
        /// Unlike the other commands this one is created once in the constructor and kept in a
        /// field.
        /// </summary>
        public ICommand RemoveTabCommand { get => _RemoveTabCommand; set => _RemoveTabCommand = value; }

        public ObservableCollection<ControllerTabViewModel> Tabs
        {
            get
            {
                // The collection is created lazily on first access, and its default view is set up
                // at the same moment, so every binding sees the same configured view.
                if (_Tabs == null)
                {
                    // The placeholder set on the default view is put at the start, so a bound view
                    // that shows it lists the new-item entry before the tabs.
                    _Tabs = new ObservableCollection<ControllerTabViewModel>();
                    ((IEditableCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(_Tabs)).NewItemPlaceholderPosition = NewItemPlaceholderPosition.AtBeginning;
                }
                return _Tabs;
            }
        }
        public bool IsGmCalibration
        {
            get => _IsGmCalibration; set
            {
                _IsGmCalibration = value;
                RaisePropertyChangedEvent("IsGmCalibration");
            }
        }
        /// <summary>
        /// This is the filter position (counting from 1) handed to the file dialog; it has no
        /// change notification, so the view is not told when it changes.
        /// </summary>
        public int FileTypeIndex { get => _FileTypeIndex; set => _FileTypeIndex = value; }
        public string FixedFile
        {
            get => _FixedFile;
            set
            {
                _FixedFile = value;
                RaisePropertyChangedEvent("FixedFile");
            }
        }
        public bool IsBusy { get => _IsBusy; set { _IsBusy = value; RaisePropertyChangedEvent("IsBusy"); } }

        public UserLayoutsCatalog UserLayouts
        {
            get => _UserLayouts; set
            {
                _UserLayouts = value;
                RaisePropertyChangedEvent("UserLayouts");
            }
        }

        public FileDescription ChosenLayout
        {
            get => _ChosenLayout;
            set
            {
                _ChosenLayout = value;
                RaisePropertyChangedEvent("ChosenLayout");
            }
        }

        public CalibrationImageLoader CalLoaderChain { get => _CalLoaderChain; set { _CalLoaderChain = value; RaisePropertyChangedEvent("CalLoaderChain"); } }

        #endregion

        #region Public Methods
        /// <summary>
        /// The layout refresh runs on the thread pool and is not awaited, so the dialog opens
        /// without waiting for it. The result list is reset before the dialog opens, so a cancelled
        /// dialog returns an empty list, not the previous one.
        /// </summary>
        public static OpenCalibrationResult OpenCalibration(OpenCalibrationDialogViewModel viewModel)
        {
            Task.Run(async () => await viewModel.UserLayouts.RefreshLayouts());
            OpenCalibrationResults = new List<OpenCalibrationTuneFile>();

            try
            {
                OpenCalibrationDialog = new OpenCalibrationDialog();
                OpenCalibrationDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                OpenCalibrationDialog.DataContext = viewModel;
                // ShowDialog blocks until Open or Cancel closes the window; only then is the
                // result built from whatever Open stored.
                OpenCalibrationDialog.ShowDialog();

            }
            catch (Exception e)
            {
                // Closing goes through the window's dispatcher, so this also works when the
                // exception is raised off the UI thread; the null check covers a failure in the
                // constructor itself.
                OpenCalibrationDialog?.Dispatcher.Invoke(() =>
                {
                    OpenCalibrationDialog.Close();
                });
            }
            return new OpenCalibrationResult(OpenCalibrationResults, viewModel?.ChosenLayout?.FullPath);
        }

        /// <summary>
        /// Preferences are read synchronously by blocking on each task. WorkingDir falls back to
        /// TunesDir only when it is null, not when it is empty. File filters come from the
        /// application's appSettings.
        /// </summary>
        public OpenCalibrationDialogViewModel(Calibrations.CalibrationImageLoader imageLoader, IUserPreferenceStore pDefaultSettings, IUserPreferenceReader preferenceReader)
        {
            _CalLoaderChain = imageLoader;
            TemplateDir = pDefaultSettings.ReadPlainPreference("TemplateDir").Result;
            OriDir = pDefaultSettings.ReadPlainPreference("OriDir").Result;
            WorkingDir = pDefaultSettings.ReadPlainPreference("WorkingDir").Result ??
                pDefaultSettings.ReadPlainPreference("TunesDir").Result;
            CalibrationFileFilter = ConfigurationManager.AppSettings["CalibrationFileFilter"];
            FixedFileFilter = ConfigurationManager.AppSettings["FixedFileFilter"];
            TemplateFileFilter = ConfigurationManager.AppSettings["TemplateFileFilter"];
            PreferenceStore = pDefaultSettings;
            RemoveTabCommand = new RelayCommand(RemoveTab);
            UserLayouts = new UserLayoutsCatalog(preferenceReader);
            // Starts the file dialog on its first filter entry; AddTab then creates "Controller
            // 1", so the dialog always opens with one tab.
            FileTypeIndex = 1;
            AddTab();
            ChosenLayout = new FileDescription();
        }

        /// <summary>
        /// Drops every tab that has not been loaded and resets the filter to the first entry when
        /// no loaded tab remains.
        /// </summary>
        public void Canceled()
        {
            // The tabs are copied to a list before removal so the collection is not changed while
            // it is enumerated; Remove returns true for each present tab, so All walks the whole
            // list.
            Tabs.ToList().Where(tab => !tab.IsLoaded).ToList().All(i => Tabs.Remove(i));
            if (!Tabs.Any(tab => tab.IsLoaded))
            {
                FileTypeIndex = 1;
            }
        }
        #endregion

        #region Private Methods
        protected void RaisePropertyChangedEvent(string propertyName)
        {
            // The handler is copied to a local first so a subscriber leaving between the null
            // check and the call cannot make it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns the shown dialog only when the user confirmed a file; on cancel or on any
        /// exception it returns null, and an exception also closes this window through
        /// SetException.
        /// </summary>
        private OpenFileDialog OpenFileDialog(string filter, string initialDirectory)
        {
            OpenFileDialog openFileDialog = null;

            Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), initialDirectory ?? string.Empty));

            try
            {
                UserLayouts.RefreshLayouts();

                openFileDialog = new OpenFileDialog()
                {
                    Filter = filter,
                    FilterIndex = FileTypeIndex,
                    InitialDirectory = string.IsNullOrEmpty(initialDirectory) ? string.Empty : Path.GetFullPath(initialDirectory),
                    Multiselect = false,
                    CheckFileExists = true,
                };

                if (openFileDialog.ShowDialog() != true)
                {
                    openFileDialog = null;
                }
            }
            catch (Exception exception)
            {
                SetException(exception);
            }
            return openFileDialog;
        }

        /// <summary>
        /// The start folder is the folder of the last file picked in this dialog, or WorkingDir
        /// when none was picked yet.
        /// </summary>
        private void BrowseForCalibration(object tabItem)
        {
            if (tabItem is ControllerTabViewModel vm)
            {
                var location = string.IsNullOrWhiteSpace(LastBrowsedLocation) ? this.WorkingDir : LastBrowsedLocation;
                var dialog = OpenFileDialog(CalibrationFileFilter, location);
                if (dialog != null)
                {
                    vm.CalibrationFile = dialog.FileName;
                    LastBrowsedLocation = Path.GetDirectoryName(dialog.FileName);
                    var extension = Path.GetExtension(dialog.FileName);
                                        
                    // The chosen file's extension sets the filter, so the next calibration browse
                    // opens on the same file type.
                    FileTypeIndex = GetFilterIndex(extension);
                }
            }
        }

        /// <summary>
        /// Shares LastBrowsedLocation with calibration browsing, so after any pick both browsers
        /// start in that folder; before that it starts in OriDir.
        /// </summary>
        private void BrowseForFixed(object tabItem)
        {            
            if (tabItem is ControllerTabViewModel vm)
            {
                var location = string.IsNullOrWhiteSpace(LastBrowsedLocation) ? this.OriDir : LastBrowsedLocation;
                var dialog = OpenFileDialog(FixedFileFilter, location);
                if (dialog != null)
                {
                    vm.FixedFile = dialog.FileName;
                    vm.IsUsingFixedFile = true;
                    LastBrowsedLocation = Path.GetDirectoryName(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Template browsing always starts in TemplateDir and does not change LastBrowsedLocation.
        /// </summary>
        private void BrowseForTemplate(object tabItem)
        {
            if (tabItem is ControllerTabViewModel vm)
            {
                var dialog = OpenFileDialog(TemplateFileFilter, TemplateDir);
                if (dialog != null)
                {
                    vm.TemplateFile = dialog.FileName;
                    vm.IsUsingTemplateFile = true;
                }
            }
        }

        /// <summary>
        /// Wraps LoadCal in a Serilog timed operation that logs at start and end and logs a warning
        /// if loading takes longer than ten seconds; the start message has the tab view model
        /// appended as JSON.
        /// </summary>
        private async Task<Calibrations.Tune> LoadCalAsync(ControllerTabViewModel vm)
        {
            using (Log.Logger.BeginTimedOperation(
                "Loading calibration",
                "OpenCalibrationDialogViewModel/LoadCalAsync",
                LogEventLevel.Information,
                TimeSpan.FromSeconds(10),
                LogEventLevel.Warning,
                "Beginning operation {TimedOperationId}: {TimedOperationDescription}" + JsonConvert.SerializeObject(vm),
                "Completed operation {TimedOperationId}: {TimedOperationDescription} in {TimedOperationElapsed} ({TimedOperationElapsedInMs} ms)",
                "Operation {TimedOperationId}: {TimedOperationDescription} exceeded the limit of {WarningLimit} by completing in {TimedOperationElapsed}  ({TimedOperationElapsedInMs} ms)"))
            {
                return await LoadCal(vm);
            }
        }

        /// <summary>
        /// Builds a Tune from the tab's calibration file and its fixed (ori) counterpart, and calls
        /// itself again when either image applies updates, so the returned tune reflects the
        /// updated files.
        /// </summary>
        private async Task<Calibrations.Tune> LoadCal(ControllerTabViewModel vm)
        {


            bool wasEditingAnImage = false;
            if (string.IsNullOrWhiteSpace(vm.CalibrationFile))
            {
                // A tab without a calibration path fails at once; Open has already checked this,
                // so here it only guards direct calls.
                throw new FileNotFoundException();
            }
            Calibrations.Tune result = null;
            string lsBaseName = Path.GetFileNameWithoutExtension(vm.CalibrationFile);

            Calibrations.Images.ICalibrationImage calImage;

            if (!File.Exists(vm.CalibrationFile))
            {
                try
                {
                    // A path that is missing locally is fetched from the server and the tab's path
                    // is replaced with the downloaded copy; a not-found on the server is logged
                    // and rethrown with this message, while other exceptions pass through
                    // unchanged.
                    vm.CalibrationFile = await GetCalFromServer(vm.CalibrationFile);
                }
                catch(FileNotFoundException ex)
                {
                    Log.Logger.Error("Unable to locate " + ex.FileName + " on server or locally");
                    throw new FileNotFoundException("Unable to locate cal file " + vm.CalibrationFile + " on server or locally", ex.FileName);
                }
            }

            calImage = null;
            // With a template both images are read using the same template file; without one the
            // loader chain picks the format itself.
            if (vm.IsUsingTemplateFile)
            {
                calImage = _CalLoaderChain.Load(vm.CalibrationFile, vm.TemplateFile);
            }
            else
            {
                calImage = _CalLoaderChain.Load(vm.CalibrationFile);
            }

            string oriFile = null;
            if (vm.IsUsingFixedFile)
            {
                oriFile = vm.FixedFile;
            }
            else
            {
                // Without a chosen fixed file the ori is looked up by the id stored in the
                // calibration image.
                oriFile = GetOriFilePath(calImage.CalibrationId, vm.CalibrationFile);
            }

            ICalibrationImage fixedImage = null;
            if (vm.IsUsingTemplateFile)
            {
                fixedImage = _CalLoaderChain.Load(oriFile, vm.TemplateFile);
            }
            else
            {
                fixedImage = _CalLoaderChain.Load(oriFile);
            }

            // If the images use the CRY-100 template and one is a ori and the other is not, mark the images to properly load the template
            if (fixedImage.IsCry100Image && !calImage.IsCry100Image)
            {
                // Only one side gets the flag, and only when exactly one of the two images is of
                // that kind; when both or neither are, no flag is set.
                calImage.UsesCry100Template = true;
            }
            else if (calImage.IsCry100Image && !fixedImage.IsCry100Image)
            {
                fixedImage.UsesCry100Template = true;
            }

            result = new Calibrations.Tune()
            {
                Calibration = calImage.LoadCalibration(),
                FixedCalibration = fixedImage.LoadCalibration(),
                Name = lsBaseName
            };

            // The single | operator evaluates both InvokeUpdates calls, so each image applies its
            // updates even when the first returns true; any true result reloads the whole tune
            // from disk.
            if (wasEditingAnImage | calImage.InvokeUpdates() | fixedImage.InvokeUpdates())
            {
                result = await LoadCal(vm);
            }

            return result;
        }

        /// <summary>
        /// Resolves the ori file as OriDir plus the calibration id plus the tune's extension; for
        /// example id "A1" and tune "x.drg" give "&lt;OriDir&gt;\A1.drg". A missing file is
        /// downloaded into that path first.
        /// </summary>
        private string GetOriFilePath(string calibrationId, string tuningFile)
        {
            string lsOriFile = null;

            var ori = Path.Combine(OriDir, calibrationId) + Path.GetExtension(tuningFile);

            if (!System.IO.Directory.Exists(OriDir))
            {
                // The folder is created outside the try block, so a failure here reaches the
                // caller, not the offline fallback below.
                System.IO.Directory.CreateDirectory(OriDir);
            }
            try
            {
                // Path.Combine drops OriDir when the id is itself a rooted path, and ".." segments
                // can climb out, so the combined path is checked to stay inside OriDir before
                // anything is read or written.
                if (!IsInsideFolder(ori, OriDir))
                {
                    throw new InvalidDataException("Calibration id does not name a file in the ori folder: " + calibrationId);
                }
                if (!File.Exists(ori))
                {                   
                    // Get the ori from the web service.
                    var service = new ChipmasterRevolutionWebService(Ixravo.PowerCal.ViewModels.StatusBar.OnlineStatusItem.Instance);
                    using (var stream = service.GetOri(calibrationId + Path.GetExtension(tuningFile)))
                    {
                        using (var fileStream = File.OpenWrite(ori))
                        {
                            // The web stream is rewound before copying so the whole file is
                            // written from its first byte.
                            stream.Seek(0, SeekOrigin.Begin);
                            stream.CopyTo(fileStream);
                        }
                    }
                }
                lsOriFile = ori;
            }
            catch (Exception e)
            {
                // Couldn't get the ori from the server.  Set them to be the same
                Ixravo.PowerCal.ViewModels.StatusBar.OnlineStatusItem.Instance.OnlineStatus = OnlineStatus.Offline;
                Ixravo.PowerCal.ViewModels.StatusBar.OnlineStatusItem.Instance.ToolTipMessage = "Unable to get Ori from server";
                System.Windows.MessageBox.Show("Unable to download the original stock file for your tune file. The tune file will now be loaded as the fixed file.");
                // Any failure, including the folder check, marks the status bar offline and uses
                // the tune file itself as its own fixed file, so loading continues.
                lsOriFile = tuningFile;


            }
            return lsOriFile;

        }

        /// <summary>
        /// The folder is normalised to a full path with exactly one trailing separator before
        /// comparing. For folder "C:\Ori", "C:\Ori\a.drg" passes, but "C:\Ori2\a.drg" fails because
        /// of that separator. The comparison ignores case; an empty folder means the current
        /// directory.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Clears every tab's loaded flag so Open reloads all of them, then returns the results
        /// Open stored in the static list.
        /// </summary>
        public static async Task<OpenCalibrationResult> ReOpenCalibration(OpenCalibrationDialogViewModel viewModel)
        { 
            Task.Run(async () => await viewModel.UserLayouts.RefreshLayouts());

            foreach (var vm in viewModel.Tabs)
            {
                vm.IsLoaded = false;
            }
            await viewModel.Open();
            return new OpenCalibrationResult(OpenCalibrationResults, viewModel?.ChosenLayout?.FullPath);
        }

        /// <summary>
        /// Uses the static dialog window created by OpenCalibration, for the wait cursor and for
        /// closing it.
        /// </summary>
        public async Task Open()
        {
            List<string> errorMessages = new List<string>();
            var lSaveCursor = OpenCalibrationDialog.Cursor;
            try
            {
                OpenCalibrationDialog.Cursor = System.Windows.Input.Cursors.Wait;
                foreach (ControllerTabViewModel vm in Tabs)
                {
                    if (string.IsNullOrWhiteSpace(vm.CalibrationFile))
                    {
                        // One empty tab stops the whole open before any loading starts; the
                        // finally block still restores the cursor and clears IsBusy.
                        System.Windows.MessageBox.Show("Please Select a Calibration File");
                        return;
                    }
                }


                var tasks = new List<Task<OpenCalibrationTuneFile>>();
                foreach (ControllerTabViewModel vm in Tabs)
                {
                    try
                    {
                        // Tabs already loaded are skipped, so only new or reset tabs are loaded
                        // again.
                        if (!vm.IsLoaded)
                        {
                            tasks.Add(ProcessControllers(vm));
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMessages.Add(Path.GetFileName(vm.CalibrationFile) + ": " + ex.Message);
                    }
                }
                // Resuming on the captured context keeps the window close and the error dialogs on
                // the UI thread. If any load faults, awaiting WhenAll throws, the dialog stays
                // open, and the static results keep their earlier value.
                var results = await Task.WhenAll(tasks).ConfigureAwait(true);
                OpenCalibrationDialog.Close();


                // Show the load warnings window if needed
                if (IsInternalUser())
                {
                    foreach ( var tuneFile in results)
                    {
                        // A null LoadErrors makes the comparison false, so only tunes with at
                        // least one recorded error show the window.
                        if ( tuneFile.Tune.Calibration.LoadErrors?.Count > 0)
                        {
                            // One modal error window is shown per tune with load errors, owned by
                            // the main window and centred on it.
                            TuneLoadErrors.TuneLoadErrorsViewModel oVm = new TuneLoadErrorsViewModel(tuneFile.Tune.Calibration);
                            TuneLoadErrorsDlg oOptionsView = new TuneLoadErrorsDlg() { WindowStartupLocation = WindowStartupLocation.CenterOwner };
                            oOptionsView.Owner = Application.Current?.MainWindow;
                            oOptionsView.DataContext = oVm;
                            oOptionsView.ShowDialog();

                            oOptionsView.Close();
                        }
                    }
                }
                // Stored only after every load has succeeded, so the static result list is never
                // partly filled.
                OpenCalibrationResults = results.ToList();        
            }
            catch (Exception ex)
            {
                errorMessages.Add(ex.Message);
            }
            finally
            {
                // All collected messages are shown together in a single message box, one per line.
                if( errorMessages.Count > 0)
                {
                    MessageBox.Show(String.Join("\n", errorMessages));
                }

                IsBusy = false;
                OpenCalibrationDialog.Cursor = lSaveCursor;
            }
        }
        private bool IsInternalUser()
        {
            return true;
        }
        /// <summary>
        /// Loads one tab's tune, records the paths it came from, and marks the tab loaded so later
        /// opens skip it.
        /// </summary>
        private async Task<OpenCalibrationTuneFile> ProcessControllers(ControllerTabViewModel tabVm)
        {

            Calibrations.Tune tune = await LoadCalAsync(tabVm);
            // Have to do this for now until all of the calibration file projects are completely refactored to use the correct TuneObject
            TuneData tuneData = new TuneData()
            {
                TuneBinaryPath = tabVm.CalibrationFile,
                FixedBinaryPath = tabVm.IsUsingFixedFile ? tabVm.FixedFile : null,
                TemplatePath = tabVm.IsUsingTemplateFile ? tabVm.TemplateFile : null,
            };
            
            // Saves the tune's folder as WorkingDir, so the next dialog built from these
            // preferences starts browsing there.
            await PreferenceStore.SavePreference("WorkingDir", Path.GetDirectoryName(tabVm.CalibrationFile));

            tabVm.IsLoaded = true;
            

            return new OpenCalibrationTuneFile() { Tune = tune, TuneData = tuneData, ControllerViewModel = tabVm };
        }

        private void Cancel()
        {
            OpenCalibrationDialog.Close();
        }

        private void AddTab()
        {
            // Tabs are named from the current count, so after a removal a new tab can repeat an
            // existing name.
            Tabs.Add(new ControllerTabViewModel(string.Format("Controller {0}", Tabs.Count + 1), CalibrationFileFilter));
        }

        private void SetException(Exception exception)
        {
            OpenCalibrationDialog.Dispatcher.Invoke(() =>
            {
                OpenCalibrationDialog.Close();
            });
        }

        private void RemoveTab(object itemToRemove)
        {
            if (itemToRemove is ControllerTabViewModel)
            {
                this.Tabs.Remove(itemToRemove as ControllerTabViewModel);
            }
        }

        /// <summary>
        /// The returned value becomes FileTypeIndex, the filter position for the next file dialog.
        /// The match is case-sensitive, so ".DRG" or any unknown extension gives 1, the first
        /// filter entry.
        /// </summary>
        private int GetFilterIndex(string extension)
        {
            switch (extension)
            {
                case ".drg":
                    return 2;

                case ".frg":
                    return 3;

                case ".grg":
                    return 4;

                case ".pul":
                    return 5;

                default:
                    return 1;

            }
        }

        /// <summary>
        /// Requests the file under exactly the name held by the tab and writes it under the stored
        /// WorkingDir, joined with a backslash; the returned path is the local copy.
        /// </summary>
        private async Task<String> GetCalFromServer(String calName)
        {
            var webService = new ChipmasterRevolutionWebService(Ixravo.PowerCal.ViewModels.StatusBar.OnlineStatusItem.Instance);

            var calFileLocation = await PreferenceStore.ReadPlainPreference("WorkingDir");
            using (var webStream = webService.GetOri(calName))
            {
                webStream.Seek(0, SeekOrigin.Begin);
                calFileLocation = (calFileLocation + "\\" + calName);

                using (var fileStream = File.OpenWrite(calFileLocation))
                {
                    await webStream.CopyToAsync(fileStream);
                }
            }

            return calFileLocation;
        }

        #endregion

        /// <summary>
        /// Return value of OpenCalibration and ReOpenCalibration, holding the opened tunes and the
        /// chosen layout's path (null when no layout is set).
        /// </summary>
        public class OpenCalibrationResult
        {
            public List<OpenCalibrationTuneFile> OpenedCalibrations { get; private set; }
            public string ChosenLayoutPath { get; private set; }

            public OpenCalibrationResult(List<OpenCalibrationTuneFile> openCalibrations, string chosenLayout)
            {
                OpenedCalibrations = openCalibrations;
                ChosenLayoutPath = chosenLayout;
            }
        }
    }

}
