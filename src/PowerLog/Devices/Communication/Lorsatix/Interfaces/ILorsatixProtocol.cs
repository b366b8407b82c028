/*
 * Adds device details and an RPC-mode flag to the general DAQ device protocol contract.
 */
namespace Devices.Communication.Lorsatix.Interfaces
{
	using global::Devices.Common.Interfaces.Protocol;
	using Lorsatix.Devices;

	public interface ILorsatixProtocol : IDaqDeviceProtocol
	{
		LorsatixDeviceDetails DeviceDetails { get; }

		bool IsInRpcMode { get; }
	}
}
