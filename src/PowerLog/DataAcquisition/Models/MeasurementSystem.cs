/*
 * Entity pairing a measurement system id with its name.
 */
namespace DataAcquisition.Models
{
    public class MeasurementSystem
    {
        public int MeasurementSystemId { get; set; }
        public string Name { get; set; }
    }
}
