using System;
using System.Collections.Generic;

namespace PowerCal.Model
{
	/// <summary>
	/// Plain holder for one A2L function. Every name list starts null and nothing here fills it, so
	/// readers must allow for null. No order or uniqueness is enforced on the names.
	/// </summary>
	public class A2lFunctionGroup
	{
		/// <summary>
		/// Group Name
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Short command
		/// </summary>
		public string LongIdentifier { get; set; }

		public string Version { get; set; }

		/// <summary>
		/// Names of sub funcitons as linked to function via FUNCTION_LIST
		/// </summary>
		public IEnumerable<string> SubFunctionNames { get; set; }

		/// <summary>
		/// Names of def characteristics references linked to this function via REF_CHARACTERISTIC within "DEF_CHARACTERISTIC" tag
		/// </summary>
		public IEnumerable<string> DefCharacteristicNames { get; set; }

		/// <summary>
		/// Names of the references characteristics as linked to this function via REF_CHARACTERISTIC within the "REF_CHARACTERISTIC" group reference tag
		/// </summary>
		public IEnumerable<string> RefCharacteristicNames { get; set; }

		/// <summary>
		/// Names of the in measurements
		/// </summary>
		public IEnumerable<string> InMeasurementNames { get; set; }

		/// <summary>
		/// Names of the out measurements
		/// </summary>
		public IEnumerable<string> OutMeasurementNames { get; set; }

		/// <summary>
		/// Names of the local measurements
		/// </summary>
		public IEnumerable<string> LocMeasurementNames { get; set; }
	}
}
