using System.Collections.Generic;
using VehicleData.Models;

namespace VehicleData.Interfaces
{
    /// <summary>
    /// The PID definition data: parameter definitions by parameter set.
    /// </summary>
    public interface IParameterRepository
    {
        /// <returns>Every parameter of the given sets.</returns>
        IEnumerable<ParameterInfo> AllParameters(IEnumerable<string> setNames);

        /// <returns>The parameters of the given sets read at the given addresses.</returns>
        IEnumerable<ParameterInfo> Parameters(IEnumerable<long> paramAddrs, IEnumerable<string> setNames);

        /// <returns>The parameters of the given sets calculated from (cut out of) the packed host parameters at the given addresses.</returns>
        IEnumerable<ParameterInfo> GetCalculatedParameters(IEnumerable<long> hostParamAddrs, IEnumerable<string> setNames);

        /// <returns>The sets of external devices, used for every vehicle.</returns>
        IEnumerable<string> GetExternalSetNames();

        VersionInfo GetVersion();

        /// <returns>The on/off bit views (parameter id of the source parameter) of the given sets.</returns>
        IEnumerable<ParameterInfo> BooleanBitfieldParameters(IEnumerable<string> setNames);

        /// <returns>The enumerated bit-field views of the given sets.</returns>
        IEnumerable<ParameterInfo> EnumeratedBitfieldParameters(IEnumerable<string> setNames);

        /// <returns>The scalar bit-field views of the given sets.</returns>
        IEnumerable<ParameterInfo> ScalarBitfieldParameters(IEnumerable<string> setNames);
    }
}
