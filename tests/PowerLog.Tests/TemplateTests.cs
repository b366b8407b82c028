using Ixravo.Templates;
using Ixravo.Templates.Formulas;
using PowerCal.Interfaces.Enums;
using System;
using System.IO;
using System.Linq;
using Templates;
using Templates.Parsers;
using Templates.Requests;
using Templates.Validation;
using Xunit;

namespace PowerLog.Tests
{
    public class TemplateTests
    {
        private static string TemplateData(string name) => LogFileTests.DataFile(Path.Combine("Templates", name));

        private static Template Parse(string name)
        {
            using (var stream = File.OpenRead(TemplateData(name)))
            {
                return new XmlTemplateParser().Parse(new TemplateFile { Template = stream });
            }
        }

        private static string TemplateFolder(params string[] names)
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            foreach (var name in names)
            {
                File.Copy(TemplateData("E38AB.xml"), Path.Combine(folder, name));
            }
            return folder;
        }

        [Fact]
        public void ParsesATemplateAndValidatesItAfterFillingItsDefaults()
        {
            var template = Parse("E38AB.xml");

            var scalar = Assert.IsType<Scalar>(template.Parameters.Items[0]);
            var map = Assert.IsType<Templates.Map>(template.Parameters.Items[1]);
            var function = Assert.IsType<Templates.Function>(template.Parameters.Items[2]);
            Assert.Equal(("Idle speed", 0x1A0L, 2), (scalar.Name, scalar.MemoryInfo.LongAddress, scalar.MemoryInfo.DataTypeSize));
            Assert.Equal((0x300L, 1u, true), (function.KeyColumnAxis.MemoryInfo.LongAddress, function.KeyColumnAxis.MemoryInfo.StepCount, function.KeyColumnAxis.MemoryInfo.StepCountSpecified));
            Assert.False(function.ValueColumnAxis.MemoryInfo.StepCountSpecified);
            Assert.Equal((2u, 4u), (function.XAxisLength, function.YAxisLength));
            // Key axis bytes sit at 0x300, 0x302, 0x304, 0x306; value axis words fill 0x310..0x317.
            Assert.True(function.AddressOverlaps(0x304, 1));
            Assert.False(function.AddressOverlaps(0x305, 1));
            Assert.True(function.AddressOverlaps(0x317, 4));
            Assert.False(function.AddressOverlaps(0x318, 4));

            TemplateValidator.NormalizeToSchema(template);
            Assert.Equal(Template.DefaultDisplayFormat, scalar.Configuration.DisplayFormat);
            Assert.Equal("0.0", map.Configuration.DisplayFormat);
            Assert.Equal("", Assert.Single(scalar.Groups.Group).Name);
            Assert.Equal(new[] { "", "Load" }, map.Normalizer.Select(n => n.Header));
            Assert.Equal(new[] { "Coolant", "" }, function.AxisDescription.Select(a => a.Header));
            Assert.True(TemplateValidator.Validate(template));

            var example = Parse(Path.Combine("..", "Calibrations", "E38AB.xml")); // the example's own template
            TemplateValidator.NormalizeToSchema(example);
            Assert.True(TemplateValidator.Validate(example));
        }

        [Fact]
        public void ReportsATemplateThatBreaksTheSchema()
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.False(TemplateValidator.Validate(Parse("Broken.xml")));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Validation errors for Broken:", output.ToString());
            Assert.Contains("'Name'", output.ToString());
        }

        [Fact]
        public void FindsATemplateByTheShortPcmNameFirstThenTheFullName()
        {
            var folder = TemplateFolder("E38AB.xml", "E92LONG.xml");
            var repository = new PowerCalTemplateRepository(folder, new XmlTemplateParser());

            var request = new TemplateRequest("E38AB1234", CalibrationOem.PCM);
            var template = repository.GetTemplate(request);
            Assert.Equal(("E38AB", Path.Combine(folder, "E38AB.xml")), (template.Name, template.Path));
            Assert.Equal("E38AB", request.TemplateName);

            request = new TemplateRequest("E92LONG", CalibrationOem.PCM);
            Assert.True(repository.TemplateExists(request));
            Assert.Equal("E92LONG", repository.GetTemplate(request).Name);

            Assert.False(repository.TemplateExists(new TemplateRequest("E38AB1234", CalibrationOem.Unknown)));
            var missing = Assert.Throws<Exception>(() => repository.GetTemplate(new TemplateRequest("E40XY9", CalibrationOem.PCM)));
            Assert.StartsWith("Template: E40XY9 (", missing.Message);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ReadsTheVersionOfAnXmlAndATplTemplate()
        {
            var folder = TemplateFolder("E38AB.xml");
            File.WriteAllBytes(Path.Combine(folder, "E92CD.tpl"), new byte[] { 0, 3, 1, 0, 7, 2, 0xFF });
            var repository = new BasicTemplateRepository(folder);

            var xml = repository.GetTemplateVersion(repository.GetTemplatePath(new TemplateRequest("E38AB9", CalibrationOem.PCM)));
            Assert.Equal(("2.5", "0.0"), (xml.TemplateVersion, xml.EncryptionVersion));

            var tplPath = repository.GetTemplatePath(new TemplateRequest("E92CD", CalibrationOem.PCM));
            Assert.Equal(Path.Combine(folder, "E92CD.tpl"), tplPath);
            var tpl = repository.GetTemplateVersion(tplPath);
            Assert.Equal(("7.2", "3.1"), (tpl.TemplateVersion, tpl.EncryptionVersion));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ReadsTheVersionOfAnXmlTemplateWhereACommaSeparatesTheDecimals()
        {
            var folder = TemplateFolder("E38AB.xml");
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var xml = new BasicTemplateRepository(folder).GetTemplateVersion(Path.Combine(folder, "E38AB.xml"));
                Assert.Equal("2.5", xml.TemplateVersion);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TurnsTemplateFormulasIntoAFormulaThatConverts()
        {
            var map = (Templates.Map)Parse("E38AB.xml").Parameters.Items[1];

            var formula = Assert.IsType<TextFormula>(map.Formulas.ToIFormula());
            Assert.Equal(("x*0.5-2.35e1", "(x+23.5)*2"), (formula.PhysicalFormula, formula.InverseFormula));
            var conversion = new Calibrations.CalibrationItems.Conversions.ExpressionConversion(formula.PhysicalFormula, formula.InverseFormula);
            Assert.Equal(26.5, conversion.ToPhysical(100), 9);
            Assert.Equal(100, conversion.ToRaw(typeof(byte), 26.5));

            var back = new Formulas(formula);
            Assert.Equal(formula.PhysicalFormula, ((TextFormula)back.ToIFormula()).PhysicalFormula);
        }

        [Fact]
        public void ReadsAndWritesABitField()
        {
            var field = new BitMask(4, 7);
            Assert.Equal(0xCUL, field.MaskedValue(0xABCD));
            Assert.Equal(0xAB3DUL, field.ApplyMaskedValue(0xABCD, 0x3));
            Assert.Equal(0xAB0DUL, field.ApplyMaskedValue(0xABCD, 0x30));
            Assert.Equal(ulong.MaxValue, new BitMask(0, 63).MaskedValue(ulong.MaxValue));
        }
    }
}
