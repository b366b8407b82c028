/*
 * Abstract base for scalar tune item view models that adds value get/set hooks and byte images of
 * the tuned and fixed calibration values. Both byte properties cast the inherited item to
 * BaseCalItem and pass it to GetRawFileValue, which handles numeric and string scalars and yields
 * null for anything else, including a null item.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Calibrations.CalibrationItems;
using Calibrations.Exceptions;
using Calibrations.Interfaces;
using Ixravo.Math.Types;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.TuneItemDataModels;

namespace Ixravo.PowerCal.ViewModels.Scalars
{
	public abstract class BaseScalarTuneItemViewModel : BaseTuneItemViewModel
	{
        public bool IsBeingModified { get; set; }

        public BaseScalarTuneItemViewModel() : base()
        {
        }

        public BaseScalarTuneItemViewModel( BaseTuneItemData data ) : base(data)
        {
        }

		public abstract void SetValue( object value );

		public abstract object GetValue();

		/// <summary>
		/// Returns a byte array representing the tune item value
		/// </summary>
		public byte[] RawTunedValue
		{
			get
			{
				// A direct cast, so an item that is not a BaseCalItem throws InvalidCastException
				// instead of giving null.
				return GetRawFileValue( (Calibrations.CalibrationItems.BaseCalItem)TunableCalItem );
			}
		}

		/// <summary>
		/// Returns a byte array representing the fixed item value
		/// </summary>
		public byte[] RawFixedValue
		{
			get
			{
				return GetRawFileValue( (Calibrations.CalibrationItems.BaseCalItem)FixedCalItem );
			}
		}

		/// <summary>
		/// Gets the raw value based on the internal calibration item.
		/// </summary>
		/// <returns>Null if nothing can be determined.</returns>
		protected virtual byte[] GetRawFileValue( Calibrations.CalibrationItems.BaseCalItem pScalarItem )
		{
			Calibrations.CalibrationItems.Scalar pScalarCalItem = pScalarItem as Calibrations.CalibrationItems.Scalar;
			if( pScalarCalItem != null )
			{
				// Conversion.ToRaw turns the item's Value into a raw number for its DataType
				// before it is packed into bytes.
				double dblRawTempValue = pScalarCalItem.Conversion.ToRaw( pScalarCalItem.DataType,
																		pScalarCalItem.Value );
				// The buffer is sized by Marshal.SizeOf of the data type; fewer converted bytes
				// leave the tail zero, more make CopyTo throw ArgumentException.
				byte[] pTempTuneBytes = new byte[System.Runtime.InteropServices.Marshal.SizeOf( pScalarCalItem.DataType )];
				NumericTypeConversion.GetBytesAsType( dblRawTempValue, pScalarCalItem.DataType ).CopyTo( pTempTuneBytes, 0 );
				return pTempTuneBytes;
			}
			else
			{
				Calibrations.CalibrationItems.StringScalar pStringCalItem = pScalarItem as Calibrations.CalibrationItems.StringScalar;
				if( pStringCalItem != null )
				{
					// ASCII encoding turns any character outside 0-127 into '?'.
					return Encoding.ASCII.GetBytes( pStringCalItem.Value );
				}
			}

			return null;
		}
	}
}
