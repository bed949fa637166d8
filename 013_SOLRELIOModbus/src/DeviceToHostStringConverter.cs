/*
 * Decodes the whole buffer of the reply stream as ASCII text and strips every NUL character, so
 * zero padding in the registers does not appear in the string.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace SOLRELIO.Modbus
{
    public class DeviceToHostStringConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostStringConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {

        }
        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult modbusItem)
        {
            byte[] rawBytes = messageStream.ToArray();
            // Bytes above 0x7F decode as '?'.
            string resultString = Encoding.ASCII.GetString(rawBytes);
            modbusItem.Value = resultString.Replace("\0", "");
        }
    }
}
