/*
 * Folds every byte in the stream's buffer into one int, high byte first.
 */
using System;
using System.Linq;
using System.IO;

namespace SOLRELIO.Modbus
{
    public class DeviceToHostInt8Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostInt8Converter(IModbusDataSource dataSource)
            : base(dataSource)
        {

        }
        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {

            // ToArray copies the whole buffer regardless of the stream position. A single byte
            // 0xFF gives 255, not -1, and when there are more than four bytes the earlier ones are
            // shifted out.
            byte[] array = messageStream.ToArray();

            int value = 0;
            foreach (byte mem in array)
            {
                value = value << 8;
                value = value | mem;
            }

            dataItem.Value = (int)value;

        }
    }
}
