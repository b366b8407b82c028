/*
 * Measurement systems with display names; English displays as "Imperial", and NA is used whenever
 * a name matches neither Metric nor English.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace UnitConversion.Unit
{
    public enum MeasurementSystem
    {
        [Display(Name="Engineering")]
        [Description("Does not modify units")]
        NA,
        [Display(Name="Metric")]
        [Description("Convert to SI units")]
        Metric,
        [Display(Name="Imperial")]
        [Description("Convert to Freedom units")]
        English
    }
}
