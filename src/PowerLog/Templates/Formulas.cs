using Ixravo.Templates.Exceptions;
using Ixravo.Templates.Formulas;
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
    public class Formulas
    {
        private object[] itemsField;

        private ItemsChoiceType[] itemsElementNameField;

        public Formulas()
        {
        }

        public Formulas(TextFormula textFormula)
        {
            Items = new object[2];
            ItemsElementName = new ItemsChoiceType[2];
            Items[0] = textFormula.PhysicalFormula;
            ItemsElementName[0] = ItemsChoiceType.PhysicalFormula;
            Items[1] = textFormula.InverseFormula;
            ItemsElementName[1] = ItemsChoiceType.InverseFormula;
        }

        public IFormula ToIFormula()
        {
            IFormula formula = null;
            formula = ParseTextFormula();
            if (formula == null)
            {
                formula = ParseRationalCoefficientFormula();
            }
            return formula;
        }
        RationalCoefficientFormula ParseRationalCoefficientFormula()
        {
            if (Items.Any(x => x is RationalExpression))
            {
                throw new System.NotImplementedException();
            }
            return null;
        }
        TextFormula ParseTextFormula()
        {
            TextFormula retVal = null;
            string physicalFormula = null;
            string inverseFormula = null;
            for (int i = 0; i < Items.Length; i++)
            {
                if (ItemsElementName[i] == ItemsChoiceType.PhysicalFormula)
                {
                    physicalFormula = Items[i] as string;
                }
                else if (ItemsElementName[i] == ItemsChoiceType.InverseFormula)
                {
                    inverseFormula = Items[i] as string;
                }
            }
            if (physicalFormula != null && inverseFormula != null)
            {
                retVal = new TextFormula { PhysicalFormula = physicalFormula, InverseFormula = inverseFormula };
            }
            return retVal;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InverseFormula", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("PhysicalFormula", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("RationalExpression", typeof(RationalExpression))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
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
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType[] ItemsElementName
        {
            get
            {
                return this.itemsElementNameField;
            }
            set
            {
                this.itemsElementNameField = value;
            }
        }
    }
}
