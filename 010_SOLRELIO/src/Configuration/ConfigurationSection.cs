using System;
using System.Reflection;
using System.Xml.Linq;
using DPI;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// The configSections section: each <c>&lt;section name="" type="" elementType=""/&gt;</c> creates
    /// a section of that class in the configuration, unless one of that name exists already.
    /// The declarations are kept as its children (TypeDefinition).
    /// </summary>
    public class ConfigurationSection : Section
    {
        public ConfigurationSection(string name, Configuration configuration)
            : base(name, configuration)
        {
        }

        public override void Process(ConfigXmlReader reader)
        {
            XElement sectionsElement = reader.ReadElement();
            if (sectionsElement == null)
            {
                return;
            }
            foreach (XElement declaration in sectionsElement.Elements())
            {
                TypeDefinition definition = new TypeDefinition();
                Fill(definition, declaration);
                if (string.IsNullOrEmpty(definition.Name))
                {
                    Log.Error("configSections: a section declaration without a name in " + reader.Filename);
                    continue;
                }
                AddElement(definition);
                if (_Configuration == null || _Configuration.HasSection(definition.Name))
                {
                    continue;
                }

                Section section = CreateSection(definition);
                if (section != null)
                {
                    string elementType = (string)declaration.Attribute("elementType");
                    if (!string.IsNullOrEmpty(elementType))
                    {
                        section.ElementType = TypeDefinition.LoadType(elementType);
                    }
                    _Configuration.AddSection(section);
                }
            }
        }

        /// <summary>
        /// A new section of the declared class (plain Section when no type is given); null (logged)
        /// when the class cannot be created.
        /// </summary>
        private Section CreateSection(TypeDefinition definition)
        {
            Type sectionType = string.IsNullOrEmpty(definition.TypeName) ? typeof(Section) : definition.ObjectType;
            if (sectionType == null || !typeof(Section).IsAssignableFrom(sectionType))
            {
                Log.Error(string.Format("configSections: {0} of section {1} is not a section class", definition.TypeName, definition.Name));
                return null;
            }
            try
            {
                return (Section)Activator.CreateInstance(sectionType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                    null, new object[] { definition.Name, _Configuration }, null);
            }
            catch (Exception exception)
            {
                Log.Error(string.Format("configSections: could not create section {0} of {1}", definition.Name, definition.TypeName), exception);
                return null;
            }
        }
    }
}
