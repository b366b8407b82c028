using System.Linq;

namespace Templates
{
  using System.Xml.Serialization;

  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
  public class AxisDescription {

    private object[] itemsField;

    private AxisLocationEnum axisField;

    private uint countField;

    private string headerField;

    private bool readOnlyField;

    private bool readOnlyFieldSpecified;

    private AxisValueTypeEnum axisTypeField;

    public MemoryInfo MemoryInfo => (MemoryInfo)this.Items[0];

    public Formulas Formulas=>(Formulas)this.Items[1];
    public Configuration Configuration=>(Configuration)this.Items[2];
    public Labels Labels=>this.Items.FirstOrDefault(x=>x is Labels) as Labels;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("Configuration", typeof(Configuration))]
    [System.Xml.Serialization.XmlElementAttribute("Formulas", typeof(Formulas))]
    [System.Xml.Serialization.XmlElementAttribute("Labels", typeof(Labels))]
    [System.Xml.Serialization.XmlElementAttribute("MemoryInfo", typeof(MemoryInfo))]
    public object[] Items
    {
      get
      {
        return this.itemsField;
      }
      set
      {
        this.itemsField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public AxisLocationEnum Axis
    {
      get
      {
        return this.axisField;
      }
      set
      {
        this.axisField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public uint Count
    {
      get
      {
        return this.countField;
      }
      set
      {
        this.countField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Header
    {
      get
      {
        return this.headerField;
      }
      set
      {
        this.headerField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool ReadOnly
    {
      get
      {
        return this.readOnlyField;
      }
      set
      {
        this.readOnlyField = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ReadOnlySpecified
    {
      get
      {
        return this.readOnlyFieldSpecified;
      }
      set
      {
        this.readOnlyFieldSpecified = value;
      }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public AxisValueTypeEnum AxisType
    {
      get
      {
        return this.axisTypeField;
      }
      set
      {
        this.axisTypeField = value;
      }
    }
  }
}
