/*
 * Builds calculated pids from the "CalculatedPids" text stream. ParseCalculatedPids turns each
 * non-blank, non-comment line into a key/value dictionary. LoadOrSupplementPids then feeds the
 * records in file order to LoadCalculatedPid, which needs a long name and runs the dependency,
 * scalar and user-info steps in that order, dropping the pid if any step fails. Dependencies are
 * resolved against the supplied logger pids plus the calculated pids already loaded, so a record
 * can only refer to pids from earlier lines. Bracketed names that are not pids are looked up as
 * settings, and their numbers are written into the expression.
 */
using Common;
using Common.Interfaces;
using DataAcquisition;
using DataAcquisition.DaqTransformers.Calculated;
using DataAcquisition.Interfaces;
using DataAcquisition.PidLoader;
using Devices.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DataAcquisition.PidLoader
{
    [IOCBinder(typeof(IPidLoader))]
    public class CalculatedPidLoader : IPidLoader
    {
        /// <summary>
        /// Record keys. ParseCalculatedPid lower-cases keys from the file, so "LongName:" in a line
        /// matches the "longname" constant.
        /// </summary>
        private const string CalculatedPidFile = "CalculatedPids";
        private const string Name = "longname";
        private const string ShortName = "ShortName";
        private const string Description = "description";
        private const string Min = "min";
        private const string Max = "max";
        private const string Calculation = "eval";
        private const string Units = "units";
        private const string MetricUnits = "metricunits";
        private const string EnglishUnits = "englishunits";

        /// <summary>
        /// Owner string given to every CalculatedPid this loader creates.
        /// </summary>
        public string DaqActorOwner => "Calculated";


        public bool IsStale { get; private set; } 


        [IOCProperty()]
        protected ILog Log { get; set; }


        [IOCProperty()]
        protected IStreamManager StreamManager { get; set; }


        [IOCProperty()]
        protected IAppSettingsReaderWriter Settings { get; set; }



        public IEnumerable<IPid> LoadOrSupplementPids<T>(T loadDetails, IEnumerable<IPid> pids)
        {
            // Anything but a pid sequence yields null, while a missing file yields an empty list
            // rather than null.
            if (!(loadDetails is IEnumerable<IPid>)) { return null; }
            IEnumerable<IPid> loggerPids = loadDetails as IEnumerable<IPid>;
            List<IPid> loadedPids = new List<IPid>();
            var parsedCalculatedPids = ParseCalculatedPids(CalculatedPidFile);
            if (parsedCalculatedPids == null) { return loadedPids; }
            foreach (var calculatedPidRecord in parsedCalculatedPids)
            {
                // The union lets a record reference calculated pids loaded from earlier lines, and
                // it drops duplicates from the combined set.
                var loadedPid = LoadCalculatedPid(calculatedPidRecord, loggerPids.Union(loadedPids));
                if (loadedPid != null) { loadedPids.Add(loadedPid); }
            }
            return loadedPids;
        }

        private IPid LoadCalculatedPid(Dictionary<string, string> calculatedPidRecord, IEnumerable<IPid> loadedPids)
        {
            if (!calculatedPidRecord.ContainsKey(Name))
            {
                Log.Diag(CalculatedPidFile , $"Calculated Pid record doesn't contain required field '{Name}'");
                return null;
            }
            var name = calculatedPidRecord[Name];
            var newPid = (IPid)(new CalculatedPid(DaqActorOwner, name));

            // The steps short-circuit in this order. Each step adds metadata to newPid as it
            // succeeds, and a later failure discards the whole pid.
            if (!TryResolveDependencies(calculatedPidRecord, loadedPids, ref newPid) ||
                !TryParseScalarMetadata(calculatedPidRecord, ref newPid) ||
                !TryParseUserInfoMetadata(calculatedPidRecord, ref newPid))
            {
                return null;
            }
            
            return newPid;
        }

        private bool TryParseUserInfoMetadata(Dictionary<string, string> calculatedPidRecord, ref IPid calculatedPid)
        {
            if (!calculatedPidRecord.ContainsKey(Name))
            {
                Log.Diag(CalculatedPidFile, $"Calculated Pid {calculatedPid.ToString()} record doesn't contain required field '{Name}'");
                return false;
            }
            var longName = calculatedPidRecord[Name];
            string description = "";
            // Description is optional; when it is absent, TryGetValue leaves it null.
            calculatedPidRecord.TryGetValue(Description, out description);
            calculatedPid.Metadata.Add(new UserInfoMetadata(longName, description));

            return true;
        }

        /// <summary>
        /// min and max are required and parsed as floats in the invariant culture, e.g. "-40" or
        /// "1.5e3". units is optional, and preferred units are added only when both metricunits and
        /// englishunits are present.
        /// </summary>
        private bool TryParseScalarMetadata(Dictionary<string, string> calculatedPidRecord, ref IPid calculatedPid)
        {
            if (!calculatedPidRecord.ContainsKey(Min))
            {
                Log.Diag(CalculatedPidFile, $"Calculated Pid {calculatedPid.ToString()} record doesn't contain required field '{Min}'");
                return false;
            }
            if (!calculatedPidRecord.ContainsKey(Max))
            {
                Log.Diag(CalculatedPidFile, $"Calculated Pid {calculatedPid.ToString()} record doesn't contain required field '{Max}'");
                return false;
            }
            double min;
            if (!double.TryParse(calculatedPidRecord[Min], NumberStyles.Float, CultureInfo.InvariantCulture, out min))
            {
                Log.Diag(CalculatedPidFile, $"Calculated Pid: {calculatedPid.ToString()}, Required Field: '{Min}' - Could not parse value as double.");
                return false;
            }
            double max;
            if (!double.TryParse(calculatedPidRecord[Max], NumberStyles.Float, CultureInfo.InvariantCulture, out max))
            {
                Log.Diag(CalculatedPidFile, $"Calculated Pid: {calculatedPid.ToString()}, Required Field: '{Max}' - Could not parse value as double.");
                return false;
            }
            if (calculatedPidRecord.ContainsKey(Units))
            {
                Dictionary<string, string> preferredUnits;
                if (TryGetPreferredUnits(calculatedPidRecord, out preferredUnits))
                {
                    calculatedPid.Metadata.Add(new ScalarMetadata(min, max, calculatedPidRecord[Units], preferredUnits));
                }
                else
                {
                    calculatedPid.Metadata.Add(new ScalarMetadata(min, max, calculatedPidRecord[Units]));
                }
            }
            else
            {
                calculatedPid.Metadata.Add(new ScalarMetadata(min, max));
            }
            
            return true;
        }

        private bool TryGetPreferredUnits(Dictionary<string, string> calculatedPidRecord, out Dictionary<string, string> preferredUnits)
        {
            preferredUnits = new Dictionary<string, string>();
            // Returns false with an empty dictionary unless both keys exist. On success, the
            // dictionary keys are the Metric and English enum names.
            if (!calculatedPidRecord.ContainsKey(MetricUnits) || !calculatedPidRecord.ContainsKey(EnglishUnits)) return false;
            
            if (calculatedPidRecord.ContainsKey(MetricUnits))
            {
                preferredUnits.Add(UnitConversion.Unit.MeasurementSystem.Metric.ToString(), calculatedPidRecord[MetricUnits]);
            }
            if (calculatedPidRecord.ContainsKey(EnglishUnits))
            {
                preferredUnits.Add(UnitConversion.Unit.MeasurementSystem.English.ToString(), calculatedPidRecord[EnglishUnits]);
            }
            return true;
        }

        private bool TryResolveDependencies(Dictionary<string, string> calculatedPidRecord, IEnumerable<IPid> loadedPids, ref IPid calculatedPid)
        {
            if (!calculatedPidRecord.ContainsKey(Calculation))
            {
                Log.Diag(CalculatedPidFile, $"Calculated Pid {calculatedPid.ToString()} record doesn't contain required field '{Calculation}'");
                return false;
            }
            String calculation = calculatedPidRecord[Calculation];
            List<IPid> dependencies = new List<IPid>();
            // The lazy pattern takes each bracketed name separately, e.g. "[RPM]*[Ratio]/2" yields
            // "[RPM]" and "[Ratio]". Empty brackets don't match.
            var expressionMatches = Regex.Matches(calculatedPidRecord[Calculation], @"\[.+?\]");
            foreach (var record in expressionMatches)
            {
                IPid dependency;
                // One unresolved name rejects the whole record.
                if (!TryResolveDependency(record.ToString().Trim(new char[] { '[', ']' }), loadedPids, ref calculation, out dependency))
                {
                    return false;
                }
                else if (dependency != null) { dependencies.Add(dependency); }
            }
            // The stored expression has setting values substituted, while pid names keep their
            // brackets.
            calculatedPid.Metadata.Add(new CalculatedPidMetadata(dependencies.ToArray(), calculation));
            return true;
        }

        private bool TryResolveDependency(string match, IEnumerable<IPid> loadedPids, ref string calculation, out IPid dependency)
        {
            dependency = null;
            // Matched by the pid's ToString text; the first match wins.
            var calculationPid = loadedPids.FirstOrDefault(p => match.ToString().Trim(new char[] { '[', ']' }) == p.ToString());

            if (calculationPid != null)
            {
                dependency = calculationPid;
                return true;
            }
            else
            {
                // This is logged even when the name later resolves as a setting.
                Log.Diag(CalculatedPidFile, $"Calculation dependency: {match.ToString()}, was not resolved as a pid.");
            }

            var setting = Settings.GetSetting(match);
            if (setting == null)
            {
                Log.Diag(CalculatedPidFile, $"Calculation dependency: {match.ToString()}, was not resolved as a system setting.");
                return false;
            }

            double value;
            // Thousands separators are accepted, e.g. "1,250.5" parses as 1250.5 and is written
            // back as "1250.5".
            if (!double.TryParse(setting, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
            {
                Log.Diag(CalculatedPidFile, $"Calculation dependency: {match.ToString()}, value could not be parsed as a double.");
                return false;
            }

            // Replaces every occurrence of the bracketed name. The name goes into the pattern
            // unescaped, so regex metacharacters in it act as pattern syntax.
            calculation = Regex.Replace(calculation, $@"\[{match}\]", value.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        private List<Dictionary<string, string>> ParseCalculatedPids(string calculatedPidFile)
        {
            List<Dictionary<string, string>> calculatedPidList = new List<Dictionary<string, string>>();

            var stream = StreamManager.OpenReadStream(calculatedPidFile);
            // A null result here makes LoadOrSupplementPids return an empty list.
            if (stream == null)
            {
                Log.Diag(CalculatedPidFile, $"Unable to load Calculated Pid file: '{calculatedPidFile}'");
                return null;
            }

            StreamReader reader = new StreamReader(stream);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Lines that are blank, or that start with '#' after trimming, are skipped.
                if (!string.IsNullOrEmpty(line.Trim()) && !line.Trim().StartsWith("#"))
                {
                    calculatedPidList.Add(ParseCalculatedPid(line));
                }
            }
            return calculatedPidList;
        }

        private Dictionary<string, string> ParseCalculatedPid(string record)
        {
            Dictionary<string, string> parsedDictionary = new Dictionary<string, string>();
            // Example: longname: "Boost", eval: [MAP]-[Baro], min: 0, max: 30 gives the keys
            // longname, eval, min and max, with quotes and spaces stripped from the values. A pair
            // that doesn't split into exactly two parts, such as a value holding a colon, is
            // dropped, and a comma inside a value splits the pair.
            var split = record.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var keyValuePair in split)
            {
                var kvPArray = keyValuePair.Split(new char[] { ':' });
                if (kvPArray.Length == 2)
                {
                    // A key repeated on one line makes Add throw ArgumentException.
                    parsedDictionary.Add(kvPArray[0].Trim().ToLower(), kvPArray[1].Trim(new char[] { '"', ' ' }));
                }
            }
            return parsedDictionary;
        }

    }
}
