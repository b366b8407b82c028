using System;
using System.Collections.Generic;


namespace Calibrations.CalibrationItems
{
    /// <summary>
    /// Names a set of parts that each place values at a row or column position.
    /// </summary>
    public class CalItemDescriptor
    {
        public String Name { get; set; }

        public List<CalItemDescriptorPart> PartList { get; set; }
    }

    /// <summary>
    /// Type says whether this part is a Row or a Column; StartRow and StartColumn give where it
    /// starts.
    /// </summary>
    public class CalItemDescriptorPart
    {
        public enum Types
        {
            Row,
            Column
        }
        public Types Type { get; set; }
        public Int32 StartRow { get; set; }
        public Int32 StartColumn { get; set; }

        //Define an array of raw values that are expanded from a Constant specification
        public Double[] RawValues { get; set; }
    }
}
