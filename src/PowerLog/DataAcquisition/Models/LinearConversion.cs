/*
 * Entity holding a coefficient and a constant, linked to a measurement unit by id.
 */
namespace DataAcquisition.Models
{
    public class LinearConversion
    {
        public int LinearConversionId { get; set; }
        public int MeasurementUnitId { get; set; }
        public double Coefficient { get; set; }
        public double Constant { get; set; }
    }
}
