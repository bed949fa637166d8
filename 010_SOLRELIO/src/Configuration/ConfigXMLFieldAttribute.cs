using System;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// Marks a property (or field) of a configuration element that is filled from the XML
    /// attribute of the given name when the element is loaded.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class ConfigXMLFieldAttribute : Attribute
    {
        public ConfigXMLFieldAttribute(string xmlName)
        {
            XmlName = xmlName;
        }

        /// <summary>
        /// Name of the XML attribute.
        /// </summary>
        public string XmlName { get; private set; }
    }
}
