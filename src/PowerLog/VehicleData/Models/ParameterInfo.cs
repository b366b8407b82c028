using System;
using System.Collections.Generic;

namespace VehicleData.Models
{
    /// <summary>
    /// The definition of one vehicle parameter (PID) in a parameter set of the PID definition data.
    /// </summary>
    public class ParameterInfo
    {
        /// <summary>
        /// The quantity types that <see cref="QuantityType"/> names.
        /// </summary>
        public enum ParameterQuantityType
        {
            REAL,
            INTEGER,
            FLOAT,
            ENUMERATED,
            BITFIELD
        }

        /// <summary>
        /// The unique id of the definition. Bit-field views of a parameter carry the id of the parameter they read.
        /// </summary>
        public long ParameterId { get; set; }

        /// <summary>
        /// The parameter set the definition belongs to (SAE, COMMON, GM_GENERAL, ...).
        /// </summary>
        public string SetName { get; set; }

        /// <summary>
        /// The address the device reads the parameter at.
        /// </summary>
        public long? ParamAddr { get; set; }

        public string Acronym { get; set; }

        public string AltAcronym { get; set; }

        public string Description { get; set; }

        public string PredAcronym { get; set; }

        /// <summary>
        /// The number of bytes of the raw value.
        /// </summary>
        public long? Size { get; set; }

        /// <summary>
        /// Not 0 when the raw value is signed.
        /// </summary>
        public long? Sign { get; set; }

        public string ModuleName { get; set; }

        public string ModuleSection { get; set; }

        public long? Priority { get; set; }

        public string DefaultUnits { get; set; }

        /// <summary>
        /// How the device reads the parameter: PID, DMR, SYNTH, SENSOR or Analog.
        /// </summary>
        public string ReadType { get; set; }

        public List<ConverterInfo> Converters { get; set; }

        /// <summary>
        /// The address of the packed host parameter this bit field is cut out of.
        /// </summary>
        public long? HostParamAddr { get; set; }

        /// <summary>
        /// 1 on a packed host parameter; on a field of a packed host, the field's first bit counted from the host's top bit.
        /// </summary>
        public long? Packed { get; set; }

        /// <summary>
        /// On a field of a packed host, the number of bits of the field.
        /// </summary>
        public long? PackedSize { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The name of the actor that provides the parameter's PID.
        /// </summary>
        public string Provider { get; set; }

        /// <summary>
        /// The name of the parameter's <see cref="ParameterQuantityType"/>.
        /// </summary>
        public string QuantityType { get; set; }

        /// <returns>The parameter's quantity type; REAL when it names none.</returns>
        public static ParameterQuantityType GetParameterQuantityType(ParameterInfo parameterInfo)
        {
            return ParameterQuantityType.TryParse(parameterInfo?.QuantityType, out var result) ? result : ParameterQuantityType.REAL;
        }
    }

    /// <summary>
    /// Gives <see cref="ParameterInfo.ParameterQuantityType"/> a TryParse of its own, so that callers can write
    /// <c>ParameterQuantityType.TryParse(name, out var type)</c> (System.Enum's generic TryParse cannot infer the type there).
    /// </summary>
    public static class ParameterQuantityTypeExtensions
    {
        extension(ParameterInfo.ParameterQuantityType)
        {
            /// <summary>
            /// Reads a quantity type by its name, ignoring case.
            /// </summary>
            public static bool TryParse(string name, out ParameterInfo.ParameterQuantityType result)
            {
                foreach (ParameterInfo.ParameterQuantityType value in Enum.GetValues(typeof(ParameterInfo.ParameterQuantityType)))
                {
                    if (string.Equals(value.ToString(), name?.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        result = value;
                        return true;
                    }
                }

                result = default(ParameterInfo.ParameterQuantityType);
                return false;
            }
        }
    }
}
