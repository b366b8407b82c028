using System;
using Ixravo.Templates.Exceptions;
using Ixravo.Utils;

namespace Templates
{
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class BitMask {

  private uint startBitField;
  private uint endBitField;

  public BitMask()
  {

  }
  public BitMask(uint startBit,uint endBit)
  {
    this.StartBit = startBit;
    this.EndBit = endBit;
  }
    public ulong MaskedValue(ulong value)
    {
      ulong mask = GetMask();
      return (value & mask) >> (int)this.StartBit;
    }

    public ulong ApplyMaskedValue(ulong baseValue,ulong maskedValue)
    {
      ulong mask = GetMask();
      ulong shiftMaskedValue= maskedValue << (int)this.StartBit;
      return (baseValue & ~mask) | (shiftMaskedValue&mask);
    }
    protected ulong GetMask()
  {
      ulong mask = BitOperations.CreateBitMask((int)this.StartBit, (int)this.EndBit);
      return mask;
    }
  /// <remarks/>
  [System.Xml.Serialization.XmlAttributeAttribute()]
  public uint StartBit {
    get {
      return this.startBitField;
    }
    set {
      this.startBitField = value;
    }
  }

  /// <remarks/>
  [System.Xml.Serialization.XmlAttributeAttribute()]
  public uint EndBit {
    get {
      return this.endBitField;
    }
    set {
      this.endBitField = value;
    }
  }
}
}
