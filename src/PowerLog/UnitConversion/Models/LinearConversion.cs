/*
 * Entity for the LinearConversion table. It stores a coefficient and a constant as real-valued
 * numerator/denominator pairs and exposes the computed quotients, which are not mapped to columns.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace UnitConversion.Models
{
    [Table("LinearConversion")]
    public class LinearConversion
    {
        public long LinearConversionId { get; set; }

        public long MeasurementUnitId { get; set; }

        [Column(TypeName = "real")]
        public double CoefficientNumerator { get; set; }
        
        [Column(TypeName = "real")]
        public double CoefficientDenominator { get; set; }
        
        [NotMapped]
        public double Coefficient { get { return CoefficientNumerator / CoefficientDenominator; } }
        
        [Column(TypeName = "real")]
        public double ConstantNumerator { get; set; }
        
        [Column(TypeName = "real")]
        public double ConstantDenominator { get; set; }
        
        [NotMapped]
        public double Constant { get { return ConstantNumerator / ConstantDenominator; } }

        public virtual MeasurementUnit MeasurementUnit { get; set; }
    }
}
