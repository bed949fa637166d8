using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
    /// <summary>
    /// A device variable (data item): <c>&lt;variable name="" label="" dataType="" typeOf="" enum=""
    /// unit="" .../&gt;</c>, with PropertyDefinition children (Unit, Enum, StandardUnit).
    /// </summary>
    [Serializable]
    public class VariableDefinition : ElementDefinition
    {
        private string _Enum;

        /// <summary>
        /// Data type name (Bool, Byte, Int, Int32, UInt16, UInt32, Float, Double, String, Date...).
        /// </summary>
        [ConfigXMLField("dataType")]
        public string DataType { get; set; }

        /// <summary>
        /// Name of the enumeration of the values: the enum attribute, else the value of the Enum
        /// property child.
        /// </summary>
        [ConfigXMLField("enum")]
        public string Enum
        {
            get
            {
                if (string.IsNullOrEmpty(_Enum))
                {
                    PropertyDefinition property = GetElement("Enum") as PropertyDefinition;
                    if (property != null)
                    {
                        return property.Value;
                    }
                }
                return _Enum;
            }
            set { _Enum = value; }
        }

        /// <summary>
        /// Whether the enumeration items are shown sorted.
        /// </summary>
        [ConfigXMLField("isSort")]
        public bool IsSort { get; set; }

        [ConfigXMLField("formatString")]
        public string FormatString { get; set; }

        /// <summary>
        /// Resource key of the fixed unit text.
        /// </summary>
        [ConfigXMLField("unit")]
        public string Unit { get; set; }

        /// <summary>
        /// Resource key of a text put before the label.
        /// </summary>
        [ConfigXMLField("prefixLabel")]
        public string PrefixLabel { get; set; }

        protected internal override Type GetChildElementType(string xmlName)
        {
            return typeof(PropertyDefinition);
        }
    }

    /// <summary>
    /// A variable of the FDA (device) configuration.
    /// </summary>
    [Serializable]
    public class FDAVariableDefinition : VariableDefinition
    {
    }

    /// <summary>
    /// A variable whose children are its enumeration items (ElementDefinitions with name, value, label).
    /// </summary>
    [Serializable]
    public class EnumVariableDefinition : FDAVariableDefinition
    {
        protected internal override Type GetChildElementType(string xmlName)
        {
            return xmlName == "property" ? typeof(PropertyDefinition) : typeof(EnumItemDefinition);
        }
    }

    /// <summary>
    /// A named value attached to a definition: <c>&lt;property name="Unit" value="PVUnit"/&gt;</c>.
    /// </summary>
    [Serializable]
    public class PropertyDefinition : ElementDefinition
    {
    }
}
