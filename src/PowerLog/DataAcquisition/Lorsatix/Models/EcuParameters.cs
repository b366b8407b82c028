using System;

namespace DataAcquisition.Lorsatix.Models
{
	/// <summary>
	/// There is no constructor and every field is private, so a default instance has IdKey 0
	/// (GM_CAN_E40, not NullEcu) and a null CarBusFilters.
	/// </summary>
	public struct EcuParameters
	{
		/// <summary>
		/// The id EngineControlUnit of the current ECU
		/// </summary>
		private EngineControlUnit IdKey;

		/// <summary>
		/// Number of Pids per Dex bank
		/// </summary>
		private short CarBankSize;

		/// <summary>
		/// Number of Dex bank pages
		/// </summary>
		private short CarBankCount;

		/// <summary>
		/// Lowest Dex bank number
		/// </summary>
		private byte CarFirstBank;

		/// <summary>
		/// List of 32 in hex: 1 to accept message, 0 to reject message
		/// </summary>
		private UInt32[] CarBusFilters;

		/// <summary>
		/// True if Dex is available
		/// </summary>
		private Boolean EnableDmr;
	}
}
