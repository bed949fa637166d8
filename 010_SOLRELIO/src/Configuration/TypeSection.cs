using System;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// A section of class names: every child is a TypeDefinition
    /// (<c>&lt;type name="X" type="Namespace.Class, Assembly"/&gt;</c>).
    /// </summary>
    public class TypeSection : Section
    {
        public TypeSection(string name, Configuration configuration)
            : base(name, configuration)
        {
        }

        protected override Type GetElementType(string xmlName, ConfigurationElement parent)
        {
            return parent == this ? typeof(TypeDefinition) : base.GetElementType(xmlName, parent);
        }
    }

    /// <summary>
    /// A section of handler classes (read/write commands, converters): every child is an
    /// ElementTypeDefinition.
    /// </summary>
    public class ElementTypeSection : Section
    {
        public ElementTypeSection(string name, Configuration configuration)
            : base(name, configuration)
        {
        }

        protected override Type GetElementType(string xmlName, ConfigurationElement parent)
        {
            return parent == this ? typeof(ElementTypeDefinition) : base.GetElementType(xmlName, parent);
        }
    }
}
