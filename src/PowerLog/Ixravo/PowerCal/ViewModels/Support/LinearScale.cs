using System;

using Ixravo.PowerCal.ViewModels.Interfaces;

namespace Ixravo.PowerCal.ViewModels.Support
{
	public class LinearScale : IScale
	{
		/// <summary>
		/// domain[0] = min, domain[1] = max, domain[2] = magnitude
		/// </summary>
		private const int MIN = 0;
		/// <summary>
		/// domain[0] = min, domain[1] = max, domain[2] = magnitude
		/// </summary>
		private const int MAX = 1;
		/// <summary>
		/// domain[0] = min, domain[1] = max, domain[2] = magnitude
		/// </summary>
		private const int MAG = 2;
		/// <summary>
		/// domain[0] = min, domain[1] = max, domain[2] = magnitude
		/// </summary>
		private readonly double[] Domain;
		/// <summary>
		/// range[0] = min, range[1] = max, range[2] = magnitude
		/// </summary>
		private readonly double[] Range;
		/// <summary>
		/// LinearScale constructor
		/// </summary>
		public LinearScale( double domainMin, double domainMax, double rangeMin, double rangeMax )
		{
			if ( domainMin > domainMax )
			{
				throw new ArgumentOutOfRangeException( "domainMin", domainMin, "Domain min cannot be larger than max" );
			}

			if ( rangeMin > rangeMax )
			{
				throw new ArgumentOutOfRangeException( "rangeMin", rangeMin, "Range min cannot be larger than max" );
			}

			Domain = new[] { domainMin, domainMax, System.Math.Abs( domainMax - domainMin ) };
			Range = new[] { rangeMin, rangeMax, System.Math.Abs( rangeMax - rangeMin ) };
		}

		/// <summary>
		/// Scale Method
		/// </summary>
		public double Scale( double v )
		{
			if ( v <= Domain[MIN] ) return Range[MIN];
			if ( v >= Domain[MAX] ) return Range[MAX];
			double scale = ( v - Domain[MIN] ) / Domain[MAG];
			return Range[MIN] * ( 1 - scale ) + Range[MAX] * scale;
		}
	}
}
