/*
 * Holds protocol constants: device type codes, address masks and flag bits for PID, DMR and analog
 * addresses, and one-byte command codes paired by name with their response bytes.
 */
namespace Devices.Communication.Lorsatix.Protocol
{
	using System.Diagnostics.CodeAnalysis;

	[SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1121:UseBuiltInTypeAlias", Justification = "They are enums, what else would the type be?")]
	public static class Enums
	{
		public const int LORSATIX = 0x8000;
		public const int LORSATIX_XmlRpc = 0x8001;

		public const uint NullParam = 0xffffffff;                                         // No parameter

		public const uint DmrFlag = 0x80000000;
		public const uint AnalogFlag = 0x40000000;
		public const uint SpareFlags = 0x30000000;
		public const ulong Sensor_Serial_Number = 0xFFFFFFFF00000000;
		public const uint DMR_24_Bit_Address = 0x00ffffff;
		public const uint DMR_32_Bit_Address = 0x40ffffff;
		public const uint PID_16_Bit_Address = 0x0000ffff;
		public const ulong SENSOR_PID_Bit_Address = 0xFFFFFFFF;
		/// <summary>
		/// Covers the top four bits, the union of the flags: 0x80000000 | 0x40000000 | 0x30000000 =
		/// 0xF0000000.
		/// </summary>
		public const uint FlagMask = 0xF0000000;

		public enum CommandNumbers : byte
		{
			/// <summary>
			/// Matches XModem.FREEDOM_BAUD_CHECK, and ResponseNumbers.BaudCheck matches
			/// FREEDOM_BAUD_CHECK_RESPONSE.
			/// </summary>
			BaudCheck = 0x5a,
			EnterRpcMode = 0x5e,
			EnterBinaryMode = 0x11,
			ExitBinaryMode = 0x44,
		}

		public enum ResponseNumbers : byte
		{
			BaudCheck = 0x47,
			EnterRpcMode = 0x48,
			/// <summary>
			/// A second possible reply to EnterRpcMode, alongside 0x48.
			/// </summary>
			EnterRpcModeDenied = 0xa1,
			EnterBinaryMode = 0xee,
			ExitBinaryMode = 0xBB,
		}
	}
}
