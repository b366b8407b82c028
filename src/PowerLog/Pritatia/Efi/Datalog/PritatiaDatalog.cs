/*
 * Declares two sets of P/Invoke bindings to a native datalog library through `hdl_` exports with
 * the Cdecl calling convention. One set loads PritatiaDatalog.dll and the other loads
 * PritatiaDatalog32.dll; they differ only in that library name. Open returns a log handle.
 * GetRecord or AddRecordType turn that log handle into a record handle, and GetChannel or
 * AddChannel turn a record handle into a channel handle. Each lower-level call takes the handle
 * produced one level above it, and Close takes the log handle. ApiVersion reads the loaded
 * library's version triple into a System.Version.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Pritatia.Efi.Datalog;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Datalog
{
	public class PritatiaDatalogAPI
	{
		/// <summary>
		/// Every DllImport in this class resolves its entry point against this name on first call,
		/// so changing it redirects all bindings below at once.
		/// </summary>
		public const string DLLNAME = "PritatiaDatalog.dll";
		#region Imports
		/// <summary>
		/// The version parts come back through the three ref arguments; the IntPtr result is not
		/// read by ApiVersion.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "hdl_api_version", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr GetApiVersion(ref byte major, ref byte minor, ref ushort build);
		/// <summary>
		/// The same native export is also declared below as GetErrorCode with a log handle argument
		/// and an int result; the two managed signatures are independent declarations of one entry
		/// point.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "hdl_get_errno", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint LastError();
		/// <summary>
		/// The path is marshalled as a null-terminated ANSI string, and the flags enum is passed as
		/// a 32-bit unsigned value. The returned IntPtr is the log handle that most calls below
		/// take as their first argument.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "hdl_open", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr Open([MarshalAs(UnmanagedType.LPStr)] string path, [MarshalAs(UnmanagedType.U4)] DatalogOpenFlags flags);
		/// <summary>
		/// Reads the format version of an opened log into the ref arguments, in the same major,
		/// minor and build layout that GetApiVersion uses.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "hdl_log_version", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr GetLogVersion(IntPtr log, ref byte major, ref byte minor, ref ushort build);
		[DllImport(DLLNAME, EntryPoint = "hdl_close", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint Close(IntPtr log);
		[DllImport(DLLNAME, EntryPoint = "hdl_read", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint Read(IntPtr log, ref ReadDescriptor rd);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_record_count", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint RecordCount(IntPtr log, ref uint rc);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_record_ids", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint RecordIds(IntPtr log, IntPtr recs, ref uint count);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_record", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr GetRecord(IntPtr log, ushort id);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_record_length", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetRecordLength(IntPtr rec);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_record_disposition", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetRecordDisposition(IntPtr rec, ref uint encoding, ref uint flags);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_channel_count", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetChannelCount(IntPtr rec);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_source", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetSource(IntPtr rec, ref uint product, ref ulong serial, ref uint version, ref ushort httversion);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_source_as_uuid", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetSource(IntPtr rec, IntPtr uuid, uint buffer_length);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_channel", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr GetChannel(IntPtr rec, uint index);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_pritatia_id", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetChannelId(IntPtr ch);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_data_type", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetDataType(IntPtr ch, ref uint bytes_required, ref uint flags);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_range", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetRange(IntPtr ch, ref float min, ref float max);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_channel_notes", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr GetNotesList(IntPtr ch);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_errno", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int GetErrorCode(IntPtr log);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_date", CallingConvention = CallingConvention.Cdecl)]
		internal static extern ulong GetDate(IntPtr log);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_zerotime_offset", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetZeroTimeOffset(IntPtr log);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_size", CallingConvention = CallingConvention.Cdecl)]
		internal static extern ulong GetSize(IntPtr log);
		[DllImport(DLLNAME, EntryPoint = "hdl_update", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint Update(IntPtr log, [MarshalAs(UnmanagedType.U2)] RecordIds record_id, byte[] buffer, uint buff_len);
		[DllImport(DLLNAME, EntryPoint = "hdl_write", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Write(IntPtr log, [MarshalAs(UnmanagedType.U2)] RecordIds record_id, byte[] buffer, uint buff_len);
		[DllImport(DLLNAME, EntryPoint = "hdl_write_user_stamped", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int WriteStamped(IntPtr log, ushort ms_offset, [MarshalAs(UnmanagedType.U2)] RecordIds record_id, byte[] buffer, uint buff_len);
		[DllImport(DLLNAME, EntryPoint = "hdl_write_time_append", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int WriteAppend(IntPtr log, [MarshalAs(UnmanagedType.U2)] RecordIds record_id, byte[] buffer, uint buff_len);
		[DllImport(DLLNAME, EntryPoint = "hdl_add_record_type", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr AddRecordType(
			IntPtr log,
			[MarshalAs(UnmanagedType.U2)] RecordIds record_id,
			ushort record_length,
			[MarshalAs(UnmanagedType.U4)] RecordFlags flags
		);
		[DllImport(DLLNAME, EntryPoint = "hdl_add_record_encoding", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AddRecordEncoding(IntPtr rec, [MarshalAs(UnmanagedType.U4)] RecordEncoding encoding);
		/// <summary>
		/// The field-based source overload takes the same four values that the field-based
		/// GetSource returns.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "hdl_add_record_source", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AddRecordSource(IntPtr rec,
			uint product, ulong serial, uint version, ushort httversion);
		[DllImport(DLLNAME, EntryPoint = "hdl_add_record_source_as_uuid", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AddRecordSource(IntPtr rec, byte[] uuid);
		[DllImport(DLLNAME, EntryPoint = "hdl_add_channel", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr AddChannel(
			IntPtr rec,
			uint channel_id,
			uint channel_data_size,
			[MarshalAs(UnmanagedType.U4)] CoreTypes channel_data_type,
			uint flags);
		[DllImport(DLLNAME, EntryPoint = "hdl_add_range", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AddRange(IntPtr channel, float min, float max);
		[DllImport(DLLNAME, EntryPoint = "hdl_add_channel_string", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AddChannelString(IntPtr channel, uint string_id, [MarshalAs(UnmanagedType.LPStr)] string str);
		/// <summary>
		/// AddNote takes the log handle and a plain ushort record id instead of RecordIds.
		/// StringIds has no MarshalAs, so it is marshalled as its underlying enum type.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "hdl_add_note", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AddNote(IntPtr log, ushort record_id, StringIds str_id, [MarshalAs(UnmanagedType.LPStr)] string note);
		[DllImport(DLLNAME, EntryPoint = "hdl_flush", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Flush(IntPtr log);
		/// <summary>
		/// buff_len is a ushort here, unlike the uint lengths of the write calls, so an annotation
		/// buffer cannot exceed 65535 bytes.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "hdl_annotate", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Annotate(IntPtr log, ushort record_id, ushort channel_id, UInt64 rtc,
			byte[] buffer, ushort buff_len);
		[DllImport(DLLNAME, EntryPoint = "hdl_truncate_start", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int TruncateStart(IntPtr log, ulong start_time);
		[DllImport(DLLNAME, EntryPoint = "hdl_truncate_end", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int TruncateEnd(IntPtr log, ulong end_time);
		[DllImport(DLLNAME, EntryPoint = "hdl_cut", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Cut(IntPtr log, ulong start_time, ulong end_time);
		[DllImport(DLLNAME, EntryPoint = "hdl_set_zerotime_offset", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int SetZeroTimeOffset(IntPtr log, uint offset);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_duration", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int GetDuration(IntPtr log, ref ulong start_time, ref ulong end_time);
		[DllImport(DLLNAME, EntryPoint = "hdl_correct_eof", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int CorrectEof(IntPtr log);
		#endregion Imports

		/// <summary>
		/// The native library is queried on every read, and nothing is cached. The locals start at
		/// zero, so if the call writes nothing the result is 0.0.0. For example, major 2, minor 5
		/// and build 300 give Version 2.5.300, with Revision left undefined by the three-argument
		/// constructor.
		/// </summary>
		public static Version ApiVersion
		{
			get
			{
				byte major = 0;
				byte minor = 0;
				ushort build = 0;
				// The IntPtr returned by GetApiVersion is discarded; only the ref-filled parts are
				// used.
				GetApiVersion(ref major, ref minor, ref build);
				return new Version(major, minor, build);
			}
		}
	}

	/// <summary>
	/// Mirrors PritatiaDatalogAPI export for export. Each class carries its own DllImport
	/// declarations, so any signature change must be made in both to keep them consistent.
	/// </summary>
	public class PritatiaDatalogAPI32
	{
		/// <summary>
		/// The only difference from PritatiaDatalogAPI: these bindings load PritatiaDatalog32.dll.
		/// </summary>
		public const string DLLNAME = "PritatiaDatalog32.dll";
		#region Imports
		[DllImport(DLLNAME, EntryPoint = "hdl_api_version", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr GetApiVersion(ref byte major, ref byte minor, ref ushort build);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_errno", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint LastError();
		/// <summary>
		/// Handles returned by this Open come from PritatiaDatalog32.dll, and the other calls in
		/// this class pass them back to that same library.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "hdl_open", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr Open([MarshalAs(UnmanagedType.LPStr)] string path, [MarshalAs(UnmanagedType.U4)] DatalogOpenFlags flags);
		[DllImport(DLLNAME, EntryPoint = "hdl_log_version", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr GetLogVersion(IntPtr log, ref byte major, ref byte minor, ref ushort build);
		[DllImport(DLLNAME, EntryPoint = "hdl_close", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint Close(IntPtr log);
		[DllImport(DLLNAME, EntryPoint = "hdl_read", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint Read(IntPtr log, ref ReadDescriptor rd);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_record_count", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint RecordCount(IntPtr log, ref uint rc);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_record_ids", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint RecordIds(IntPtr log, IntPtr recs, ref uint count);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_record", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr GetRecord(IntPtr log, ushort id);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_record_length", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetRecordLength(IntPtr rec);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_record_disposition", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetRecordDisposition(IntPtr rec, ref uint encoding, ref uint flags);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_channel_count", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetChannelCount(IntPtr rec);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_source", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetSource(IntPtr rec, ref uint product, ref ulong serial, ref uint version, ref ushort httversion);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_source_as_uuid", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetSource(IntPtr rec, IntPtr uuid, uint buffer_length);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_channel", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr GetChannel(IntPtr rec, uint index);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_pritatia_id", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetChannelId(IntPtr ch);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_data_type", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetDataType(IntPtr ch, ref uint bytes_required, ref uint flags);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_range", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetRange(IntPtr ch, ref float min, ref float max);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_channel_notes", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr GetNotesList(IntPtr ch);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_errno", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int GetErrorCode(IntPtr log);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_date", CallingConvention = CallingConvention.Cdecl)]
		internal static extern ulong GetDate(IntPtr log);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_zerotime_offset", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint GetZeroTimeOffset(IntPtr log);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_size", CallingConvention = CallingConvention.Cdecl)]
		internal static extern ulong GetSize(IntPtr log);
		[DllImport(DLLNAME, EntryPoint = "hdl_update", CallingConvention = CallingConvention.Cdecl)]
		internal static extern uint Update(IntPtr log, [MarshalAs(UnmanagedType.U2)] RecordIds record_id, byte[] buffer, uint buff_len);
		[DllImport(DLLNAME, EntryPoint = "hdl_write", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Write(IntPtr log, [MarshalAs(UnmanagedType.U2)] RecordIds record_id, byte[] buffer, uint buff_len);
		[DllImport(DLLNAME, EntryPoint = "hdl_write_user_stamped", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int WriteStamped(IntPtr log, ushort ms_offset, [MarshalAs(UnmanagedType.U2)] RecordIds record_id, byte[] buffer, uint buff_len);
		[DllImport(DLLNAME, EntryPoint = "hdl_write_time_append", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int WriteAppend(IntPtr log, [MarshalAs(UnmanagedType.U2)] RecordIds record_id, byte[] buffer, uint buff_len);
		[DllImport(DLLNAME, EntryPoint = "hdl_add_record_type", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr AddRecordType(
			IntPtr log,
			[MarshalAs(UnmanagedType.U2)] RecordIds record_id,
			ushort record_length,
			[MarshalAs(UnmanagedType.U4)] RecordFlags flags
		);
		[DllImport(DLLNAME, EntryPoint = "hdl_add_record_encoding", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AddRecordEncoding(IntPtr rec, [MarshalAs(UnmanagedType.U4)] RecordEncoding encoding);
		[DllImport(DLLNAME, EntryPoint = "hdl_add_record_source", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AddRecordSource(IntPtr rec,
			uint product, ulong serial, uint version, ushort httversion);
		[DllImport(DLLNAME, EntryPoint = "hdl_add_record_source_as_uuid", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AddRecordSource(IntPtr rec, byte[] uuid);
		[DllImport(DLLNAME, EntryPoint = "hdl_add_channel", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr AddChannel(
			IntPtr rec,
			uint channel_id,
			uint channel_data_size,
			[MarshalAs(UnmanagedType.U4)] CoreTypes channel_data_type,
			uint flags);
		[DllImport(DLLNAME, EntryPoint = "hdl_add_range", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AddRange(IntPtr channel, float min, float max);
		[DllImport(DLLNAME, EntryPoint = "hdl_add_channel_string", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AddChannelString(IntPtr channel, uint string_id, [MarshalAs(UnmanagedType.LPStr)] string str);
		[DllImport(DLLNAME, EntryPoint = "hdl_add_note", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AddNote(IntPtr log, ushort record_id, StringIds str_id, [MarshalAs(UnmanagedType.LPStr)] string note);
		[DllImport(DLLNAME, EntryPoint = "hdl_flush", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Flush(IntPtr log);
		[DllImport(DLLNAME, EntryPoint = "hdl_annotate", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Annotate(IntPtr log, ushort record_id, ushort channel_id, UInt64 rtc,
			byte[] buffer, ushort buff_len);
		[DllImport(DLLNAME, EntryPoint = "hdl_truncate_start", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int TruncateStart(IntPtr log, ulong start_time);
		[DllImport(DLLNAME, EntryPoint = "hdl_truncate_end", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int TruncateEnd(IntPtr log, ulong end_time);
		[DllImport(DLLNAME, EntryPoint = "hdl_cut", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Cut(IntPtr log, ulong start_time, ulong end_time);
		[DllImport(DLLNAME, EntryPoint = "hdl_set_zerotime_offset", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int SetZeroTimeOffset(IntPtr log, uint offset);
		[DllImport(DLLNAME, EntryPoint = "hdl_get_duration", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int GetDuration(IntPtr log, ref ulong start_time, ref ulong end_time);
		[DllImport(DLLNAME, EntryPoint = "hdl_correct_eof", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int CorrectEof(IntPtr log);
		#endregion Imports

		/// <summary>
		/// Reports the version of PritatiaDatalog32.dll, using the same zero-initialised ref triple
		/// as PritatiaDatalogAPI.ApiVersion.
		/// </summary>
		public static Version ApiVersion
		{
			get
			{
				byte major = 0;
				byte minor = 0;
				ushort build = 0;
				GetApiVersion(ref major, ref minor, ref build);
				return new Version(major, minor, build);
			}
		}
	}
}
