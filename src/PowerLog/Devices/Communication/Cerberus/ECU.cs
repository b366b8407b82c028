using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Devices.Communication.Cerberus
{

    [GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "urn:tuning")]
    public class ECUSupport : ECUType
    {
        private Tune[] tuneSupportField;

        private Tune[] customTunesField;

        private bool supportedField;

        private bool hasBackupField;

        private bool hasCustomTuneField;

        private bool allowCustomTuneField;

        private bool hasCalUpdateField;

        private bool hasEmergencyTuneField;

        private bool hasParametersField;

        private bool hasQuickAdjustField;

        private bool allowParametersField;

        private bool tuneAppliedField;

        private string statusField;

        private string lastTuneWrittenNameField;

        private TuneModeEnumType lastTuneWrittenTypeField;

        [XmlArray(Order = 0)]
        [XmlArrayItem(IsNullable = false)]
        public Tune[] TuneSupport
        {
            get
            {
                return this.tuneSupportField;
            }
            set
            {
                this.tuneSupportField = value;
            }
        }

        [XmlArray(Order = 1)]
        [XmlArrayItem(IsNullable = false)]
        public Tune[] CustomTunes
        {
            get
            {
                return this.customTunesField;
            }
            set
            {
                this.customTunesField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool Supported
        {
            get
            {
                return this.supportedField;
            }
            set
            {
                this.supportedField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool HasBackup
        {
            get
            {
                return this.hasBackupField;
            }
            set
            {
                this.hasBackupField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool HasCustomTune
        {
            get
            {
                return this.hasCustomTuneField;
            }
            set
            {
                this.hasCustomTuneField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool AllowCustomTune
        {
            get
            {
                return this.allowCustomTuneField;
            }
            set
            {
                this.allowCustomTuneField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool HasCalUpdate
        {
            get
            {
                return this.hasCalUpdateField;
            }
            set
            {
                this.hasCalUpdateField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool HasEmergencyTune
        {
            get
            {
                return this.hasEmergencyTuneField;
            }
            set
            {
                this.hasEmergencyTuneField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool HasParameters
        {
            get
            {
                return this.hasParametersField;
            }
            set
            {
                this.hasParametersField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool HasQuickAdjust
        {
            get
            {
                return this.hasQuickAdjustField;
            }
            set
            {
                this.hasQuickAdjustField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool AllowParameters
        {
            get
            {
                return this.allowParametersField;
            }
            set
            {
                this.allowParametersField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public bool TuneApplied
        {
            get
            {
                return this.tuneAppliedField;
            }
            set
            {
                this.tuneAppliedField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Status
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

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string LastTuneWrittenName
        {
            get
            {
                return this.lastTuneWrittenNameField;
            }
            set
            {
                this.lastTuneWrittenNameField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public TuneModeEnumType LastTuneWrittenType
        {
            get
            {
                return this.lastTuneWrittenTypeField;
            }
            set
            {
                this.lastTuneWrittenTypeField = value;
            }
        }
    }

    [GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "urn:tuning")]
    public class Tune
    {

        private string descriptionField;

        private string baseNameField;

        private string displayNameField;

        private string tuneTypeField;

        private string filenameField;

        private ulong tuneidField;

        private string tuneCalidField;

        private bool octane93Field;

        private bool octane91Field;

        private bool octane87Field;

        private bool mPGField;

        private bool cAIField;

        private bool pulleyField;

        private bool allowSpeedLimitField;

        private bool allowTireField;

        private bool allowGearField;

        public Tune()
        {
            this.octane93Field = false;
            this.octane91Field = false;
            this.octane87Field = false;
            this.mPGField = false;
            this.cAIField = false;
            this.pulleyField = false;
            this.allowSpeedLimitField = true;
            this.allowTireField = true;
            this.allowGearField = true;
        }

        [XmlElementAttribute(Order = 0)]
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
        public string BaseName
        {
            get
            {
                return this.baseNameField;
            }
            set
            {
                this.baseNameField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string DisplayName
        {
            get
            {
                return this.displayNameField;
            }
            set
            {
                this.displayNameField = value;
            }
        }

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

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string TuneCalid
        {
            get
            {
                return this.tuneCalidField;
            }
            set
            {
                this.tuneCalidField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Octane93
        {
            get
            {
                return this.octane93Field;
            }
            set
            {
                this.octane93Field = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Octane91
        {
            get
            {
                return this.octane91Field;
            }
            set
            {
                this.octane91Field = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Octane87
        {
            get
            {
                return this.octane87Field;
            }
            set
            {
                this.octane87Field = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool MPG
        {
            get
            {
                return this.mPGField;
            }
            set
            {
                this.mPGField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool CAI
        {
            get
            {
                return this.cAIField;
            }
            set
            {
                this.cAIField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Pulley
        {
            get
            {
                return this.pulleyField;
            }
            set
            {
                this.pulleyField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool AllowSpeedLimit
        {
            get
            {
                return this.allowSpeedLimitField;
            }
            set
            {
                this.allowSpeedLimitField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool AllowTire
        {
            get
            {
                return this.allowTireField;
            }
            set
            {
                this.allowTireField = value;
            }
        }

        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool AllowGear
        {
            get
            {
                return this.allowGearField;
            }
            set
            {
                this.allowGearField = value;
            }
        }
    }
}
