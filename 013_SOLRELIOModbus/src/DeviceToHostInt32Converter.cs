/*
 * Decodes a signed 32-bit integer from four bytes of the reply stream, high byte first.
 */
using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    public class DeviceToHostInt32Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostInt32Converter(IModbusDataSource dataSource) : base(dataSource)
        {

        }
        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            int value = 0;
                int quantity = 4;
            for (int x = 0; x < quantity; x++)
            {
                value = value << 8;
                // The last shift moves the first byte into the sign bit, so bytes 0xFF, 0xFF,
                // 0xFF, 0xFE yield -2.
                value = value | (byte)messageStream.ReadByte() ;
            }

            dataItem.Value = (int)value;
        }
    }
}
