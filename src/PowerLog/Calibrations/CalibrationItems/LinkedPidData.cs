/*
 * Describes a linked PID entry: its name, whether it is a PID or DMR, the axis it belongs to, and
 * a priority. A new instance has no name, the UNKNOWN type, the value axis and priority zero.
 */
using System;

namespace Calibrations.CalibrationItems
{
    [Serializable]
    public class LinkedPidData
    {
        public enum LinkPidType
        {
            PID,
            DMR,
            UNKNOWN,
        }

        public enum LinkPidAxisType
        {
            XAxis,
            YAxis,
            ValueAxis        
        }

        public LinkedPidData()
        {
            Name = null;
            PidType = LinkPidType.UNKNOWN;
            Axis = LinkPidAxisType.ValueAxis;
            Priority = 0;
        }

        public virtual string Name { get; set; }

        public LinkPidType PidType { get; set; }

        public LinkPidAxisType Axis { get; set; }

        public int Priority { get; set; }
    }
}
