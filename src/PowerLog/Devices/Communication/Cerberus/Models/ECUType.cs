/*
 * Base identity of an ECU: acronym, protocol and numeric ID.
 */
namespace Devices.Communication.Cerberus.Models
{
    public class ECUType
    {
        public string Acronym { get; set; }

        public string Protocol { get; set; }

        public uint ID { get; set; }
    }

}
