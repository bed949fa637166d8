/*
 * Decodes an eight-byte IEEE 754 double from the reply stream, which sends the most significant
 * byte first.
 */
using System;
using System.IO;

namespace SOLRELIO.Modbus
{
    public class DeviceToHostDoubleConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostDoubleConverter(IModbusDataSource dataSource) : base(dataSource)
        {

        }
        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {

            byte[] doubleData = new byte[8];
            // Swap bytes around as it looks like everything is fliped
            int j = 7;
            for (int i = 0; i < 8; i++)
            {
                doubleData[j--] = (byte)messageStream.ReadByte();
            }
            dataItem.Value = BitConverter.ToDouble(doubleData, 0);
        }
    }
}
