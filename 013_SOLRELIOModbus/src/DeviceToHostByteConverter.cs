/*
 * Reads a single byte from the reply stream and stores it unchanged as the item's value, advancing
 * the stream by one byte.
 */
using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    public class DeviceToHostByteConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostByteConverter(IModbusDataSource dataSource) : base(dataSource)
        {

        }
        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            byte smallint = (byte)messageStream.ReadByte();
            dataItem.Value = smallint;
        }
    }
}
