// The service contract of the Cerberus handheld's SOAP interface (svcutil's output is not in the tree): every
// operation that the generated client vehicleInterfaceClient calls, in its sync and task forms.
using System.ServiceModel;
using Status = Cerberus.RemoteConnection.Status;

namespace Devices.Communication.Cerberus
{
    [ServiceContract(Namespace = "urn:vehicle")]
    [XmlSerializerFormat]
    public interface vehicleInterface
    {
        [OperationContract]
        Status GetStatus();

        [OperationContract]
        System.Threading.Tasks.Task<Status> GetStatusAsync();

        [OperationContract]
        ToolInfo GetToolInfo();

        [OperationContract]
        System.Threading.Tasks.Task<ToolInfo> GetToolInfoAsync();

        [OperationContract]
        AllVehicleInfo GetVehicleInfo();

        [OperationContract]
        System.Threading.Tasks.Task<AllVehicleInfo> GetVehicleInfoAsync();

        [OperationContract]
        string StartRemoteConnection(int Port);

        [OperationContract]
        System.Threading.Tasks.Task<string> StartRemoteConnectionAsync(int Port);

        [OperationContract]
        void Reboot(RebootTypeEnum Type);

        [OperationContract]
        System.Threading.Tasks.Task RebootAsync(RebootTypeEnum Type);

        [OperationContract]
        int Sleep();

        [OperationContract]
        System.Threading.Tasks.Task<int> SleepAsync();

        [OperationContract]
        int DemoMode();

        [OperationContract]
        System.Threading.Tasks.Task<int> DemoModeAsync();

        [OperationContract]
        int LockMSD();

        [OperationContract]
        System.Threading.Tasks.Task<int> LockMSDAsync();

        [OperationContract]
        int UnlockMSD();

        [OperationContract]
        System.Threading.Tasks.Task<int> UnlockMSDAsync();

        [OperationContract]
        AllCustomTune ListCustomTunes();

        [OperationContract]
        System.Threading.Tasks.Task<AllCustomTune> ListCustomTunesAsync();

        [OperationContract]
        void DeleteCustomTune(string Tune);

        [OperationContract]
        System.Threading.Tasks.Task DeleteCustomTuneAsync(string Tune);

        [OperationContract]
        ExtOpType VehicleReadUnknown();

        [OperationContract]
        System.Threading.Tasks.Task<ExtOpType> VehicleReadUnknownAsync();

        [OperationContract]
        VehicleSupport GetVehicleSupport();

        [OperationContract]
        System.Threading.Tasks.Task<VehicleSupport> GetVehicleSupportAsync();

        [OperationContract]
        VehicleTuneSelectResp VehicleTuneSelect([MessageParameter(Name = "VehicleTuneSelect")] VehicleTuneSelect VehicleTuneSelect1);

        [OperationContract]
        System.Threading.Tasks.Task<VehicleTuneSelectResp> VehicleTuneSelectAsync(VehicleTuneSelect VehicleTuneSelect);

        [OperationContract]
        ExtOpType VehicleReadPrep();

        [OperationContract]
        System.Threading.Tasks.Task<ExtOpType> VehicleReadPrepAsync();

        [OperationContract]
        ExtOpType VehicleWrite();

        [OperationContract]
        System.Threading.Tasks.Task<ExtOpType> VehicleWriteAsync();

        [OperationContract]
        ExtOpType VehicleRestore(VehicleRestoreRequest Restore);

        [OperationContract]
        System.Threading.Tasks.Task<ExtOpType> VehicleRestoreAsync(VehicleRestoreRequest Restore);

        [OperationContract]
        VehicleParam GetVehicleParam();

        [OperationContract]
        System.Threading.Tasks.Task<VehicleParam> GetVehicleParamAsync();

        [OperationContract]
        VehicleParam GetVehicleQA();

        [OperationContract]
        System.Threading.Tasks.Task<VehicleParam> GetVehicleQAAsync();

        [OperationContract]
        Widget AdjustParameter(AdjustParam ECU);

        [OperationContract]
        System.Threading.Tasks.Task<Widget> AdjustParameterAsync(AdjustParam ECU);

        [OperationContract]
        ExtOpType SetParameter(SetParam Set);

        [OperationContract]
        System.Threading.Tasks.Task<ExtOpType> SetParameterAsync(SetParam Set);

        [OperationContract]
        ExtOpType ResetParameter(ResetParam ECU);

        [OperationContract]
        System.Threading.Tasks.Task<ExtOpType> ResetParameterAsync(ResetParam ECU);

        [OperationContract]
        VehicleDtc GetDtc();

        [OperationContract]
        System.Threading.Tasks.Task<VehicleDtc> GetDtcAsync();

        [OperationContract]
        void ClearDtc();

        [OperationContract]
        System.Threading.Tasks.Task ClearDtcAsync();

        [OperationContract]
        VehiclePids GetFullPidList();

        [OperationContract]
        System.Threading.Tasks.Task<VehiclePids> GetFullPidListAsync();

        [OperationContract]
        VehiclePids GetLoggingPidList();

        [OperationContract]
        System.Threading.Tasks.Task<VehiclePids> GetLoggingPidListAsync();

        [OperationContract]
        VehiclePids GetDiagnosticPidList(PidListTypeEnum listType);

        [OperationContract]
        System.Threading.Tasks.Task<VehiclePids> GetDiagnosticPidListAsync(PidListTypeEnum listType);

        [OperationContract]
        PidLists GetPidLists();

        [OperationContract]
        System.Threading.Tasks.Task<PidLists> GetPidListsAsync();

        [OperationContract]
        void SetLoggingPidList(VehiclePids VehiclePids);

        [OperationContract]
        System.Threading.Tasks.Task SetLoggingPidListAsync(VehiclePids VehiclePids);

        [OperationContract]
        void ResetDefaultPidList();

        [OperationContract]
        System.Threading.Tasks.Task ResetDefaultPidListAsync();

        [OperationContract]
        CheckPidSupportResponse CheckPidSupport(CheckPidSupportRequest request);

        [OperationContract]
        System.Threading.Tasks.Task<CheckPidSupportResponse> CheckPidSupportAsync(CheckPidSupportRequest request);

        [OperationContract]
        int PidValueReset(PidValueReset Pids);

        [OperationContract]
        System.Threading.Tasks.Task<int> PidValueResetAsync(PidValueReset Pids);

        [OperationContract]
        int SetSensorQuickAdjust(SetSensorQuickAdjust QA);

        [OperationContract]
        System.Threading.Tasks.Task<int> SetSensorQuickAdjustAsync(SetSensorQuickAdjust QA);

        [OperationContract]
        AllMarriedVIN ListMarriedVINs();

        [OperationContract]
        System.Threading.Tasks.Task<AllMarriedVIN> ListMarriedVINsAsync();

        [OperationContract]
        ProtectedFunctionResponse ProtectedFunction(ProtectedFunctionRequest Request);

        [OperationContract]
        System.Threading.Tasks.Task<ProtectedFunctionResponse> ProtectedFunctionAsync(ProtectedFunctionRequest Request);

        [OperationContract]
        PidSupport GetAnalogConfig();

        [OperationContract]
        System.Threading.Tasks.Task<PidSupport> GetAnalogConfigAsync();

        [OperationContract]
        void SetAnalogConfig(PidSupport VehicleAnalogs);

        [OperationContract]
        System.Threading.Tasks.Task SetAnalogConfigAsync(PidSupport VehicleAnalogs);

        [OperationContract]
        void ResetDefaultAnalogConfig();

        [OperationContract]
        System.Threading.Tasks.Task ResetDefaultAnalogConfigAsync();

        [OperationContract]
        int StartLog();

        [OperationContract]
        System.Threading.Tasks.Task<int> StartLogAsync();

        [OperationContract]
        void StartRemoteLog();

        [OperationContract]
        System.Threading.Tasks.Task StartRemoteLogAsync();

        [OperationContract]
        void StopLog(bool Save);

        [OperationContract]
        System.Threading.Tasks.Task StopLogAsync(bool Save);

        [OperationContract]
        void StopRemoteLog();

        [OperationContract]
        System.Threading.Tasks.Task StopRemoteLogAsync();

        [OperationContract]
        string RecordLog();

        [OperationContract]
        System.Threading.Tasks.Task<string> RecordLogAsync();

        [OperationContract]
        SaveLogResponse SaveLog(SaveLogRequest request);

        [OperationContract]
        System.Threading.Tasks.Task<SaveLogResponse> SaveLogAsync(SaveLogRequest request);

        [OperationContract]
        DisplayVehicle UpdateLog();

        [OperationContract]
        System.Threading.Tasks.Task<DisplayVehicle> UpdateLogAsync();

        [OperationContract]
        void RestartLog();

        [OperationContract]
        System.Threading.Tasks.Task RestartLogAsync();

        [OperationContract]
        ExtOpQuery GetExtOpStatus(string ID);

        [OperationContract]
        System.Threading.Tasks.Task<ExtOpQuery> GetExtOpStatusAsync(string ID);

        [OperationContract]
        void ExtOpStart(ExtOpStart request);

        [OperationContract]
        System.Threading.Tasks.Task ExtOpStartAsync(ExtOpStart request);

        [OperationContract]
        void ExtOpRelease(ExtOpRelease request);

        [OperationContract]
        System.Threading.Tasks.Task ExtOpReleaseAsync(ExtOpRelease request);

        [OperationContract]
        ExtOpType VehicleExecUnitTest();

        [OperationContract]
        System.Threading.Tasks.Task<ExtOpType> VehicleExecUnitTestAsync();

        [OperationContract]
        bool ExitApplication(ExtOpRequest Op);

        [OperationContract]
        System.Threading.Tasks.Task<bool> ExitApplicationAsync(ExtOpRequest Op);

        [OperationContract]
        bool GetVehLock();

        [OperationContract]
        System.Threading.Tasks.Task<bool> GetVehLockAsync();

        [OperationContract]
        bool ClearVehLock();

        [OperationContract]
        System.Threading.Tasks.Task<bool> ClearVehLockAsync();

        [OperationContract]
        void ImportTune(ImportTune request);

        [OperationContract]
        System.Threading.Tasks.Task ImportTuneAsync(ImportTune request);

        [OperationContract]
        void ImportItf(ImportItf request);

        [OperationContract]
        System.Threading.Tasks.Task ImportItfAsync(ImportItf request);

        [OperationContract]
        void SetEmailAddress(SetEmailAddress request);

        [OperationContract]
        System.Threading.Tasks.Task SetEmailAddressAsync(SetEmailAddress request);

        [OperationContract]
        void SetVehicleWeight(float Weight);

        [OperationContract]
        System.Threading.Tasks.Task SetVehicleWeightAsync(float Weight);

        [OperationContract]
        void SetVehicleTireSize(float TireSize);

        [OperationContract]
        System.Threading.Tasks.Task SetVehicleTireSizeAsync(float TireSize);

        [OperationContract]
        int GetCameraDelay();

        [OperationContract]
        System.Threading.Tasks.Task<int> GetCameraDelayAsync();

        [OperationContract]
        void SetCameraDelay(int Delay);

        [OperationContract]
        System.Threading.Tasks.Task SetCameraDelayAsync(int Delay);

        [OperationContract]
        DiagnosticFunctionStatus GetDiagnosticFunctionsStatus();

        [OperationContract]
        System.Threading.Tasks.Task<DiagnosticFunctionStatus> GetDiagnosticFunctionsStatusAsync();

        [OperationContract]
        void StartMobileRegen();

        [OperationContract]
        System.Threading.Tasks.Task StartMobileRegenAsync();

        [OperationContract]
        void StartRegen();

        [OperationContract]
        System.Threading.Tasks.Task StartRegenAsync();

        [OperationContract]
        void StopRegen();

        [OperationContract]
        System.Threading.Tasks.Task StopRegenAsync();

        [OperationContract]
        int GetPowerLevel();

        [OperationContract]
        System.Threading.Tasks.Task<int> GetPowerLevelAsync();

        [OperationContract]
        int IncrementPowerLevel(bool Increment);

        [OperationContract]
        System.Threading.Tasks.Task<int> IncrementPowerLevelAsync(bool Increment);

        [OperationContract]
        int SetPowerLevel(int Level);

        [OperationContract]
        System.Threading.Tasks.Task<int> SetPowerLevelAsync(int Level);

        [OperationContract]
        AuthCodeList GetAuthCodes();

        [OperationContract]
        System.Threading.Tasks.Task<AuthCodeList> GetAuthCodesAsync();

        [OperationContract]
        void SetAuthCodes(AuthCodeList AuthCodes);

        [OperationContract]
        System.Threading.Tasks.Task SetAuthCodesAsync(AuthCodeList AuthCodes);

        [OperationContract]
        int ShowCamera();

        [OperationContract]
        System.Threading.Tasks.Task<int> ShowCameraAsync();

        [OperationContract]
        int HideCamera();

        [OperationContract]
        System.Threading.Tasks.Task<int> HideCameraAsync();

        [OperationContract]
        Revisions GetRev();

        [OperationContract]
        System.Threading.Tasks.Task<Revisions> GetRevAsync();

        [OperationContract]
        DeviceList GetAllEASModules();

        [OperationContract]
        System.Threading.Tasks.Task<DeviceList> GetAllEASModulesAsync();

        [OperationContract]
        DeviceList GetNewEASModules();

        [OperationContract]
        System.Threading.Tasks.Task<DeviceList> GetNewEASModulesAsync();

        [OperationContract]
        EASPid UpdateEASPid(EASPid UpdatePid);

        [OperationContract]
        System.Threading.Tasks.Task<EASPid> UpdateEASPidAsync(EASPid UpdatePid);

        [OperationContract]
        MapSetList GetEASMapSets();

        [OperationContract]
        System.Threading.Tasks.Task<MapSetList> GetEASMapSetsAsync();

        [OperationContract]
        EASPid ResetEASPid(ResetPidRequest ResetPid);

        [OperationContract]
        System.Threading.Tasks.Task<EASPid> ResetEASPidAsync(ResetPidRequest ResetPid);

        [OperationContract]
        int ResetEASAll();

        [OperationContract]
        System.Threading.Tasks.Task<int> ResetEASAllAsync();

        [OperationContract]
        bool PowerSwitchToggle(PowerSwitchToggle Pid);

        [OperationContract]
        System.Threading.Tasks.Task<bool> PowerSwitchToggleAsync(PowerSwitchToggle Pid);

        [OperationContract]
        void TurboTimerDisable(TurboTimerDisable Pid);

        [OperationContract]
        System.Threading.Tasks.Task TurboTimerDisableAsync(TurboTimerDisable Pid);

        [OperationContract]
        TurboTimerEGTList GetTurboTimerEGT();

        [OperationContract]
        System.Threading.Tasks.Task<TurboTimerEGTList> GetTurboTimerEGTAsync();

        [OperationContract]
        void SetTurboTimerEGT(TurboTimerEGTSelect Pid);

        [OperationContract]
        System.Threading.Tasks.Task SetTurboTimerEGTAsync(TurboTimerEGTSelect Pid);

        [OperationContract]
        FileList GetDebugFileList();

        [OperationContract]
        System.Threading.Tasks.Task<FileList> GetDebugFileListAsync();

        [OperationContract]
        void SetupLiveDataPids(VehiclePids VehiclePids);

        [OperationContract]
        System.Threading.Tasks.Task SetupLiveDataPidsAsync(VehiclePids VehiclePids);

        [OperationContract]
        PulsarInfo GetPulsarSettings();

        [OperationContract]
        System.Threading.Tasks.Task<PulsarInfo> GetPulsarSettingsAsync();

        [OperationContract]
        void SetPulsarSettings(PulsarSettings PulsarSettings);

        [OperationContract]
        System.Threading.Tasks.Task SetPulsarSettingsAsync(PulsarSettings PulsarSettings);

        [OperationContract]
        ExtOpType PulsarUpdate();

        [OperationContract]
        System.Threading.Tasks.Task<ExtOpType> PulsarUpdateAsync();

        [OperationContract]
        ECUParam GetJuiceSettings();

        [OperationContract]
        System.Threading.Tasks.Task<ECUParam> GetJuiceSettingsAsync();

        [OperationContract]
        ExtOpType ResetJuiceSettings();

        [OperationContract]
        System.Threading.Tasks.Task<ExtOpType> ResetJuiceSettingsAsync();

        [OperationContract]
        Widget GetJuiceSettingInfo(AdjustParam Setting);

        [OperationContract]
        System.Threading.Tasks.Task<Widget> GetJuiceSettingInfoAsync(AdjustParam Setting);

        [OperationContract]
        ExtOpType SetJuiceSetting(SetParam Setting);

        [OperationContract]
        System.Threading.Tasks.Task<ExtOpType> SetJuiceSettingAsync(SetParam Setting);
    }
}
