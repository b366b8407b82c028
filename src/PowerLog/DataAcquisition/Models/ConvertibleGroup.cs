/*
 * Entity pairing a convertible group id with its name.
 */
namespace DataAcquisition.Models
{
    public class ConvertibleGroup
    {
        public int ConvertibleGroupId { get; set; }
        public string Name { get; set; }
    }
}
