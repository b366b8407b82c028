using Common;
using DataAcquisition;
using DataAcquisition.Calculation;
using DataAcquisition.Common.Message;
using DataAcquisition.DaqTransformers.Calculated;
using DataAcquisition.DaqTransformers.Convertible;
using DataAcquisition.DaqTransformers.Extensions;
using DataAcquisition.Interfaces;
using DataAcquisition.Lorsatix.Converter;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Lorsatix.Pid.Loader;
using DataAcquisition.Lorsatix.Pid.Metadata;
using DataAcquisition.Lorsatix.Serialization;
using DataAcquisition.Message;
using DataAcquisition.Models;
using DataLogging.Lorsatix;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnitConversion.Unit;
using VehicleData.Models;
using Xunit;

namespace PowerLog.Tests
{
    public class PidDefinitionTests
    {
        private static List<LorsatixPid> LoadSets(params string[] setNames)
        {
            var loader = DILocator.Instance.One<IPidLoaderLocator>().Locate("LorsatixDaqProvider");
            var metadata = new LorsatixMetadata { PredVersion = "2.1", Vin = "1GC4K0E89FF123456", Year = "2015", VehiclePart = "7143" };
            return loader.LoadOrSupplementPids(new PidLoaderDetails { SetNames = setNames, Metadata = metadata }, null).Cast<LorsatixPid>().ToList();
        }

        [Fact]
        public void LoaderBuildsThePidsOfTheVehiclesSets()
        {
            var pids = LoadSets("SAE", "GM_GENERAL");

            Assert.DoesNotContain(pids, p => p.Acronym == "VOLTS");
            var rpm = Assert.IsType<LorsatixScalarPid>(pids.Single(p => p.Acronym == "RPM"));
            Assert.Equal(("Engine Speed", 12L, "SAE", "rpm", "ECM"), (rpm.Name, rpm.ParamAddr.Value, rpm.SetName, rpm.Unit, rpm.ModuleName));
            Assert.IsType<LorsatixEnumPid>(pids.Single(p => p.Acronym == "FUELSYS1"));
            Assert.Equal(4608L, pids.Single(p => p.Acronym == "GEAR").HostParamAddr);
            Assert.NotNull(pids.Single(p => p.Acronym == "ENGFLAGS").GetTypedMetadata<BitfieldSourcePidMetadata>());
            Assert.Equal("REV_2025.06", ((BasicPidLoader)DILocator.Instance.One<IPidLoaderLocator>().Locate("LorsatixDaqProvider")).DiagsDbVersion);
            Assert.Throws<DataAcquisition.Lorsatix.Exceptions.LorsatixPidLoaderException>(() => DILocator.Instance.One<IPidLoaderLocator>().Locate("LorsatixDaqProvider").LoadOrSupplementPids(new PidLoaderDetails(), null));
        }

        [Fact]
        public void ConvertersTurnRawValuesIntoEngineeringValuesAndBack()
        {
            var scalar = new LorsatixScalarConverter(new ConverterInfo { Multiplier = 1, Divisor = 4, Offset = 0 });
            Assert.Equal(800, scalar.GetConvertedValue(3200));
            Assert.Equal(3200, scalar.GetUnconvertedValue(800));
            var noFactors = new LorsatixScalarConverter(new ConverterInfo { Offset = -40 });
            Assert.Equal(50, noFactors.GetConvertedValue(90));

            var fuelSystem = (LorsatixEnumPid)LoadSets("SAE").Single(p => p.Acronym == "FUELSYS1");
            fuelSystem.UpdateCurrentValue(0x0200);
            Assert.Equal(new[] { "CL" }, fuelSystem.Values.Select(v => v.Display));
            fuelSystem.UpdateCurrentValue(0x0300);
            Assert.Empty(fuelSystem.Values);

            var wideband = new LorsatixAnalogPid(new ParameterInfo { ParamAddr = ParamAddress.AnalogIndexToAddress(1), ReadType = "Analog", Name = "Wideband", DefaultUnits = "AFR" }, null, 10, 20);
            Assert.Equal(20, wideband.ResolveValue(1023), 9);
            Assert.Equal(1023, wideband.UnResolveValue(20), 9);
            Assert.Equal(0x40000001L, ParamAddress.AnalogIndexToAddress(1));
        }

        /// <summary>
        /// A .log this project saves: engine speed, manifold pressure, the packed status word, the status flags and an analog input.
        /// </summary>
        private static string SaveTruckLog()
        {
            var pids = LoadSets("SAE", "GM_GENERAL");
            var wideband = new LorsatixAnalogPid(new ParameterInfo { ParamAddr = ParamAddress.AnalogIndexToAddress(1), ModuleName = "Analog", ModuleSection = "Analog", ReadType = "Analog", Name = "Wideband", DefaultUnits = "AFR", Size = 2 }, null, 10, 20) { Channel = "1" };
            var logged = new IPid[] { pids.Single(p => p.Acronym == "RPM"), pids.Single(p => p.Acronym == "MAP"), pids.Single(p => p.Acronym == "ENGSTAT"), pids.Single(p => p.Acronym == "ENGFLAGS"), wideband };
            var buffer = new DaqBuffer(logged);
            var start = DateTime.Today.AddHours(9);
            foreach (var (pid, first, second) in new (IPid, double, double)[] { (logged[0], 800, 2400), (logged[1], 100, 150), (logged[2], 0x0000, 0xC300), (logged[3], 0, 41), (logged[4], 10, 20) })
            {
                buffer.AddEntry(new DaqBuffer.Elem(pid, start, first));
                buffer.AddEntry(new DaqBuffer.Elem(pid, start.AddSeconds(1), second));
            }
            var path = LogFileTests.TempFile(".log");
            new LorsatixDataLogSerializer().Serialize(buffer, path);
            return path;
        }

        [Fact]
        public void SavedLogOpensWithItsPidsDerivedFromTheDefinitions()
        {
            var path = SaveTruckLog();
            var (channel, pids, samples) = LogFileTests.OpenLog(path);
            File.Delete(path);
            double Last(string name) => samples.Last(s => s.Pid.ToString() == name).Value;

            Assert.Equal(2400, Last(@"\Engine Speed"));
            Assert.Equal(150, Last(@"\Intake Manifold Absolute Pressure"));
            Assert.Equal(0xC300, Last(@"\Engine Status Word"));
            Assert.Equal(1, Last(@"\A/C Clutch"));
            Assert.Equal(1, Last(@"\Cruise Control"));
            Assert.Equal(3, Last(@"\Commanded Gear"));
            Assert.Equal(20, Last(@"\Wideband"), 9);
            var wideband = (LorsatixAnalogPid)pids.Single(p => p.Name == "Wideband");
            Assert.Equal(("1", "AFR"), (wideband.Channel, wideband.DefaultUnits));
            Assert.Equal(800, samples.First(s => s.Pid.Name == "Engine Speed").Value);
            Assert.Equal("2015", pids.OfType<LorsatixPid>().First().GetTypedMetadata<LorsatixMetadata>().Year);
            channel.Dispose();
        }

        [Fact]
        public void CalculatedPidsFollowTheirInputsAndASettingWhileTheLogPlays()
        {
            var path = SaveTruckLog();
            var (channel, pids, samples) = LogFileTests.OpenLog(path, DataAcquisition.DataAcquisitionActorNames.Calculated);
            File.Delete(path);

            var boost = pids.OfType<CalculatedPid>().Single(p => p.Name == "Boost");
            Assert.Equal(("kPa", 300.0), (boost.GetTypedMetadata<ScalarMetadata>().PidSourceUnit, boost.GetTypedMetadata<ScalarMetadata>().MaximumValue));
            Assert.Equal(new[] { -1.3, 48.7 }, samples.Where(s => s.Pid == boost).Select(s => Math.Round(s.Value, 9)).Distinct());
            Assert.Equal(2.4, samples.Last(s => s.Pid is CalculatedPid && s.Pid.Name == "Engine Speed (krpm)").Value, 9);
            channel.Dispose();

            var badPid = new CalculatedPid("Calculated", "Broken");
            badPid.Metadata.Add(new CalculatedPidMetadata(new IPid[0], "[x] +* 2"));
            var broken = DILocator.Instance.One<DataAcquisition.DaqTransformers.Interfaces.ICalculatedPidLoader>().LoadDelegate(badPid);
            Assert.ThrowsAny<Exception>(() => broken(new[] { "x" }, new[] { 1.0 }));
            Assert.Equal(0, DILocator.Instance.One<DataAcquisition.DaqTransformers.Interfaces.ICalculatedPidLoader>().LoadDelegate(new CalculatedPid("Calculated", "Empty"))(new string[0], new double[0]));
        }

        [Fact]
        public void CalculatedPidsReadTheSettingAlikeInEveryCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var map = LoadSets("SAE").Single(p => p.Acronym == "MAP");
                var boost = DILocator.Instance.One<IPidLoaderLocator>().Locate("Calculated").LoadOrSupplementPids(new IPid[] { map }, null).Single(p => p.Name == "Boost");
                var calculate = DILocator.Instance.One<DataAcquisition.DaqTransformers.Interfaces.ICalculatedPidLoader>().LoadDelegate(boost);
                Assert.Equal(48.7, calculate(new[] { map.ToString() }, new[] { 150.0 }), 9);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PidsAreOfferedInTheUnitsOfTheOtherMeasurementSystem()
        {
            var path = SaveTruckLog();
            var (channel, pids, samples) = LogFileTests.OpenLog(path, DataAcquisition.DataAcquisitionActorNames.Conversions);
            File.Delete(path);

            var map = pids.Single(p => p.ToString() == @"\Intake Manifold Absolute Pressure");
            var psi = map.AsConvertedToUnit(unit => unit.UnitAbbreviation == "psi");
            Assert.IsType<ConvertedPid>(psi);
            Assert.Equal("psi", map.UnitsForMeasurementSystem(MeasurementSystem.English).UnitAbbreviation);
            Assert.Equal("kPa", psi.UnitsForMeasurementSystem(MeasurementSystem.Metric).UnitAbbreviation);
            Assert.Equal(21.7557, samples.Last(s => s.Pid == psi).Value, 4);
            Assert.Equal(1.5, map.ScalarValueAsConverted(map.AsConvertedToUnit(unit => unit.UnitAbbreviation == "bar"), 150), 9);
            Assert.Null(pids.Single(p => p.Name == "Engine Speed").AsConvertedToUnit(unit => true));
            channel.Dispose();
        }

        [Fact]
        public void PackedFlagsSplitIntoTheirBitFieldPids()
        {
            var path = SaveTruckLog();
            var completed = false;
            var daq = DILocator.Instance.One<IDataAcquisition>();
            var channel = daq.Locate(".log", OpenLogArguments.FromFile(path, OpenLogArguments.Playback.DumpWholeFile, false, () => completed = true)).Append("Bitfield").Build();
            channel.SendMessage(new PidLoaderDetailsMessage { PidLoaderDetails = new PidLoaderDetails { SetNames = new[] { "GM_GENERAL" } } });
            IPid[] pids = null;
            channel.EnumeratePids((p, e) => pids = p.ToArray());
            var bits = pids.Where(p => p.ProviderName == "Bitfield").ToArray();
            Assert.Equal(3, bits.Length);
            var samples = new List<DaqSample<double>>();
            channel.ApplyChanges(PidChangeset.Start(bits));
            channel.Start(frame => samples.AddRange(frame.Cast<DaqSample<double>>()));
            File.Delete(path);

            Assert.True(completed);
            double Last(string acronym) => samples.Last(s => ((LorsatixPid)s.Pid).Acronym == acronym).Value;
            Assert.Equal((1.0, 2.0, 2.0), (Last("MIL"), Last("FAN"), Last("CELL")));
            channel.Dispose();
        }
    }
}
