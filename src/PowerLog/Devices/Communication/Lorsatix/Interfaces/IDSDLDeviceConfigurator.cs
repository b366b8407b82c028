/*
 * Extends the common device configurator contract with one switch that turns read mode on or off.
 */
namespace Devices.Communication.Lorsatix.Interfaces
{
	using global::Devices.Common.Interfaces.Devices;

	[System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "<Pending>")]
	public interface IDSDLDeviceConfigurator : IDeviceConfigurator
	{
		/// <summary>
		/// True enables reading and false disables it.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "<Pending>")]
		void SetReadMode(bool isReadEnabled);
	}
}
