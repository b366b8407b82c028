/*
 * Wraps a numeric parameter that is converted by at most one scalar converter, the first one in
 * the parameter info. ResolveValue and UnResolveValue run values through that converter in each
 * direction and return the input unchanged when there is none. The constructor also attaches
 * scalar metadata that spans the full double range, with DefaultUnits as the source unit.
 */
using System;
using System.Linq;
using DataAcquisition.Lorsatix.Converter;
using VehicleData.Models;
using DataLogging.Lorsatix;

namespace DataAcquisition.Lorsatix.Pid
{
    public class LorsatixScalarPid : LorsatixPid
    {
        private bool _showAdditionalNameInfo;

        private LorsatixScalarConverter? _lorsatixScalarConverter;

        private const string defaultControllerGroupName = "ECM/PCM";

        /// <summary>
        /// This hides the base property rather than overriding it, so the ECM/PCM default appears
        /// only through a LorsatixScalarPid reference. The base Uid hash still reads the base
        /// value.
        /// </summary>
        public new string ControllerGroupName => base.ControllerGroupName ?? defaultControllerGroupName;

        public override Func<double, double> ResolveValue => value => _lorsatixScalarConverter?.GetConvertedValue(value) ?? value;

        public override Func<double, double> UnResolveValue => value => _lorsatixScalarConverter?.GetUnconvertedValue(value) ?? value;

        public LorsatixScalarPid(ParameterInfo parameterInfo, LorsatixLogParameter? logParameter = null, bool showAdditionalNameInfo = false)
            : base(parameterInfo, logParameter)
        {
            _showAdditionalNameInfo = showAdditionalNameInfo;
            if (_parameterInfo.Converters?.Any() == true)
            {
                _lorsatixScalarConverter = new LorsatixScalarConverter(_parameterInfo.Converters.First());
            }
            var scalarMetadata = new ScalarMetadata(double.MinValue, double.MaxValue, pidSourceUnit: this.DefaultUnits);
            Metadata.Add(scalarMetadata);
        }

        /// <summary>
        /// returns name with units if exist
        /// </summary>
        /// <returns></returns>
        public override string GetDisplayName()
        {
            string displayName = base.GetDisplayName();
            // Unit is the first converter's unit or, failing that, DefaultUnits. For example, the
            // name "Coolant Temp" with unit "C" is shown as "Coolant Temp (C)".
            if (!string.IsNullOrWhiteSpace(Unit))
            {
                displayName += " (" + Unit + ")";
            }

            return displayName;
        }
    }
}
