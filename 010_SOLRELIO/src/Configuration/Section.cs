using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using DPI;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// A named part of a configuration; Process turns the XML of the section into element objects
    /// (class per XML tag, attributes by [ConfigXMLField]) and adds them as children. The XML format
    /// is described at the top of ConfigXmlReader.cs.
    /// </summary>
    public class Section : ConfigurationElement
    {
        protected Configuration _Configuration;

        public Section(string name, Configuration configuration)
        {
            Name = name;
            _Configuration = configuration;
        }

        /// <summary>
        /// The configuration the section belongs to.
        /// </summary>
        public Configuration Configuration
        {
            get { return _Configuration; }
        }

        /// <summary>
        /// Class of the section's direct children when the typeSection does not name their tag
        /// (the elementType of the section's declaration).
        /// </summary>
        public Type ElementType { get; set; }

        /// <summary>
        /// Reads the section element the reader stands on (or starts with) and adds its child
        /// elements.
        /// </summary>
        public virtual void Process(ConfigXmlReader reader)
        {
            XElement sectionElement = reader.ReadElement();
            if (sectionElement == null)
            {
                return;
            }
            foreach (XElement child in sectionElement.Elements())
            {
                AddChild(this, child);
            }
        }

        protected internal override Type GetChildElementType(string xmlName)
        {
            return ElementType;
        }

        /// <summary>
        /// Class for an element with tag xmlName inside parent: the typeSection entry of that name,
        /// else the parent's default child class, else ElementDefinition.
        /// </summary>
        protected virtual Type GetElementType(string xmlName, ConfigurationElement parent)
        {
            Type type = null;
            if (_Configuration != null && _Configuration.HasSection("typeSection"))
            {
                type = _Configuration.GetConfigElementType(xmlName);
                if (type != null && !typeof(IConfigurationElement).IsAssignableFrom(type))
                {
                    type = null;
                }
            }
            if (type == null && parent != null)
            {
                type = parent.GetChildElementType(xmlName);
            }
            return type ?? typeof(ElementDefinition);
        }

        /// <summary>
        /// Adds the element built from xml to parent: a named one replaces a child of that name, an
        /// unnamed one (keyed by its tag) is appended.
        /// </summary>
        protected void AddChild(ConfigurationElement parent, XElement xml)
        {
            IConfigurationElement element = CreateElement(xml, parent);
            if (element == null)
            {
                return;
            }
            if (xml.Attribute("name") != null)
            {
                parent.AddElement(element);
            }
            else
            {
                parent.AppendElement(element);
            }
        }

        /// <summary>
        /// Builds the element for xml and, below it, its children; null (logged) when its class
        /// cannot be created.
        /// </summary>
        protected virtual IConfigurationElement CreateElement(XElement xml, ConfigurationElement parent)
        {
            string tag = xml.Name.LocalName;
            Type type = GetElementType(tag, parent);
            IConfigurationElement element;
            try
            {
                element = Activator.CreateInstance(type, true) as IConfigurationElement;
            }
            catch (Exception exception)
            {
                Log.Error(string.Format("Section {0}: could not create {1} for <{2}>", Name, type, tag), exception);
                return null;
            }
            if (element == null)
            {
                Log.Error(string.Format("Section {0}: {1} for <{2}> is not a configuration element", Name, type, tag));
                return null;
            }

            Fill(element, xml);
            ConfigurationElement configurationElement = element as ConfigurationElement;
            if (configurationElement != null)
            {
                if (string.IsNullOrEmpty(configurationElement.Name))
                {
                    configurationElement.Name = tag;
                }
                ElementDefinition definition = element as ElementDefinition;
                if (definition != null && definition.Value == null && !xml.HasElements && !string.IsNullOrWhiteSpace(xml.Value))
                {
                    definition.Value = xml.Value.Trim();
                }
                foreach (XElement child in xml.Elements())
                {
                    AddChild(configurationElement, child);
                }
                configurationElement.OnLoaded();
            }
            return element;
        }

        /// <summary>
        /// Sets each property or field marked [ConfigXMLField] from the XML attribute it names
        /// (exact name first, then ignoring case).
        /// </summary>
        public static void Fill(object target, XElement xml)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            Type type = target.GetType();
            foreach (MemberInfo member in type.GetProperties(flags).Cast<MemberInfo>().Concat(type.GetFields(flags)))
            {
                ConfigXMLFieldAttribute field = (ConfigXMLFieldAttribute)Attribute.GetCustomAttribute(member, typeof(ConfigXMLFieldAttribute), true);
                if (field == null || string.IsNullOrEmpty(field.XmlName))
                {
                    continue;
                }
                XAttribute attribute = xml.Attribute(field.XmlName)
                    ?? xml.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, field.XmlName, StringComparison.OrdinalIgnoreCase));
                if (attribute == null)
                {
                    continue;
                }

                PropertyInfo property = member as PropertyInfo;
                Type valueType = property != null ? property.PropertyType : ((FieldInfo)member).FieldType;
                try
                {
                    object value = ConvertValue(attribute.Value, valueType);
                    if (property != null)
                    {
                        if (property.GetSetMethod(true) == null)
                        {
                            continue;
                        }
                        property.SetValue(target, value, null);
                    }
                    else
                    {
                        ((FieldInfo)member).SetValue(target, value);
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(string.Format("Configuration: attribute {0}=\"{1}\" of <{2}> does not fit {3}",
                        field.XmlName, attribute.Value, xml.Name.LocalName, valueType), exception);
                }
            }
        }

        private static object ConvertValue(string text, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    return null;
                }
                type = underlying;
            }
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            text = text.Trim();
            if (type == typeof(bool))
            {
                if (text == "1")
                {
                    return true;
                }
                if (text == "0" || text.Length == 0)
                {
                    return false;
                }
                return bool.Parse(text);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(Type))
            {
                return TypeDefinition.LoadType(text);
            }
            if (type.IsPrimitive && type != typeof(char) && text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return Convert.ChangeType(Convert.ToUInt64(text.Substring(2), 16), type, CultureInfo.InvariantCulture);
            }
            if (typeof(IConvertible).IsAssignableFrom(type))
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }
    }
}
