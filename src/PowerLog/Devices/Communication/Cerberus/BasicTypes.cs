using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Devices.Communication.Cerberus
{


    [GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "urn:pid")]
    public class Pid
    {

        private PidLabels[] labelsField;

        private ulong idField;

        private ushort bytesField;

        private ushort packedOffsetField;

        private ushort packedSizeField;

        private bool signedField;

        private string nameField;

        private string descriptionField;

        private ushort precisionField;

        private string unitField;

        private float slopeField;

        private float offsetField;

        private float minField;

        private float maxField;

        private string moduleField;

        private string groupField;

        private PidEnumType typeField;

        private uint channelField;

        private float bottomRangeField;

        private float topRangeField;

        private float majorTickField;

        private float minorTickField;

        private TickUnitEnumType tickDefaultUnitField;

        private float warnValueField;

        private float alertValueField;

        private AlertEnumType alertTypeField;

        private int priorityField;

        private AffinityEnumType gaugeAffinityField;

        private string acronymField;

        private string aliasField;

        private bool visibleField;

        private string defaultLabelField;

        private string setNameField;

    
        [XmlElementAttribute("Labels", Order = 0)]
        public PidLabels[] Labels
        {
            get
            {
                return this.labelsField;
            }
            set
            {
                this.labelsField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public ulong Id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public ushort Bytes
        {
            get
            {
                return this.bytesField;
            }
            set
            {
                this.bytesField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public ushort PackedOffset
        {
            get
            {
                return this.packedOffsetField;
            }
            set
            {
                this.packedOffsetField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public ushort PackedSize
        {
            get
            {
                return this.packedSizeField;
            }
            set
            {
                this.packedSizeField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool Signed
        {
            get
            {
                return this.signedField;
            }
            set
            {
                this.signedField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public ushort Precision
        {
            get
            {
                return this.precisionField;
            }
            set
            {
                this.precisionField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Unit
        {
            get
            {
                return this.unitField;
            }
            set
            {
                this.unitField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public float Slope
        {
            get
            {
                return this.slopeField;
            }
            set
            {
                this.slopeField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public float Offset
        {
            get
            {
                return this.offsetField;
            }
            set
            {
                this.offsetField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public float Min
        {
            get
            {
                return this.minField;
            }
            set
            {
                this.minField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public float Max
        {
            get
            {
                return this.maxField;
            }
            set
            {
                this.maxField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Module
        {
            get
            {
                return this.moduleField;
            }
            set
            {
                this.moduleField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Group
        {
            get
            {
                return this.groupField;
            }
            set
            {
                this.groupField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public PidEnumType Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public uint Channel
        {
            get
            {
                return this.channelField;
            }
            set
            {
                this.channelField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public float BottomRange
        {
            get
            {
                return this.bottomRangeField;
            }
            set
            {
                this.bottomRangeField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public float TopRange
        {
            get
            {
                return this.topRangeField;
            }
            set
            {
                this.topRangeField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public float MajorTick
        {
            get
            {
                return this.majorTickField;
            }
            set
            {
                this.majorTickField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public float MinorTick
        {
            get
            {
                return this.minorTickField;
            }
            set
            {
                this.minorTickField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public TickUnitEnumType TickDefaultUnit
        {
            get
            {
                return this.tickDefaultUnitField;
            }
            set
            {
                this.tickDefaultUnitField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public float WarnValue
        {
            get
            {
                return this.warnValueField;
            }
            set
            {
                this.warnValueField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public float AlertValue
        {
            get
            {
                return this.alertValueField;
            }
            set
            {
                this.alertValueField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public AlertEnumType AlertType
        {
            get
            {
                return this.alertTypeField;
            }
            set
            {
                this.alertTypeField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public int Priority
        {
            get
            {
                return this.priorityField;
            }
            set
            {
                this.priorityField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public AffinityEnumType GaugeAffinity
        {
            get
            {
                return this.gaugeAffinityField;
            }
            set
            {
                this.gaugeAffinityField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Acronym
        {
            get
            {
                return this.acronymField;
            }
            set
            {
                this.acronymField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Alias
        {
            get
            {
                return this.aliasField;
            }
            set
            {
                this.aliasField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool Visible
        {
            get
            {
                return this.visibleField;
            }
            set
            {
                this.visibleField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string DefaultLabel
        {
            get
            {
                return this.defaultLabelField;
            }
            set
            {
                this.defaultLabelField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string SetName
        {
            get
            {
                return this.setNameField;
            }
            set
            {
                this.setNameField = value;
            }
        }
    }

    [GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "urn:pid")]
    public class PidLabels
    {

        private float valueField;

        private string labelField;
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public float Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Label
        {
            get
            {
                return this.labelField;
            }
            set
            {
                this.labelField = value;
            }
        }
    }


    [GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlIncludeAttribute(typeof(ECUTuneSelectResp))]
    [XmlIncludeAttribute(typeof(ECUTuneSelect))]
    [XmlIncludeAttribute(typeof(ECUSupport))]
    [XmlIncludeAttribute(typeof(GetAdditionalJuiceParam))]
    [XmlIncludeAttribute(typeof(SetJuiceParam))]
    [XmlIncludeAttribute(typeof(ResetParam))]
    [XmlIncludeAttribute(typeof(AdjustParam))]
    [XmlIncludeAttribute(typeof(SetParam))]
    [XmlIncludeAttribute(typeof(ECUParam))]
    [XmlIncludeAttribute(typeof(DisplayECU))]
    [XmlIncludeAttribute(typeof(ECU))]
    [XmlIncludeAttribute(typeof(ECUInfo))]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "urn:bt")]
    public class ECUType
    {

        private string acronymField;

        private string protocolField;

        private uint idField;
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Acronym
        {
            get
            {
                return this.acronymField;
            }
            set
            {
                this.acronymField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Protocol
        {
            get
            {
                return this.protocolField;
            }
            set
            {
                this.protocolField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public uint ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
    }

    [GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "urn:tuning")]
    public class ECUTuneSelectResp : ECUType
    {

        private int statusField;

    
        [XmlElementAttribute(Order = 0)]
        public int Status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }
    }

    [GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "urn:tuning")]
    public class ECUTuneSelect : ECUType
    {
    
        private TuneSelect tuneField;
    
        [XmlElementAttribute(Order = 0)]
        public TuneSelect Tune
        {
            get
            {
                return this.tuneField;
            }
            set
            {
                this.tuneField = value;
            }
        }
    }

    [GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "urn:tuning")]
    public class TuneSelect
    {

        private string tuneTypeField;

        private string filenameField;

        private ulong tuneidField;
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string TuneType
        {
            get
            {
                return this.tuneTypeField;
            }
            set
            {
                this.tuneTypeField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Filename
        {
            get
            {
                return this.filenameField;
            }
            set
            {
                this.filenameField = value;
            }
        }
    
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public ulong Tuneid
        {
            get
            {
                return this.tuneidField;
            }
            set
            {
                this.tuneidField = value;
            }
        }
    }
}
