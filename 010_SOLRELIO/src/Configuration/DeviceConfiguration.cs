using SOLRELIO.Common;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// A device's UI configuration: widgets, alert groups, snippets, formatters, groups and the
    /// device information.
    /// </summary>
    public class DeviceConfiguration : Configuration
    {
        /// <summary>
        /// The widget of that name from any section, or null.
        /// </summary>
        public WidgetDefinition GetWidgetDefinition(string name)
        {
            return FindElement<WidgetDefinition>(this, null, name);
        }

        /// <summary>
        /// The alert group of that name (alertSection first, then any section), or null.
        /// </summary>
        public IConfigurationElement GetAlertGroup(string name)
        {
            return FindElement<AlertGroupDefinition>(this, "alertSection", name);
        }

        /// <summary>
        /// The element of type T and that name: from the preferred section if it has one, else
        /// from the first section that has one.
        /// </summary>
        internal static T FindElement<T>(Configuration configuration, string preferredSection, string name) where T : class, IConfigurationElement
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (preferredSection != null)
            {
                Section section = configuration.GetSection(preferredSection);
                T preferred = section == null ? null : section.GetElement(name) as T;
                if (preferred != null)
                {
                    return preferred;
                }
            }
            foreach (IConfigurationElement child in configuration.Children)
            {
                Section section = child as Section;
                T element = section == null ? null : section.GetElement(name) as T;
                if (element != null)
                {
                    return element;
                }
            }
            return null;
        }
    }
}
