/*
 * Identifies one log channel by owner, label, source text and channel id, with its unit and
 * display details.
 */
namespace DataAcquisition.Pritatia.Pid
{
	using DataAcquisition.Common.Interfaces;
	using DataAcquisition.Interfaces;

	public class PritatiaPid : PidBase, IPowerCalPid, IPid
	{
		public uint Uid { get; }
		public uint ChannelId { get; set; }
		public string Unit { get; set; }
		public long? SerialNumber { get; set; }
		public string DisplayFormat { get; set; }

		public PritatiaPid(string provider, string name) : base(provider, name)
		{
		}

		public PritatiaPid(string provider, string name, string source) : base(provider, name, source)
		{
		}

		public override string GetPath()
		{
			// For source "3" the path is "//3".
			return "//" + this.PidSource;
		}

		public override string GetUnit() => this.Unit;
	}
}
