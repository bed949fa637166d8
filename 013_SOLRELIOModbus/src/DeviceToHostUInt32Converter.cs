/*
 * Decodes an unsigned 32-bit integer from four bytes of the reply stream, high byte first.
 */
using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    public class DeviceToHostUInt32Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostUInt32Converter(IModbusDataSource dataSource) : base(dataSource)
        {

        }
        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            uint value = 0;
            int quantity = 4;
            for (int x = 0; x < quantity; x++)
            {
                value = value << 8;
                // Unlike the signed converter, a set top bit stays positive: bytes 0xFF, 0xFF,
                // 0xFF, 0xFE give 4294967294.
                value = value | (byte)messageStream.ReadByte();
            }

            dataItem.Value = value;
        }
    }
}
