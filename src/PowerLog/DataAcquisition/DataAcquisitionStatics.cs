/*
 * Declares shared setting names, the delegate types that carry sample batches, and the provider
 * names that pids and actors compare against.
 */
using DataAcquisition.Interfaces;

public static class AppSettings
{
	public const string GlobalUnits = "GlobalUnits";
	public const string Metric = "Metric";
	public const string Imperial = "Imperial";
}

namespace DataAcquisition
{
	public delegate void CachedDaqDelegate(CachedSample[] cachedSamples);

	public delegate void ChannelDaqDelegate(CachedSample[] samples);

	public delegate void DaqDelegate(IDaqSample[] samples);

	public static class DataAcquisitionActorNames
	{
		/// <summary>
		/// nameof makes each value equal to its member name, so Bitfield is the string Bitfield,
		/// matching the literal names used by the conversion and replayer actors.
		/// </summary>
		public const string LiveDevice = nameof(LiveDevice);
		public const string Conversions = nameof(Conversions);
		public const string Combined = nameof(Combined);
		public const string Calculated = nameof(Calculated);
		public const string DemoDevice = nameof(DemoDevice);
		public const string Demo = nameof(Demo);
		public const string LogReader = nameof(LogReader);
		public const string Bitfield = nameof(Bitfield);
		public const string Replayer = nameof(Replayer);
	}
}
