// Devices.Common.PidHelpers: named by the Lorsatix DAQ provider's usings; the PID helpers it calls
// (CreateSupportedPidRecord) stand on LorsatixPid.
namespace Devices.Common.PidHelpers
{
}
