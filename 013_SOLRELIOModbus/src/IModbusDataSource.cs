using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// A data source talking Modbus to one device (ModbusDataSource): its slave address, its
    /// Modbus configuration, the commands and converters registered from it, and reads/writes of
    /// raw Modbus items for the commands and converters.
    /// </summary>
    public interface IModbusDataSource : IDataSource
    {
        /// <summary>
        /// Gets or sets the slave address (Identity ADDRESS).
        /// </summary>
        int Address { get; set; }

        IModbusDeviceConfiguration ModbusConfiguration { get; }

        /// <summary>
        /// Gets or sets the Modbus configuration file Initialize loads.
        /// </summary>
        string ConfigurationPath { get; set; }

        /// <summary>
        /// Opens the channel, loads the configuration and registers commands and converters.
        /// </summary>
        void Initialize();

        IReadCommand GetReadCommand(string name);

        IWriteCommand GetWriteCommand(string name);

        IDeviceToHostConverter GetDeviceToHostConvertor(string name);

        IHostToDeviceConverter GetHostToDeviceConvertor(string name);

        /// <summary>
        /// Reads the bytes of one raw item.
        /// </summary>
        StatusCode Read(OperationContext context, ModbusItem item, out ModbusItemValueResult result, out DiagnosticInfo diagnosticInfo);

        /// <summary>
        /// Reads the bytes of raw items (one frame per run of neighbouring addresses).
        /// </summary>
        StatusCode Read(OperationContext context, ModbusItemCollection itemCollection, out ModbusItemValueResultCollection resultCollection, out DiagnosticInfoCollection infoCollection);

        /// <summary>
        /// Writes one raw item's host value (converted by its host-to-device converter).
        /// </summary>
        StatusCode Write(OperationContext context, ModbusItemValue item, out ModbusItemResult result, out DiagnosticInfo info);
    }
}
