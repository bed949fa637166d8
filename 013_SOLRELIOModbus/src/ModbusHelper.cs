namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Byte-level helpers shared by the message builders, the parser and the channels.
    /// </summary>
    public static class ModbusHelper
    {
        /// <summary>
        /// Reads <paramref name="length"/> bytes as one big-endian unsigned number; for example
        /// 0x12, 0x34 gives 0x1234.
        /// </summary>
        public static int ConvertRtuToInt(byte[] buffer, int offset, int length)
        {
            int value = 0;
            for (int i = 0; i < length; i++)
            {
                value = (value << 8) | buffer[offset + i];
            }
            return value;
        }

        /// <summary>
        /// Turns the hexadecimal characters of a Modbus ASCII frame (two characters per byte, no
        /// colon, no LRC, no CR LF) into the bytes of the equivalent RTU frame.
        /// </summary>
        public static byte[] ConvertAsciiToRtu(byte[] buffer, int offset, int length)
        {
            if (length < 0)
            {
                return new byte[0];
            }
            byte[] rtu = new byte[length / 2];
            for (int i = 0; i < rtu.Length; i++)
            {
                rtu[i] = (byte)((HexValue(buffer[offset + 2 * i]) << 4) | HexValue(buffer[offset + 2 * i + 1]));
            }
            return rtu;
        }

        /// <summary>
        /// The Modbus RTU CRC-16 (polynomial 0xA001 reflected, initial value 0xFFFF) of the bytes;
        /// it is sent low byte first.
        /// </summary>
        public static ushort CRC16(byte[] buffer, int offset, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= buffer[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x0001) != 0)
                    {
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    }
                    else
                    {
                        crc = (ushort)(crc >> 1);
                    }
                }
            }
            return crc;
        }

        private static int HexValue(byte character)
        {
            if (character >= '0' && character <= '9')
            {
                return character - '0';
            }
            if (character >= 'A' && character <= 'F')
            {
                return character - 'A' + 10;
            }
            if (character >= 'a' && character <= 'f')
            {
                return character - 'a' + 10;
            }
            throw new ModbusException(ModbusErrors.InvalidAsciiRequest, "Invalid hexadecimal character in a Modbus ASCII frame");
        }
    }
}
