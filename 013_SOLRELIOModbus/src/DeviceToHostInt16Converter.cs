/*
 * Decodes a signed 16-bit integer from two bytes of the reply stream, high byte first.
 */
using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    public class DeviceToHostInt16Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostInt16Converter(IModbusDataSource dataSource)
            : base(dataSource)
        {

        }
        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            int value = 0;
                int quantity = 2;
            for (int x = 0; x < quantity; x++)
            {
                value = value << 8;
                value = value | (short)messageStream.ReadByte();
            }

            // The cast keeps the low 16 bits as a signed value, so bytes 0xFF, 0xFE give 0xFFFE,
            // which is -2.
            dataItem.Value = (short)value;
        }
    }
}
