/*
 * Flag sets and identifiers describing datalog records, channels, run info, markers and encodings.
 */
namespace Pritatia.Efi.Datalog
{
	using System;
	
	/// <summary>
	/// Each flag is a separate bit, so values combine with bitwise OR.
	/// </summary>
	[Flags]
	public enum RecordFlags
	{
			None = 0,
			VariableLength = 1 << 0,
			Unique = 1 << 1,
			Notes = 1 << 2,
			BigEndian = 1 << 3,
			SourceAsUUID = 1 << 4
	};
	
	[Flags]
	public enum DatalogOpenFlags : uint
	{
		None = 0,
		Encoding = 1 << 0,
		Decoding = 1 << 1,
		Annotating = 1 << 2,
	};

	public enum RecordIds : ushort
	{
		Invalid = 0,
		/// <summary>
		/// Later members count up from here: Rtc is 0x8001, UserRtc 0x8002, through RunInfo at
		/// 0x800E.
		/// </summary>
		Notes = 0x8000,
		Rtc,
		UserRtc,
		RecordStats,
		Annotation,
		Blob,
		MonitorPacket,
		LegacyLogHeader,
		IcfHash,
		Calibration,
		PritatiaObject,
		Marker,
		Locale,
		LogSource,
		RunInfo,
	};

	[Flags]
	public enum ChannelFlags : uint
	{
		None = 0,
		PritatiaChannelOverride = 1 << 0,
	};

	/// <summary>
	/// Backed by short, so these flags must fit in 16 signed bits.
	/// </summary>
	[Flags]
	public enum RunInfoFlags : short
	{
		None = 0,
		LaneAsNumeric = 1 << 0,
		DriverAsNumeric = 1 << 1,
		LaneAsTrack = 1 << 2,
	};
	
	public enum MarkerTypes : ushort
	{
		Invalid = 0,
		Event,
		CalibrationChange,
		Time,
	};
	
	public enum RecordEncoding
	{
			/// <summary>
			/// Members count from zero: RleV2 is 1 and Compressed is 2.
			/// </summary>
			None = 0,
			RleV2,

			Compressed,
	};
}
