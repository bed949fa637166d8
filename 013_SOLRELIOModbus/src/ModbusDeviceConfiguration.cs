using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The Modbus configuration of a device: data items (dataItemSection), the read/write commands
    /// and converters by name (readCommandSection, writeCommandSection,
    /// deviceToHostConverterSection, hostToDeviceConverterSection) and tasks (taskSection).
    /// </summary>
    public interface IModbusDeviceConfiguration : IConfiguration
    {
        /// <summary>
        /// Prepares the loaded configuration for use.
        /// </summary>
        void Initialize();

        /// <summary>
        /// The definition of the data item of that name.
        /// </summary>
        /// <exception cref="ConfigurationException">No data item has that name.</exception>
        ModbusCommandDefinition GetDataItemDefinition(string name);

        /// <summary>
        /// The task of that name, or null.
        /// </summary>
        TaskDefinition GetTaskDefinition(string name);
    }

    /// <summary>
    /// The Modbus configuration loaded from the XML file of a Modbus data source (format: see
    /// ConfigXmlReader.cs; example: Config/Modbus_Transmitter.xml).
    /// </summary>
    public class ModbusDeviceConfiguration : SOLRELIO.Configuration.Configuration, IModbusDeviceConfiguration
    {
        public const string DataItemSectionName = "dataItemSection";
        public const string TaskSectionName = "taskSection";

        private Section _DataItemSection;

        /// <summary>
        /// Looks up the data item section once the files are loaded.
        /// </summary>
        public void Initialize()
        {
            _DataItemSection = GetSection(DataItemSectionName);
            if (_DataItemSection == null)
            {
                DPI.Log.Error("ModbusDeviceConfiguration: no " + DataItemSectionName + " in the configuration");
            }
        }

        public ModbusCommandDefinition GetDataItemDefinition(string name)
        {
            Section section = _DataItemSection ?? GetSection(DataItemSectionName);
            ModbusCommandDefinition definition = section == null ? null : section.GetElement(name) as ModbusCommandDefinition;
            if (definition == null)
            {
                throw new ConfigurationException(StatusCode.BadConfigurationError, name + " Modbus data item not found");
            }
            return definition;
        }

        public TaskDefinition GetTaskDefinition(string name)
        {
            Section section = GetSection(TaskSectionName);
            return section == null ? null : section.GetElement(name) as TaskDefinition;
        }
    }
}
