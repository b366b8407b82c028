/*
 * Converts between raw analog readings and engineering units using the Low and High limits of the
 * input range. ResolveValue scales a raw reading by (High-Low)/1023 and adds Low. UnResolveValue
 * undoes those steps in reverse order. The constructor also records the range as ScalarMetadata.
 */
using DataLogging.Common;
using DataLogging.Lorsatix;
using System;
using VehicleData.Models;

namespace DataAcquisition.Lorsatix.Pid
{
    public class LorsatixAnalogPid : LorsatixPid
    {
        public double Low { get; }
        public double High { get; }
        public double Offset => Low;
        /// <summary>
        /// Scales the span by 1000 and truncates it to a whole number, so any span under 0.001
        /// gives 0. With a zero span the scaling step in ResolveValue is skipped.
        /// </summary>
        public double Multiplier => (int)((High - Low) * 1000);
        public double Divisor => 1023 * 1000;

        /// <summary>
        /// Example with Low=1 and High=5: Multiplier is 4000, so raw 1023 gives 1023*4000/1023000 =
        /// 4, plus Offset 1 = 5.
        /// </summary>
        public override Func<double, double> ResolveValue => (double s) =>
        {
            var result = s;
            if (Multiplier != 0)
            {
                result *= Multiplier;
            }

            if (Divisor != 0)
            {
                result /= Divisor;
            }

            if (Offset != 0)
            {
                result += Offset;
            }

            return result;
        };

        /// <summary>
        /// Reverses ResolveValue step by step. Example with the same range: 5-1 = 4, then 4*1023000
        /// = 4092000, then /4000 = 1023.
        /// </summary>
        public override Func<double, double> UnResolveValue
        {
            get
            {
                return (double s) =>
                {
                    double result = s;

                    if (Offset != 0)
                    {
                        result -= Offset;
                    }

                    if (Divisor != 0)
                    {
                        result *= Divisor;
                    }

                    if (Multiplier != 0)
                    {
                        result /= Multiplier;
                    }

                    return result;
                };
            }
        }

        public LorsatixAnalogPid(ParameterInfo parameterInfo, LorsatixLogParameter logParameter, double low, double high) : base(parameterInfo, logParameter)
        {
            Low = low;
            High = high;
            Metadata.Add(new ScalarMetadata(low, high, _parameterInfo.DefaultUnits));
        }
    }
}
