using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    public class DeviceToHostInt24Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostInt24Converter(IModbusDataSource dataSource) : base(dataSource)
        {

        }
        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            int value = 0;
                int quantity = 3;
            for (int x = 0; x < quantity; x++)
            {
                value = value << 8;
                // Three big-endian bytes with no sign extension, so the result always lies in
                // 0..16777215.
                value = value | ((byte)messageStream.ReadByte());
            }

            dataItem.Value = (int)value;
        }
    }
}
