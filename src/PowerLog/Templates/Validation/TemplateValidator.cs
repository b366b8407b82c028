/*
 * Checks templates against the XSD schema and fills in defaults so that serialized templates do
 * not carry null values. Validate serializes a template to XML in memory, reloads it as an
 * XDocument and validates it against the schema set, writing each message to the console.
 * NormalizeToSchema walks the parameter items and dispatches on their type. Scalars and maps get
 * their display format and groups defaulted, and maps also get normalizer headers. Functions get
 * each axis configuration and header, plus their groups. Items of any other type are left
 * unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Templates.Interfaces;

namespace Templates.Validation
{
    public class TemplateValidator
    {
        /// <summary>
        /// Has no anchors, so it matches anywhere in the string: any format containing a 0 passes,
        /// e.g. "0.00" or "#,##0", while "N2" or "" fails.
        /// </summary>
        private static readonly Regex DisplayFormatValidationRegex = new Regex(@"(0*\.)?0+", RegexOptions.Compiled);

        /// <summary>
        /// Returns true if the template is valid per schema, there are no other validation checks except error checks.
        /// </summary>
        public static bool Validate(Template template)
        {
            // Set only inside the validation callback, so it stays false when the schema raises no
            // message.
            bool templateHasErrors = false;
            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Templates.Template));
                var schemaSet = Templates.Schema.XmlSchema.GetSchemaSet();
                serializer.Serialize(ms, template);
                // Rewinds to the start, because serializing left the position at the end and Load
                // would otherwise read nothing.
                ms.Seek(0, SeekOrigin.Begin);
                XDocument xdoc = XDocument.Load(ms);
                // Supplying a handler stops Validate from throwing on errors. The handler ignores
                // e.Severity, so a warning also makes the method return false.
                xdoc.Validate(schemaSet, (o, e) =>
                {
                    if (templateHasErrors == false) //only want to print once per template
                    {
                        Console.WriteLine("\nValidation errors for " + template.Name + ":\n");
                        templateHasErrors = true;
                    }

                    Console.WriteLine(e.Message);
                });
            }
            return !templateHasErrors;
        }

        /// <summary>
        /// Ensures that properties have default objects to keep serialization from returning null references.
        /// </summary>
        public static void NormalizeToSchema(Template template)
        {
            // A null template, parameter set or item array leaves everything untouched.
            if (template?.Parameters?.Items != null)
            {
                foreach (var item in template.Parameters.Items)
                {
                    if (item is Scalar scalar)
                    {
                        NormalizeScalar(scalar);
                    }
                    else if (item is Map map)
                    {
                        NormalizeMap(map);
                    }
                    else if (item is Function function)
                    {
                        NormalizeFunction(function);
                    }
                }
            }
            return;
        }

        private static void NormalizeMap(Map mapParam)
        {
            NormalizeBinaryCalInfo(mapParam);
            // The normalizer array may be null; NormalizeNormalizers returns without changes in
            // that case.
            NormalizeNormalizers(mapParam.Normalizer);
            return;
        }

        private static void NormalizeFunction(Function functionParam)
        {
            if (functionParam != null)
            {
                // A null or empty axis list skips straight to the groups step.
                if (functionParam.AxisDescription?.Any() == true)
                {
                    foreach (var axis in functionParam.AxisDescription)
                    {
                        NormalizeConfiguration(axis.Configuration);
                        if (axis.Header == null)
                        {
                            axis.Header = "";
                        }
                    }
                }
            }
            NormalizeGroups(functionParam.Groups);
            return;
        }

        private static void NormalizeScalar(Scalar scalarParam)
        {
            NormalizeBinaryCalInfo(scalarParam);
            return;
        }

        private static void NormalizeNormalizers(Normalizer[] normalizers)
        {
            if (normalizers == null)
            {
                return;
            }

            // Elements are dereferenced directly, so the array must not contain null entries.
            foreach (var normalizer in normalizers)
            {
                // Only null headers are replaced; existing headers, including empty ones, are
                // kept.
                if (normalizer.Header == null)
                {
                    normalizer.Header = "";
                }
            }
            return;
        }

        private static void NormalizeBinaryCalInfo(Interfaces.IHasBinaryCalInfo binaryCalInfoParam)
        {
            NormalizeConfiguration(binaryCalInfoParam.Configuration);
            NormalizeGroups(binaryCalInfoParam.Groups);
            return;
        }

        private static void NormalizeConfiguration(Configuration configuration)
        {
            // The configuration must not be null because it is dereferenced directly. A missing
            // format, or one with no 0 in it, is replaced by the template default.
            if (configuration.DisplayFormat == null || !DisplayFormatValidationRegex.IsMatch(configuration.DisplayFormat))
            {
                configuration.DisplayFormat = Templates.Template.DefaultDisplayFormat;
            }
            return;
        }

        private static void NormalizeGroups(Groups groups)
        {
            //if listed as null for a parameter, override with one empty item
            if (groups != null && (groups.Group == null || !groups.Group.Any()))
            {
                // A null Groups object is left null. A null or empty Group array, e.g. [], becomes
                // a single group whose name is "".
                groups.Group = new[] { new Group { Name = "" } };
            }
            return;
        }
    }
}
