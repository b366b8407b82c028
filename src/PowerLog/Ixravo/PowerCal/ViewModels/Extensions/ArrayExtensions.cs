using System;

namespace Ixravo.PowerCal.ViewModels.Extensions
{
	public static class ArrayExtensions
	{
		/// <summary>
		/// Check if every value in the array parses as a double
		/// </summary>
		public static bool IsArrayConvertableToDoubles( this Array array )
		{
			var result = true;
			// An empty array yields true; a non-string element throws InvalidCastException from
			// this cast.
			foreach ( string value in array )
			{
				var localParse = double.TryParse( value, out var _ );
				result &= localParse;
				if ( !localParse ) break;
			}

			return result;
		}
	}
}
