using Common;
using System;
using System.Linq;
using UnitConversion.Conversion;
using UnitConversion.DataInteraction;
using UnitConversion.Interfaces;
using UnitConversion.Unit;
using Xunit;

namespace PowerLog.Tests
{
    public class UnitConversionTests
    {
        private static readonly UnitConversionCore Core = new UnitConversionCore(new CachedUnitConversionDataContext());

        [Fact]
        public void CatalogueListsTheUnitsAUnitConvertsTo()
        {
            var options = Core.GetConvertibleOptions("kPa").Select(u => u.UnitAbbreviation);
            Assert.Equal(new[] { "kPa", "bar", "psi" }, options);
            Assert.Null(Core.GetConvertibleOptions("rpm"));

            var unit = Core.GetDatabaseUnit("kPa");
            Assert.Equal(("kPa", "Kilopascal", MeasurementSystem.Metric), (unit.UnitAbbreviation, unit.Description, unit.MeasurementSystem));
            Assert.Equal("No unit", Core.GetDatabaseUnit("furlong").Description);
        }

        [Fact]
        public void ConvertsValuesDifferencesAndRefusesUnrelatedUnits()
        {
            Assert.Equal(14.503773773, Core.GetDoubleConversion("kPa", "PSI")(100), 9);
            Assert.Equal(212, Core.GetDoubleConversion("degC", "degF")(100), 9);
            Assert.Equal(100, Core.GetDoubleConversion("degF", "degC")(212), 9);
            Assert.Equal(18, Core.GetDoubleCoefficient("degC", "degF")(10), 9);

            Assert.Null(Core.GetDoubleConversion("kPa", "degF"));
            Assert.Null(Core.GetDoubleConversion("kPa", "furlong"));
        }

        [Fact]
        public void ShowsAValueInTheMeasurementSystemOfTheGlobalSetting()
        {
            var conversion = DILocator.Instance.One<IUnitConversion>();
            var core = Assert.IsType<UnitConversionCore>(conversion);

            Assert.Equal(MeasurementSystem.English, core.GlobalMeasurementSystem);
            Assert.Equal(68, core.ConvertValueToDesiredMeasurementSystemUnit(core.GlobalMeasurementSystem, 20, "degC"), 9);
            Assert.Equal("degF", core.ConvertUnitAbbreviation(core.GlobalMeasurementSystem, "degC"));
            Assert.Equal("kPa", core.ConvertUnitAbbreviation(MeasurementSystem.Metric, "psi"));
            Assert.Equal(3000, core.ConvertValueToDesiredMeasurementSystemUnit(MeasurementSystem.English, 3000, "rpm"));
        }

        [Fact]
        public void ConvertedUnitConvertsBackAndFormatsItsValue()
        {
            var celsius = Core.FromUnit("degC");
            var fahrenheit = Core.ToConvertedUnit(celsius, "degF");

            Assert.Equal(212, fahrenheit.Convert(100), 9);
            Assert.Equal(100, fahrenheit.ConvertBack(212), 9);
            Assert.Equal(18, fahrenheit.ConvertScale(10), 9);
            Assert.Equal("degF", fahrenheit.Abbreviation());
            Assert.Equal(string.Format("{0:F1} degF", 98.6f), fahrenheit.Format(98.6f));
            Assert.Null(Core.ToConvertedUnit(celsius, "psi"));
        }

        [Fact]
        public void ConvertibleGroupStepsThroughUnitsFromTheCatalogue()
        {
            var group = Core.GetConvertibleGroup("degC");
            var celsius = Core.GetDatabaseUnit("degC");

            Assert.Equal("degF", group.Next(celsius).UnitAbbreviation);
            Assert.Equal("degF", group.Previous(celsius).UnitAbbreviation);
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => group.Next(Core.GetDatabaseUnit("kPa")));
        }
    }
}
