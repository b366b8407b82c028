namespace Devices.Communication.Cerberus
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:status")]
    public enum BatteryStatus
    {
        
        /// <remarks/>
        Connected,
        
        /// <remarks/>
        Low,
        
        /// <remarks/>
        Missing,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:eas")]
    public enum EASEnumType
    {
        
        /// <remarks/>
        EAS_UNKNOWN,
        
        /// <remarks/>
        EAS_EGT,
        
        /// <remarks/>
        EAS_JAB,
        
        /// <remarks/>
        EAS_TT,
        
        /// <remarks/>
        EAS_O2,
        
        /// <remarks/>
        EAS_PS,
        
        /// <remarks/>
        EAS_CNG,
        
        /// <remarks/>
        EAS_G5VS,
        
        /// <remarks/>
        EAS_TSP,
        
        /// <remarks/>
        EAS_RVR,
        
        /// <remarks/>
        EAS_SOTF,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:pid")]
    [System.SerializableAttribute()]
    public enum AlertEnumType
    {
        
        /// <remarks/>
        NONE,
        
        /// <remarks/>
        LESS,
        
        /// <remarks/>
        GREATER,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:pid")]
    [System.SerializableAttribute()]
    public enum AffinityEnumType
    {
        
        /// <remarks/>
        NONE,
        
        /// <remarks/>
        DIGITAL,
        
        /// <remarks/>
        BAR,
        
        /// <remarks/>
        ROUND,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:eas")]
    [System.SerializableAttribute()]
    public enum EASMappingType
    {
        
        /// <remarks/>
        EASMappingVoltage,
        
        /// <remarks/>
        EASMappingResitive,
    }
}
