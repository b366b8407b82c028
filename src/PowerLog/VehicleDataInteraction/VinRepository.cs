using System;
using System.Collections.Generic;
using System.IO;
using Common;
using Common.Interfaces;
using Newtonsoft.Json;
using Serilog;

namespace VehicleDataInteraction
{
    /// <summary>
    /// The VIN tables (world manufacturer identifiers, model-year characters), read from the JSON file
    /// <see cref="FileName"/> in the program's Files folder.
    /// </summary>
    public class VinRepository
    {
        public const string FileName = "VinTables.json";

        private VinTables _tables;

        private VinTables Tables => _tables ?? (_tables = Load());

        /// <returns>The manufacturer of a WMI (the first three characters of a VIN), or null if it is not known.</returns>
        public WmiInfo GetWMIInfo(string wmi)
        {
            if (wmi == null || Tables.WMI == null)
            {
                return null;
            }

            return Tables.WMI.TryGetValue(wmi.Trim(), out var info) ? info : null;
        }

        /// <returns>The model year of a VIN's 10th character, or null if the character stands for no year.</returns>
        public ModelYearInfo GetYearFromDigit(char digit)
        {
            if (Tables.ModelYears == null)
            {
                return null;
            }

            return Tables.ModelYears.TryGetValue(digit.ToString(), out var year) ? new ModelYearInfo { YEAR = year } : null;
        }

        private static VinTables Load()
        {
            using (var stream = DILocator.Instance.One<IStreamManager>()?.OpenReadStream(FileName))
            {
                if (stream == null)
                {
                    Log.Warning("VIN table file {FileName} not found; no VIN can be decoded", FileName);
                    return new VinTables();
                }

                using (var reader = new StreamReader(stream))
                {
                    var tables = JsonConvert.DeserializeObject<VinTables>(reader.ReadToEnd()) ?? new VinTables();
                    tables.WMI = tables.WMI == null ? null : new Dictionary<string, WmiInfo>(tables.WMI, StringComparer.OrdinalIgnoreCase);
                    tables.ModelYears = tables.ModelYears == null ? null : new Dictionary<string, int>(tables.ModelYears, StringComparer.OrdinalIgnoreCase);
                    return tables;
                }
            }
        }

        private class VinTables
        {
            public Dictionary<string, WmiInfo> WMI { get; set; }

            public Dictionary<string, int> ModelYears { get; set; }
        }
    }

    /// <summary>
    /// The manufacturer behind a WMI: OEM is an ECU_MAKE name (GM, DCX, FORD, SUBARU, YAMAHA), MAKE the brand.
    /// </summary>
    public class WmiInfo
    {
        public string OEM { get; set; }

        public string MAKE { get; set; }
    }

    /// <summary>
    /// The model year a VIN's 10th character stands for.
    /// </summary>
    public class ModelYearInfo
    {
        public int YEAR { get; set; }
    }
}
