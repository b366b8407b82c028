/*
 * One input-to-output point of a sensor mapping. The empty constructor serves the adapters' object
 * initializers, and DeepCopy returns a separate point with the same values.
 */
namespace Devices.Communication.Cerberus.Models.EAS
{
    public class MapPoint
    {
        public MapPoint()
        {
            
        }

        public MapPoint(float input, float output)
        {
            Input = input;
            Output = output;
        }

        public float Input { get; set; }
        public float Output { get; set; }

        public MapPoint DeepCopy()
        {
            return new MapPoint()
            {
                Input = this.Input,
                Output = this.Output,
            };
        }
    }
}
