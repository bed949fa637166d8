/*
 * Turns one byte from the reply stream into a boolean coil value: zero is false and any other byte
 * is true. Only one byte is consumed, which leaves the stream positioned for the next item.
 */
using System;
using System.IO;
using DPI;

namespace SOLRELIO.Modbus
{
    public class DeviceToHostBoolConverter : DeviceToHostConverter, IDeviceToHostConverter
    {

        public DeviceToHostBoolConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            int value = messageStream.ReadByte();
            // ReadByte returns -1 once the stream is exhausted, and that case is logged with the
            // tag name.
            if (value < 0)
            {
                Log.Error("Device return negative value for " + dataItem.Tag.Name + " coil value = " + value.ToString());
            }
            dataItem.Value = value != 0;
        }
    }
}
