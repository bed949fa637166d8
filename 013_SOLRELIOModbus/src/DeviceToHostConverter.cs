using System.IO;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Turns the bytes read for an item into its host value (set on the result's Value).
    /// </summary>
    public interface IDeviceToHostConverter
    {
        void Initialize();

        void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem);
    }

    /// <summary>
    /// Base of the device-to-host converters: the data source they serve. Each converter class
    /// declares its own Convert.
    /// </summary>
    public class DeviceToHostConverter
    {
        protected IModbusDataSource m_DataSource;

        public DeviceToHostConverter(IModbusDataSource dataSource)
        {
            m_DataSource = dataSource;
        }

        /// <summary>
        /// Called once when the converter is registered (the channel is open by then).
        /// </summary>
        public virtual void Initialize()
        {
        }
    }
}
