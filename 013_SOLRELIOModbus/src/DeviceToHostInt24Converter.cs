/*
 * Decodes a signed 24-bit integer from three bytes of the reply stream, high byte first, and
 * stores it as an int.
 */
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
                // Three big-endian bytes; the result is sign-extended below, so 0xFFFFFF reads
                // as -1.
                value = value | ((byte)messageStream.ReadByte());
            }

            // Shifting left and then arithmetically right copies bit 23 into the top byte, so
            // 0x800000 becomes -8388608 while 0x7FFFFF stays 8388607.
            dataItem.Value = (value << 8) >> 8;
        }
    }
}
