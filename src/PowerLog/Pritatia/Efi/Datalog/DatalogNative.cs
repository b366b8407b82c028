/*
 * Declares the interfaces for reading and writing version 2 datalogs. A datalog hands out records,
 * a record hands out its channels and source details, and the two structs mirror native memory
 * layouts for interop. Pointers cross as IntPtr, and the structs marshal strings as ANSI.
 */
namespace Pritatia.Efi.Datalog
{
	using System;
	
	#region Base Interface
	
	public interface IApiV2
	{
		System.Version Version { get; }
		int LastErrorCode { get; }
	}

	#endregion

	#region Channel

	public interface IChannelApiV2
	{
		uint Id { get; }
		uint GetDataType(ref uint bytes_required, ref uint flags);
		IntPtr GetNotesList(IntPtr ch);
		float Min { set; }
		float Max { set; }
		int AddChannelString(StringIds stringId, string str);
	}

	#endregion

	#region Datalog API

	public interface IDatalogApiV2
	{
		void Close();
		void Read(ref ReadDescriptor rd);
		int RecordCount();
		IRecordApiV2 GetRecord(ushort id);
		System.Version Version { get; }
		UInt64 Date { get; }
		UInt64 Size { get; }
		int Update(RecordIds record_id, byte[] buffer, UInt32 buff_len);
		int Write(RecordIds record_id, byte[] buffer, UInt32 buff_len);
		int WriteStamped(ushort ms_offset, RecordIds record_id, byte[] buffer, UInt32 buff_len);
		IRecordApiV2 AddRecordType(RecordIds record_id, ushort record_length, RecordFlags flags);
		int AddNote(UInt16 record_id, StringIds str_id, string note);
		void Flush();
		int Annotate(ushort record_id, ushort channel_id, UInt64 rtc, byte[] buffer, ushort buff_len);
	}

	#endregion

	#region Record API

	public interface IRecordApiV2
	{
		UInt32 Length { get; }
		UInt32 GetSource(ref UInt32 product, ref UInt64 serial, ref UInt32 version);
		System.Version GetSourceVersion(ref UInt16 httversion);
		IChannelApiV2[] Channel { get; }
		RecordEncoding Encoding { get; set; }
		int AddRecordSource(UInt32 product, UInt64 serial, UInt32 version);
		int AddRecordSourceVersion(UInt16 major, UInt16 minor, UInt16 build, UInt16 revision, UInt16 httversion);
		IChannelApiV2 AddChannel(UInt32 channel_id, UInt32 channel_data_size, Pritatia.Efi.Sdk.CoreTypes channel_data_type, UInt32 flags);
	}
	
	#endregion

	#region Misc
	
	/// <summary>
	/// Sequential layout with Pack = 8 puts record_id at 0, next_record_id at 2, buffer_length at
	/// 4, flags at 8, reserved at 10, percent_read at 11, then four padding bytes, ms_rtc at 16 and
	/// target_buffer at 24. Reordering fields changes the offsets native code sees.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Ansi, Pack = 8)]
	public struct ReadDescriptor
	{
		public UInt16 record_id;
		public UInt16 next_record_id;
		public UInt32 buffer_length;
		public UInt16 flags;
		public byte reserved;
		public byte percent_read;
		public UInt64 ms_rtc;
		public IntPtr target_buffer;
	}

	/// <summary>
	/// With Pack = 8, string_id sits at 0, length at 4 and the two pointers follow from 8. Pointer
	/// size follows the process bitness, 4 or 8 bytes, so the total size differs between 32-bit and
	/// 64-bit.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Ansi, Pack = 8)]
	public struct StringList
	{
		public UInt32 string_id;
		public UInt32 length;
		public IntPtr buffer;
		public IntPtr next;
	}
	
	#endregion
}
