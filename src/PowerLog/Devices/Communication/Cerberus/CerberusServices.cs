using Status = Cerberus.RemoteConnection.Status;

namespace Devices.Communication.Cerberus
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class vehicleInterfaceClient : System.ServiceModel.ClientBase<vehicleInterface>, vehicleInterface {
        
        public vehicleInterfaceClient() {
        }
        
#if NETFRAMEWORK
        public vehicleInterfaceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public vehicleInterfaceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public vehicleInterfaceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
#endif
        
        public vehicleInterfaceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public Status GetStatus() {
            return base.Channel.GetStatus();
        }
        
        public System.Threading.Tasks.Task<Status> GetStatusAsync() {
            return base.Channel.GetStatusAsync();
        }

        public ToolInfo GetToolInfo()
        {
            return base.Channel.GetToolInfo();
        }

        public System.Threading.Tasks.Task<ToolInfo> GetToolInfoAsync()
        {
            return base.Channel.GetToolInfoAsync();
        }

        public AllVehicleInfo GetVehicleInfo() {
            return base.Channel.GetVehicleInfo();
        }

        public System.Threading.Tasks.Task<AllVehicleInfo> GetVehicleInfoAsync() {
            return base.Channel.GetVehicleInfoAsync();
        }
        
        public string StartRemoteConnection(int Port) {
            return base.Channel.StartRemoteConnection(Port);
        }
        
        public System.Threading.Tasks.Task<string> StartRemoteConnectionAsync(int Port) {
            return base.Channel.StartRemoteConnectionAsync(Port);
        }

        public void Reboot(RebootTypeEnum Type)
        {
            base.Channel.Reboot(Type);
        }

        public System.Threading.Tasks.Task RebootAsync(RebootTypeEnum Type)
        {
            return base.Channel.RebootAsync(Type);
        }

        public int Sleep() {
            return base.Channel.Sleep();
        }
        
        public System.Threading.Tasks.Task<int> SleepAsync() {
            return base.Channel.SleepAsync();
        }

        public int DemoMode()
        {
            return base.Channel.DemoMode();
        }

        public System.Threading.Tasks.Task<int> DemoModeAsync()
        {
            return base.Channel.DemoModeAsync();
        }

        public int LockMSD() {
            return base.Channel.LockMSD();
        }
        
        public System.Threading.Tasks.Task<int> LockMSDAsync() {
            return base.Channel.LockMSDAsync();
        }
        
        public int UnlockMSD() {
            return base.Channel.UnlockMSD();
        }
        
        public System.Threading.Tasks.Task<int> UnlockMSDAsync() {
            return base.Channel.UnlockMSDAsync();
        }
        
        public AllCustomTune ListCustomTunes() {
            return base.Channel.ListCustomTunes();
        }
        
        public System.Threading.Tasks.Task<AllCustomTune> ListCustomTunesAsync() {
            return base.Channel.ListCustomTunesAsync();
        }
        
        public void DeleteCustomTune(string Tune) {
            base.Channel.DeleteCustomTune(Tune);
        }
        
        public System.Threading.Tasks.Task DeleteCustomTuneAsync(string Tune) {
            return base.Channel.DeleteCustomTuneAsync(Tune);
        }

        public ExtOpType VehicleReadUnknown()
        {
            return base.Channel.VehicleReadUnknown();
        }

        public System.Threading.Tasks.Task<ExtOpType> VehicleReadUnknownAsync()
        {
            return base.Channel.VehicleReadUnknownAsync();
        }

        public VehicleSupport GetVehicleSupport() {
            return base.Channel.GetVehicleSupport();
        }
        
        public System.Threading.Tasks.Task<VehicleSupport> GetVehicleSupportAsync() {
            return base.Channel.GetVehicleSupportAsync();
        }

        public VehicleTuneSelectResp VehicleTuneSelect(VehicleTuneSelect VehicleTuneSelect1)
        {
            return base.Channel.VehicleTuneSelect(VehicleTuneSelect1);
        }

        public System.Threading.Tasks.Task<VehicleTuneSelectResp> VehicleTuneSelectAsync(VehicleTuneSelect VehicleTuneSelect)
        {
            return base.Channel.VehicleTuneSelectAsync(VehicleTuneSelect);
        }

        public ExtOpType VehicleReadPrep()
        {
            return base.Channel.VehicleReadPrep();
        }

        public System.Threading.Tasks.Task<ExtOpType> VehicleReadPrepAsync()
        {
            return base.Channel.VehicleReadPrepAsync();
        }

        public ExtOpType VehicleWrite()
        {
            return base.Channel.VehicleWrite();
        }

        public System.Threading.Tasks.Task<ExtOpType> VehicleWriteAsync()
        {
            return base.Channel.VehicleWriteAsync();
        }

        public ExtOpType VehicleRestore(VehicleRestoreRequest Restore)
        {
            return base.Channel.VehicleRestore(Restore);
        }

        public System.Threading.Tasks.Task<ExtOpType> VehicleRestoreAsync(VehicleRestoreRequest Restore)
        {
            return base.Channel.VehicleRestoreAsync(Restore);
        }

        public VehicleParam GetVehicleParam() {
            return base.Channel.GetVehicleParam();
        }
        
        public System.Threading.Tasks.Task<VehicleParam> GetVehicleParamAsync() {
            return base.Channel.GetVehicleParamAsync();
        }
        
        public VehicleParam GetVehicleQA() {
            return base.Channel.GetVehicleQA();
        }
        
        public System.Threading.Tasks.Task<VehicleParam> GetVehicleQAAsync() {
            return base.Channel.GetVehicleQAAsync();
        }
        
        public Widget AdjustParameter(AdjustParam ECU) {
            return base.Channel.AdjustParameter(ECU);
        }
        
        public System.Threading.Tasks.Task<Widget> AdjustParameterAsync(AdjustParam ECU) {
            return base.Channel.AdjustParameterAsync(ECU);
        }
        
        public ExtOpType SetParameter(SetParam Set) {
            return base.Channel.SetParameter(Set);
        }
        
        public System.Threading.Tasks.Task<ExtOpType> SetParameterAsync(SetParam Set) {
            return base.Channel.SetParameterAsync(Set);
        }
        
        public ExtOpType ResetParameter(ResetParam ECU) {
            return base.Channel.ResetParameter(ECU);
        }
        
        public System.Threading.Tasks.Task<ExtOpType> ResetParameterAsync(ResetParam ECU) {
            return base.Channel.ResetParameterAsync(ECU);
        }
        
        public VehicleDtc GetDtc() {
            return base.Channel.GetDtc();
        }
        
        public System.Threading.Tasks.Task<VehicleDtc> GetDtcAsync() {
            return base.Channel.GetDtcAsync();
        }
        
        public void ClearDtc() {
            base.Channel.ClearDtc();
        }
        
        public System.Threading.Tasks.Task ClearDtcAsync() {
            return base.Channel.ClearDtcAsync();
        }
        
        public VehiclePids GetFullPidList() {
            return base.Channel.GetFullPidList();
        }
        
        public System.Threading.Tasks.Task<VehiclePids> GetFullPidListAsync() {
            return base.Channel.GetFullPidListAsync();
        }
        
        public VehiclePids GetLoggingPidList() {
            return base.Channel.GetLoggingPidList();
        }
        
        public System.Threading.Tasks.Task<VehiclePids> GetLoggingPidListAsync() {
            return base.Channel.GetLoggingPidListAsync();
        }
        
        public VehiclePids GetDiagnosticPidList(PidListTypeEnum listType) {
            return base.Channel.GetDiagnosticPidList(listType);
        }
        
        public System.Threading.Tasks.Task<VehiclePids> GetDiagnosticPidListAsync(PidListTypeEnum listType) {
            return base.Channel.GetDiagnosticPidListAsync(listType);
        }

        public PidLists GetPidLists()
        {
            return base.Channel.GetPidLists();
        }

        public System.Threading.Tasks.Task<PidLists> GetPidListsAsync()
        {
            return base.Channel.GetPidListsAsync();
        }

        public void SetLoggingPidList(VehiclePids VehiclePids) {
            base.Channel.SetLoggingPidList(VehiclePids);
        }
        
        public System.Threading.Tasks.Task SetLoggingPidListAsync(VehiclePids VehiclePids) {
            return base.Channel.SetLoggingPidListAsync(VehiclePids);
        }

        public void ResetDefaultPidList()
        {
            base.Channel.ResetDefaultPidList();
        }

        public System.Threading.Tasks.Task ResetDefaultPidListAsync()
        {
            return base.Channel.ResetDefaultPidListAsync();
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CheckPidSupportResponse vehicleInterface.CheckPidSupport(CheckPidSupportRequest request) {
            return base.Channel.CheckPidSupport(request);
        }

        public void CheckPidSupport(ref VehiclePids VehiclePids)
        {
            CheckPidSupportRequest inValue = new CheckPidSupportRequest();
            inValue.VehiclePids = VehiclePids;
            CheckPidSupportResponse retVal = ((vehicleInterface)(this)).CheckPidSupport(inValue);
            VehiclePids = retVal.VehiclePids;
        }

        public System.Threading.Tasks.Task<CheckPidSupportResponse> CheckPidSupportAsync(CheckPidSupportRequest request) {
            return base.Channel.CheckPidSupportAsync(request);
        }

        public int PidValueReset(PidValueReset Pids) {
            return base.Channel.PidValueReset(Pids);
        }
        
        public System.Threading.Tasks.Task<int> PidValueResetAsync(PidValueReset Pids) {
            return base.Channel.PidValueResetAsync(Pids);
        }
        
        public int SetSensorQuickAdjust(SetSensorQuickAdjust QA) {
            return base.Channel.SetSensorQuickAdjust(QA);
        }
        
        public System.Threading.Tasks.Task<int> SetSensorQuickAdjustAsync(SetSensorQuickAdjust QA) {
            return base.Channel.SetSensorQuickAdjustAsync(QA);
        }

        public AllMarriedVIN ListMarriedVINs()
        {
            return base.Channel.ListMarriedVINs();
        }

        public System.Threading.Tasks.Task<AllMarriedVIN> ListMarriedVINsAsync()
        {
            return base.Channel.ListMarriedVINsAsync();
        }

        public ProtectedFunctionResponse ProtectedFunction(ProtectedFunctionRequest Request)
        {
            return base.Channel.ProtectedFunction(Request);
        }

        public System.Threading.Tasks.Task<ProtectedFunctionResponse> ProtectedFunctionAsync(ProtectedFunctionRequest Request)
        {
            return base.Channel.ProtectedFunctionAsync(Request);
        }

        public PidSupport GetAnalogConfig()
        {
            return base.Channel.GetAnalogConfig();
        }

        public System.Threading.Tasks.Task<PidSupport> GetAnalogConfigAsync()
        {
            return base.Channel.GetAnalogConfigAsync();
        }

        public void SetAnalogConfig(PidSupport VehicleAnalogs)
        {
            base.Channel.SetAnalogConfig(VehicleAnalogs);
        }

        public System.Threading.Tasks.Task SetAnalogConfigAsync(PidSupport VehicleAnalogs)
        {
            return base.Channel.SetAnalogConfigAsync(VehicleAnalogs);
        }

        public void ResetDefaultAnalogConfig()
        {
            base.Channel.ResetDefaultAnalogConfig();
        }

        public System.Threading.Tasks.Task ResetDefaultAnalogConfigAsync()
        {
            return base.Channel.ResetDefaultAnalogConfigAsync();
        }

        public int StartLog()
        {
            return base.Channel.StartLog();
        }

        public System.Threading.Tasks.Task<int> StartLogAsync()
        {
            return base.Channel.StartLogAsync();
        }

        public void StartRemoteLog()
        {
            base.Channel.StartRemoteLog();
        }

        public System.Threading.Tasks.Task StartRemoteLogAsync()
        {
            return base.Channel.StartRemoteLogAsync();
        }

        public void StopLog(bool Save)
        {
            base.Channel.StopLog(Save);
        }

        public System.Threading.Tasks.Task StopLogAsync(bool Save)
        {
            return base.Channel.StopLogAsync(Save);
        }

        public void StopRemoteLog()
        {
            base.Channel.StopRemoteLog();
        }

        public System.Threading.Tasks.Task StopRemoteLogAsync()
        {
            return base.Channel.StopRemoteLogAsync();
        }

        public string RecordLog()
        {
            return base.Channel.RecordLog();
        }

        public System.Threading.Tasks.Task<string> RecordLogAsync()
        {
            return base.Channel.RecordLogAsync();
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SaveLogResponse vehicleInterface.SaveLog(SaveLogRequest request)
        {
            return base.Channel.SaveLog(request);
        }

        public int SaveLog(string FileName)
        {
            SaveLogRequest inValue = new SaveLogRequest();
            inValue.FileName = FileName;
            return ((vehicleInterface)(this)).SaveLog(inValue).Status;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SaveLogResponse> vehicleInterface.SaveLogAsync(SaveLogRequest request)
        {
            return base.Channel.SaveLogAsync(request);
        }

        public System.Threading.Tasks.Task<SaveLogResponse> SaveLogAsync(string FileName)
        {
            SaveLogRequest inValue = new SaveLogRequest();
            inValue.FileName = FileName;
            return ((vehicleInterface)(this)).SaveLogAsync(inValue);
        }

        public DisplayVehicle UpdateLog()
        {
            return base.Channel.UpdateLog();
        }

        public System.Threading.Tasks.Task<DisplayVehicle> UpdateLogAsync()
        {
            return base.Channel.UpdateLogAsync();
        }

        public void RestartLog()
        {
            base.Channel.RestartLog();
        }

        public System.Threading.Tasks.Task RestartLogAsync()
        {
            return base.Channel.RestartLogAsync();
        }

        public ExtOpQuery GetExtOpStatus(string ID)
        {
            return base.Channel.GetExtOpStatus(ID);
        }

        public System.Threading.Tasks.Task<ExtOpQuery> GetExtOpStatusAsync(string ID)
        {
            return base.Channel.GetExtOpStatusAsync(ID);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void vehicleInterface.ExtOpStart(ExtOpStart request)
        {
            base.Channel.ExtOpStart(request);
        }

        public void ExtOpStart(string ID)
        {
            ExtOpStart inValue = new ExtOpStart();
            inValue.ID = ID;
            ((vehicleInterface)(this)).ExtOpStart(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task vehicleInterface.ExtOpStartAsync(ExtOpStart request)
        {
            return base.Channel.ExtOpStartAsync(request);
        }

        public System.Threading.Tasks.Task ExtOpStartAsync(string ID)
        {
            ExtOpStart inValue = new ExtOpStart();
            inValue.ID = ID;
            return ((vehicleInterface)(this)).ExtOpStartAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void vehicleInterface.ExtOpRelease(ExtOpRelease request)
        {
            base.Channel.ExtOpRelease(request);
        }

        public void ExtOpRelease(string ID)
        {
            ExtOpRelease inValue = new ExtOpRelease();
            inValue.ID = ID;
            ((vehicleInterface)(this)).ExtOpRelease(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task vehicleInterface.ExtOpReleaseAsync(ExtOpRelease request)
        {
            return base.Channel.ExtOpReleaseAsync(request);
        }

        public System.Threading.Tasks.Task ExtOpReleaseAsync(string ID)
        {
            ExtOpRelease inValue = new ExtOpRelease();
            inValue.ID = ID;
            return ((vehicleInterface)(this)).ExtOpReleaseAsync(inValue);
        }

        public ExtOpType VehicleExecUnitTest()
        {
            return base.Channel.VehicleExecUnitTest();
        }

        public System.Threading.Tasks.Task<ExtOpType> VehicleExecUnitTestAsync()
        {
            return base.Channel.VehicleExecUnitTestAsync();
        }

        public bool ExitApplication(ExtOpRequest Op)
        {
            return base.Channel.ExitApplication(Op);
        }

        public System.Threading.Tasks.Task<bool> ExitApplicationAsync(ExtOpRequest Op)
        {
            return base.Channel.ExitApplicationAsync(Op);
        }

        public bool GetVehLock()
        {
            return base.Channel.GetVehLock();
        }

        public System.Threading.Tasks.Task<bool> GetVehLockAsync()
        {
            return base.Channel.GetVehLockAsync();
        }

        public bool ClearVehLock()
        {
            return base.Channel.ClearVehLock();
        }

        public System.Threading.Tasks.Task<bool> ClearVehLockAsync()
        {
            return base.Channel.ClearVehLockAsync();
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void vehicleInterface.ImportTune(ImportTune request)
        {
            base.Channel.ImportTune(request);
        }

        public void ImportTune(string Tune)
        {
            ImportTune inValue = new ImportTune();
            inValue.Tune = Tune;
            ((vehicleInterface)(this)).ImportTune(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task vehicleInterface.ImportTuneAsync(ImportTune request)
        {
            return base.Channel.ImportTuneAsync(request);
        }

        public System.Threading.Tasks.Task ImportTuneAsync(string Tune)
        {
            ImportTune inValue = new ImportTune();
            inValue.Tune = Tune;
            return ((vehicleInterface)(this)).ImportTuneAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void vehicleInterface.ImportItf(ImportItf request)
        {
            base.Channel.ImportItf(request);
        }

        public void ImportItf(string Itf)
        {
            ImportItf inValue = new ImportItf();
            inValue.Itf = Itf;
            ((vehicleInterface)(this)).ImportItf(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task vehicleInterface.ImportItfAsync(ImportItf request)
        {
            return base.Channel.ImportItfAsync(request);
        }

        public System.Threading.Tasks.Task ImportItfAsync(string Itf)
        {
            ImportItf inValue = new ImportItf();
            inValue.Itf = Itf;
            return ((vehicleInterface)(this)).ImportItfAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void vehicleInterface.SetEmailAddress(SetEmailAddress request)
        {
            base.Channel.SetEmailAddress(request);
        }

        public void SetEmailAddress(string Address)
        {
            SetEmailAddress inValue = new SetEmailAddress();
            inValue.Address = Address;
            ((vehicleInterface)(this)).SetEmailAddress(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task vehicleInterface.SetEmailAddressAsync(SetEmailAddress request)
        {
            return base.Channel.SetEmailAddressAsync(request);
        }

        public System.Threading.Tasks.Task SetEmailAddressAsync(string Address)
        {
            SetEmailAddress inValue = new SetEmailAddress();
            inValue.Address = Address;
            return ((vehicleInterface)(this)).SetEmailAddressAsync(inValue);
        }

        public void SetVehicleWeight(float Weight)
        {
            base.Channel.SetVehicleWeight(Weight);
        }

        public System.Threading.Tasks.Task SetVehicleWeightAsync(float Weight)
        {
            return base.Channel.SetVehicleWeightAsync(Weight);
        }

        public void SetVehicleTireSize(float TireSize)
        {
            base.Channel.SetVehicleTireSize(TireSize);
        }

        public System.Threading.Tasks.Task SetVehicleTireSizeAsync(float TireSize)
        {
            return base.Channel.SetVehicleTireSizeAsync(TireSize);
        }

        public int GetCameraDelay()
        {
            return base.Channel.GetCameraDelay();
        }

        public System.Threading.Tasks.Task<int> GetCameraDelayAsync()
        {
            return base.Channel.GetCameraDelayAsync();
        }

        public void SetCameraDelay(int Delay)
        {
            base.Channel.SetCameraDelay(Delay);
        }

        public System.Threading.Tasks.Task SetCameraDelayAsync(int Delay)
        {
            return base.Channel.SetCameraDelayAsync(Delay);
        }

        public DiagnosticFunctionStatus GetDiagnosticFunctionsStatus()
        {
            return base.Channel.GetDiagnosticFunctionsStatus();
        }

        public System.Threading.Tasks.Task<DiagnosticFunctionStatus> GetDiagnosticFunctionsStatusAsync()
        {
            return base.Channel.GetDiagnosticFunctionsStatusAsync();
        }

        public void StartMobileRegen()
        {
            base.Channel.StartMobileRegen();
        }

        public System.Threading.Tasks.Task StartMobileRegenAsync()
        {
            return base.Channel.StartMobileRegenAsync();
        }

        public void StartRegen()
        {
            base.Channel.StartRegen();
        }

        public System.Threading.Tasks.Task StartRegenAsync()
        {
            return base.Channel.StartRegenAsync();
        }

        public void StopRegen()
        {
            base.Channel.StopRegen();
        }

        public System.Threading.Tasks.Task StopRegenAsync()
        {
            return base.Channel.StopRegenAsync();
        }

        public int GetPowerLevel()
        {
            return base.Channel.GetPowerLevel();
        }

        public System.Threading.Tasks.Task<int> GetPowerLevelAsync()
        {
            return base.Channel.GetPowerLevelAsync();
        }

        public int IncrementPowerLevel(bool Increment)
        {
            return base.Channel.IncrementPowerLevel(Increment);
        }

        public System.Threading.Tasks.Task<int> IncrementPowerLevelAsync(bool Increment)
        {
            return base.Channel.IncrementPowerLevelAsync(Increment);
        }

        public int SetPowerLevel(int Level)
        {
            return base.Channel.SetPowerLevel(Level);
        }

        public System.Threading.Tasks.Task<int> SetPowerLevelAsync(int Level)
        {
            return base.Channel.SetPowerLevelAsync(Level);
        }

        public AuthCodeList GetAuthCodes()
        {
            return base.Channel.GetAuthCodes();
        }

        public System.Threading.Tasks.Task<AuthCodeList> GetAuthCodesAsync()
        {
            return base.Channel.GetAuthCodesAsync();
        }

        public void SetAuthCodes(AuthCodeList AuthCodes)
        {
            base.Channel.SetAuthCodes(AuthCodes);
        }

        public System.Threading.Tasks.Task SetAuthCodesAsync(AuthCodeList AuthCodes)
        {
            return base.Channel.SetAuthCodesAsync(AuthCodes);
        }

        public int ShowCamera()
        {
            return base.Channel.ShowCamera();
        }

        public System.Threading.Tasks.Task<int> ShowCameraAsync()
        {
            return base.Channel.ShowCameraAsync();
        }

        public int HideCamera()
        {
            return base.Channel.HideCamera();
        }

        public System.Threading.Tasks.Task<int> HideCameraAsync()
        {
            return base.Channel.HideCameraAsync();
        }

        public Revisions GetRev()
        {
            return base.Channel.GetRev();
        }

        public System.Threading.Tasks.Task<Revisions> GetRevAsync()
        {
            return base.Channel.GetRevAsync();
        }

        public DeviceList GetAllEASModules()
        {
            return base.Channel.GetAllEASModules();
        }

        public System.Threading.Tasks.Task<DeviceList> GetAllEASModulesAsync()
        {
            return base.Channel.GetAllEASModulesAsync();
        }

        public DeviceList GetNewEASModules()
        {
            return base.Channel.GetNewEASModules();
        }

        public System.Threading.Tasks.Task<DeviceList> GetNewEASModulesAsync()
        {
            return base.Channel.GetNewEASModulesAsync();
        }

        public EASPid UpdateEASPid(EASPid UpdatePid)
        {
            return base.Channel.UpdateEASPid(UpdatePid);
        }

        public System.Threading.Tasks.Task<EASPid> UpdateEASPidAsync(EASPid UpdatePid)
        {
            return base.Channel.UpdateEASPidAsync(UpdatePid);
        }

        public MapSetList GetEASMapSets()
        {
            return base.Channel.GetEASMapSets();
        }

        public System.Threading.Tasks.Task<MapSetList> GetEASMapSetsAsync()
        {
            return base.Channel.GetEASMapSetsAsync();
        }

        public EASPid ResetEASPid(ResetPidRequest ResetPid)
        {
            return base.Channel.ResetEASPid(ResetPid);
        }

        public System.Threading.Tasks.Task<EASPid> ResetEASPidAsync(ResetPidRequest ResetPid)
        {
            return base.Channel.ResetEASPidAsync(ResetPid);
        }

        public int ResetEASAll()
        {
            return base.Channel.ResetEASAll();
        }

        public System.Threading.Tasks.Task<int> ResetEASAllAsync()
        {
            return base.Channel.ResetEASAllAsync();
        }

        public bool PowerSwitchToggle(PowerSwitchToggle Pid)
        {
            return base.Channel.PowerSwitchToggle(Pid);
        }

        public System.Threading.Tasks.Task<bool> PowerSwitchToggleAsync(PowerSwitchToggle Pid)
        {
            return base.Channel.PowerSwitchToggleAsync(Pid);
        }

        public void TurboTimerDisable(TurboTimerDisable Pid)
        {
            base.Channel.TurboTimerDisable(Pid);
        }

        public System.Threading.Tasks.Task TurboTimerDisableAsync(TurboTimerDisable Pid)
        {
            return base.Channel.TurboTimerDisableAsync(Pid);
        }

        public TurboTimerEGTList GetTurboTimerEGT()
        {
            return base.Channel.GetTurboTimerEGT();
        }

        public System.Threading.Tasks.Task<TurboTimerEGTList> GetTurboTimerEGTAsync()
        {
            return base.Channel.GetTurboTimerEGTAsync();
        }

        public void SetTurboTimerEGT(TurboTimerEGTSelect Pid)
        {
            base.Channel.SetTurboTimerEGT(Pid);
        }

        public System.Threading.Tasks.Task SetTurboTimerEGTAsync(TurboTimerEGTSelect Pid)
        {
            return base.Channel.SetTurboTimerEGTAsync(Pid);
        }

        public FileList GetDebugFileList()
        {
            return base.Channel.GetDebugFileList();
        }

        public System.Threading.Tasks.Task<FileList> GetDebugFileListAsync()
        {
            return base.Channel.GetDebugFileListAsync();
        }

        public void SetupLiveDataPids(VehiclePids VehiclePids)
        {
            base.Channel.SetupLiveDataPids(VehiclePids);
        }

        public System.Threading.Tasks.Task SetupLiveDataPidsAsync(VehiclePids VehiclePids)
        {
            return base.Channel.SetupLiveDataPidsAsync(VehiclePids);
        }

        public PulsarInfo GetPulsarSettings()
        {
            return base.Channel.GetPulsarSettings();
        }

        public System.Threading.Tasks.Task<PulsarInfo> GetPulsarSettingsAsync()
        {
            return base.Channel.GetPulsarSettingsAsync();
        }

        public void SetPulsarSettings(PulsarSettings PulsarSettings)
        {
            base.Channel.SetPulsarSettings(PulsarSettings);
        }

        public System.Threading.Tasks.Task SetPulsarSettingsAsync(PulsarSettings PulsarSettings)
        {
            return base.Channel.SetPulsarSettingsAsync(PulsarSettings);
        }

        public ExtOpType PulsarUpdate()
        {
            return base.Channel.PulsarUpdate();
        }

        public System.Threading.Tasks.Task<ExtOpType> PulsarUpdateAsync()
        {
            return base.Channel.PulsarUpdateAsync();
        }

        public ECUParam GetJuiceSettings()
        {
            return base.Channel.GetJuiceSettings();
        }

        public System.Threading.Tasks.Task<ECUParam> GetJuiceSettingsAsync()
        {
            return base.Channel.GetJuiceSettingsAsync();
        }

        public ExtOpType ResetJuiceSettings()
        {
            return base.Channel.ResetJuiceSettings();
        }

        public System.Threading.Tasks.Task<ExtOpType> ResetJuiceSettingsAsync()
        {
            return base.Channel.ResetJuiceSettingsAsync();
        }

        public Widget GetJuiceSettingInfo(AdjustParam Setting)
        {
            return base.Channel.GetJuiceSettingInfo(Setting);
        }

        public System.Threading.Tasks.Task<Widget> GetJuiceSettingInfoAsync(AdjustParam Setting)
        {
            return base.Channel.GetJuiceSettingInfoAsync(Setting);
        }

        public ExtOpType SetJuiceSetting(SetParam Setting)
        {
            return base.Channel.SetJuiceSetting(Setting);
        }

        public System.Threading.Tasks.Task<ExtOpType> SetJuiceSettingAsync(SetParam Setting)
        {
            return base.Channel.SetJuiceSettingAsync(Setting);
        }

        public void SetTimeouts(int timeoutMilliseconds)
        {
            ChannelFactory.Endpoint.Binding.ReceiveTimeout = new System.TimeSpan(0, 0, 0, 0, timeoutMilliseconds);
            ChannelFactory.Endpoint.Binding.SendTimeout = new System.TimeSpan(0, 0, 0, 0, timeoutMilliseconds);
        }
    }
}
