/*
 * Classifies a ParameterInfo into a Lorsatix PID kind and renders DAQ sample values as plain text.
 */
using DataAcquisition.Interfaces;
using VehicleData.Models;

namespace DataAcquisition.Lorsatix
{
    public static class LorsatixPidExt
    {
        
        /// <summary>
        /// A packed parameter without a positive PackedSize is PACKED whatever its quantity type,
        /// because that test comes first. Otherwise REAL, INTEGER and FLOAT give SCALAR, ENUMERATED
        /// and BITFIELD give ENUMERATED, and an unparseable or other value gives NONE.
        /// </summary>
        public static LorsatixPidType GetPidType(this ParameterInfo parameterInfo)
        {
            if (parameterInfo.Packed == 1 && !(parameterInfo.PackedSize > 0))
            {
                return LorsatixPidType.PACKED;
            }

            if (!ParameterInfo.ParameterQuantityType.TryParse(parameterInfo.QuantityType, out var result))
            {
                return LorsatixPidType.NONE;
            }

            switch (result)
            {
                case ParameterInfo.ParameterQuantityType.REAL:
                case ParameterInfo.ParameterQuantityType.INTEGER:
                case ParameterInfo.ParameterQuantityType.FLOAT:
                {
                    return LorsatixPidType.SCALAR;
                }

                case ParameterInfo.ParameterQuantityType.ENUMERATED:
                case ParameterInfo.ParameterQuantityType.BITFIELD:
                {
                    return LorsatixPidType.ENUMERATED;
                }
            }

            return LorsatixPidType.NONE;
        }
        
        /// <summary>
        /// Only double and long samples are rendered; any other sample type returns null.
        /// </summary>
        public static string ToRawString(this IDaqSample sample)
        {
            if (sample is DaqSample<double>)
                return ((DaqSample<double>) sample).ToRawString();

            if (sample is DaqSample<long>)
                return ((DaqSample<long>) sample).ToRawString();

            return null;
        }
        
        /// <summary>
        /// Relies on the value's own ToString, so numbers are formatted with the current culture.
        /// </summary>
        public static string ToRawString<T>(this DaqSample<T> sample)
        {
            return sample.Value.ToString();
        }
    }
}
