/*
 * Declares an RPC device session: vehicle and tool information, PID support checks and streaming,
 * file listing and transfer, diagnostics, CRCs and bus packet writes. Every call returns a Task
 * except StartStreamingPidData, which returns an observable of data messages.
 */
namespace Devices.Communication.Lorsatix.Interfaces
{
	using global::Devices.Common.Interfaces.Devices;
	using global::Devices.Common.Interfaces.Protocol;
	using Lorsatix.Toolkit;
	using LorsatixRpcResponse = Lorsatix.Toolkit.LorsatixRpcResponse;
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	public interface ILorsatixRpcSession : IDaqDeviceSession
	{
		LorsatixRpcResponse.ToolInfo ToolInfo { get; }

		LorsatixRpcResponse.VehicleInfo CachedVehicleInfo { get; }

		Task<LorsatixRpcResponse.VehicleInfo> GetVehicleInfo();

		/// <summary>
		/// Takes the PID addresses to check and returns a sequence of uint values.
		/// </summary>
		Task<IEnumerable<uint>> CheckPidSupport(IEnumerable<uint> pidAddresses);

		/// <summary>
		/// Starts continuous PID streaming
		/// </summary>
		/// <returns>The data stream after starting</returns>
		IObservable<IDataMessage> StartStreamingPidData(IEnumerable<(uint pidAddress, byte pidSize)> pidAddressesAndSizes);

		Task<XmlRpcContext> BusWritePacket(string packetName, string hexString);

		Task<XmlRpcContext> DeleteFileExt(string filePath);

		Task<string> GetAnalogConfig();

		Task<uint> GetCrc(string filePath);

		Task<string> GetDiagnostics();

		/// <summary>
		/// fileFilter is optional and defaults to an empty string.
		/// </summary>
		Task<string> GetFileList(string startDirectory, string fileFilter = "");

		/// <summary>
		/// progressCallback is optional and defaults to null; it takes an int.
		/// </summary>
		Task<string> GetLogData(string filePath, Action<int> progressCallback = default);

		Task<bool> GetStatus();

		Task<string> QueryInterface(string name);

		Task<byte[]> ReadFile(string filePath, Action<int> progressCallback = default);

		/// <summary>
		/// The Ext variants return an XmlRpcContext, where ReadFile returns bytes and WriteFile a
		/// bool.
		/// </summary>
		Task<XmlRpcContext> ReadFileExt(string filePath, Action<int> progressCallback = default);

		Task<bool> WriteFile(string filePath, byte[] fileData, Action<int> progressCallback = default);

		Task<XmlRpcContext> WriteFileExt(string filePath, byte[] fileData, Action<int> progressCallback = default);

		Task<XmlRpcContext> StartCanDiagnosticSession();

		Task<XmlRpcContext> StartSciDiagnosticSession();
	}
}
