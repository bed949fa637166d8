/*
 * Decodes an unsigned 16-bit integer from two bytes of the reply stream, high byte first.
 */
using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    public class DeviceToHostUInt16Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostUInt16Converter(IModbusDataSource dataSource) : base(dataSource)
        {

        }
        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            ushort value = 0;
                int quantity = 2;
            for (int x = 0; x < quantity; x++)
            {
                value = (ushort)(value << 8);
                // Masking with 0xFF keeps only the byte's bits, so bytes 0x12, 0x34 give 0x1234,
                // which is 4660.
                value = (ushort)(value | (messageStream.ReadByte() & 0x000000FF));
            }

            dataItem.Value = value;
        }
    }
}
