using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Common.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using VehicleData.Interfaces;
using VehicleData.Models;

namespace VehicleDataInteraction
{
    /// <summary>
    /// The PID definition data, read from the JSON file <see cref="FileName"/> in the program's Files folder.
    /// Each query returns new objects, so callers may change them.
    /// </summary>
    [IOCBinder(typeof(IParameterRepository))]
    public class ParameterRepository : IParameterRepository
    {
        public const string FileName = "ParameterDefinitions.json";

        private JObject _data;

        private JObject Data => _data ?? (_data = Load());

        public IEnumerable<ParameterInfo> AllParameters(IEnumerable<string> setNames)
        {
            return InSets(Section("Parameters"), setNames);
        }

        public IEnumerable<ParameterInfo> Parameters(IEnumerable<long> paramAddrs, IEnumerable<string> setNames)
        {
            var addresses = new HashSet<long>(paramAddrs ?? Enumerable.Empty<long>());
            return InSets(Section("Parameters"), setNames)
                .Where(p => p.ParamAddr.HasValue && addresses.Contains(p.ParamAddr.Value))
                .ToList();
        }

        public IEnumerable<ParameterInfo> GetCalculatedParameters(IEnumerable<long> hostParamAddrs, IEnumerable<string> setNames)
        {
            var hosts = new HashSet<long>(hostParamAddrs ?? Enumerable.Empty<long>());
            return InSets(Section("Parameters"), setNames)
                .Where(p => p.HostParamAddr.HasValue && hosts.Contains(p.HostParamAddr.Value))
                .ToList();
        }

        public IEnumerable<string> GetExternalSetNames()
        {
            return (Data["ExternalSetNames"] as JArray)?.ToObject<List<string>>() ?? new List<string>();
        }

        public VersionInfo GetVersion()
        {
            return (Data["Version"] as JObject)?.ToObject<VersionInfo>() ?? new VersionInfo();
        }

        public IEnumerable<ParameterInfo> BooleanBitfieldParameters(IEnumerable<string> setNames)
        {
            return InSets(Section("BooleanBitfields"), setNames);
        }

        public IEnumerable<ParameterInfo> EnumeratedBitfieldParameters(IEnumerable<string> setNames)
        {
            return InSets(Section("EnumeratedBitfields"), setNames);
        }

        public IEnumerable<ParameterInfo> ScalarBitfieldParameters(IEnumerable<string> setNames)
        {
            return InSets(Section("ScalarBitfields"), setNames);
        }

        private List<ParameterInfo> Section(string name)
        {
            return (Data[name] as JArray)?.ToObject<List<ParameterInfo>>() ?? new List<ParameterInfo>();
        }

        private static List<ParameterInfo> InSets(IEnumerable<ParameterInfo> parameters, IEnumerable<string> setNames)
        {
            var sets = new HashSet<string>(setNames ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            return parameters.Where(p => p.SetName != null && sets.Contains(p.SetName)).ToList();
        }

        private static JObject Load()
        {
            using (var stream = DILocator.Instance.One<IStreamManager>()?.OpenReadStream(FileName))
            {
                if (stream == null)
                {
                    Log.Warning("PID definition file {FileName} not found; no parameters are defined", FileName);
                    return new JObject();
                }

                using (var reader = new JsonTextReader(new StreamReader(stream)))
                {
                    return JObject.Load(reader);
                }
            }
        }
    }
}
