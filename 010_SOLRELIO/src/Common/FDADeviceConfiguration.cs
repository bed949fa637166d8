using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
    /// <summary>
    /// A device's FDA configuration: variables, enumerations, groups, types, formatters and
    /// validators.
    /// </summary>
    public class FDADeviceConfiguration : Configuration.Configuration
    {
        /// <summary>
        /// The enumeration of that name (enumerationSection first, then any section), or null.
        /// </summary>
        public EnumerationDefinition GetEnumeration(string name)
        {
            return DeviceConfiguration.FindElement<EnumerationDefinition>(this, "enumerationSection", name);
        }

        /// <summary>
        /// The variable of that name (variableSection first, then any section), or null.
        /// </summary>
        public FDAVariableDefinition GetDataItemTag(string name)
        {
            return DeviceConfiguration.FindElement<FDAVariableDefinition>(this, "variableSection", name);
        }
    }
}
