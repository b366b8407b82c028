/*
 * Pairs a numeric value with its text label, as a mutable value type.
 */
namespace Devices.Communication.Cerberus.Models.Pids
{
    public struct PidLabel
    {
        public float Value;
        public string Label;
    }
}
