using System.Linq;

namespace Templates
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Function : Parameter, Templates.Interfaces.IHasBaseParameterInfo
    {
        private AxisDescription[] axisDescriptionField;

        private string commentField;

        private Groups groupsField;

        private Permissions permissionsField;

        private uint quadrantField;

        public AxisDescription KeyColumnAxis => AxisDescription.FirstOrDefault(x => x.Axis == AxisLocationEnum.Y_Axis);

        public AxisDescription ValueColumnAxis => AxisDescription.FirstOrDefault(x => x.Axis == AxisLocationEnum.X_Axis);

        public AxisDescription LabelsColumnAxis => AxisDescription.FirstOrDefault(x => x.Labels != null);

        public override bool AddressOverlaps(long otherAddress, int length)
        {
            bool ColumnOverlaps(AxisDescription column)
            {
                return AddressOverlaps(column, otherAddress, length);
            }
            return ColumnOverlaps(this.ValueColumnAxis) || ColumnOverlaps(this.KeyColumnAxis);
        }

        protected bool AddressOverlaps(AxisDescription columnAxis, long otherAddress, int length)
        {
            if (columnAxis == null)
            {
                return false;
            }
            var columnMemInfo = columnAxis.MemoryInfo;
            var columnStepping = (uint)(columnMemInfo.StepCountSpecified ? columnAxis.MemoryInfo.StepCount : 0);


            int columnDataTypeSize = columnMemInfo.DataTypeSize;
            long columnStartAddress = columnMemInfo.LongAddress;

            if (columnStepping == 0)
            {
                long columnLength = columnDataTypeSize * columnAxis.Count;
                return otherAddress + length - 1 >= columnStartAddress && !(columnStartAddress + columnLength - 1 < otherAddress);
            }

            long currentAddress = columnStartAddress;
            for (int i = 0; i < columnAxis.Count; i++)
            {
                if (otherAddress + length - 1 >= currentAddress && currentAddress + columnDataTypeSize - 1 >= otherAddress)
                {
                    return true;
                }

                currentAddress += columnDataTypeSize + columnStepping;
            }

            return false;
        }

        public override uint XAxisLength => (uint)AxisDescription.Length;

        public override uint YAxisLength => ValueColumnAxis.Count;


        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AxisDescription")]
        public AxisDescription[] AxisDescription
        {
            get
            {
                return this.axisDescriptionField;
            }
            set
            {
                this.axisDescriptionField = value;
            }
        }

        /// <remarks/>
        public string Comment
        {
            get
            {
                return this.commentField;
            }
            set
            {
                this.commentField = value;
            }
        }

        /// <remarks/>
        public Groups Groups
        {
            get
            {
                return this.groupsField;
            }
            set
            {
                this.groupsField = value;
            }
        }

        /// <remarks/>
        public Permissions Permissions
        {
            get
            {
                return this.permissionsField;
            }
            set
            {
                this.permissionsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint Quadrant
        {
            get
            {
                return this.quadrantField;
            }
            set
            {
                this.quadrantField = value;
            }
        }
    }
}
