using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SOLRELIO.HART
{
    /// <summary>
    /// One parameter of a HART request or reply: a name, a byte length, a HartDataType and a value,
    /// packed big-endian as HART sends it.
    /// </summary>
    public class HartParameter
    {
        public HartParameter(string name, int length, string dataType)
        {
            _Name = name;
            _Length = length;
            _DataType = dataType;
        }

        public HartParameter(string name, int length, string dataType, object value)
            : this(name, length, dataType)
        {
            _Value = value;
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private int _Length;
        public int Length
        {
            get { return _Length; }
            set { _Length = value; }
        }

        private string _DataType;
        public string DataType
        {
            get { return _DataType; }
            set { _DataType = value; }
        }

        private object _Value;
        public object Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        /// <summary>
        /// Exactly Length bytes. Numbers are right-aligned (big-endian), text is left-aligned and
        /// padded with spaces; a null value packs as zeros.
        /// </summary>
        public byte[] Pack()
        {
            // Every branch returns exactly _Length bytes, so a request's layout never depends on
            // the value.
            byte[] buffer = new byte[_Length];
            if (_Value == null)
            {
                return buffer;
            }
            switch (_DataType)
            {
                case HartDataType.Packed:
                    return PackAscii(Convert.ToString(_Value, CultureInfo.InvariantCulture), _Length);
                case HartDataType.String:
                    return PackString(Convert.ToString(_Value, CultureInfo.InvariantCulture), _Length);
                case HartDataType.Date:
                    DateTime date = Convert.ToDateTime(_Value, CultureInfo.InvariantCulture);
                    // One byte each: day, month, then the year counted from 1900.
                    return Fit(new byte[] { (byte)date.Day, (byte)date.Month, (byte)(date.Year - 1900) }, _Length);
                case HartDataType.Float:
                    byte[] single = BitConverter.GetBytes(Convert.ToSingle(_Value, CultureInfo.InvariantCulture));
                    // The IEEE bytes are reversed on little-endian hosts so the most significant
                    // byte goes first.
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(single);
                    }
                    return Fit(single, _Length);
                case HartDataType.Bool:
                    // Any nonzero value packs as 1.
                    return Fit(new byte[] { (byte)(ToInteger(_Value) != 0 ? 1 : 0) }, _Length);
                default:
                    // Integer types land here; the low Length bytes are kept, so 0x1234 in one
                    // byte packs as 34 and -1 in two bytes as FF FF.
                    return Fit(BigEndian(ToInteger(_Value), _Length), _Length);
            }
        }

        /// <summary>
        /// Reads Value from the bytes of this parameter, per DataType: Bool → bool, Byte → byte,
        /// Int16/Int24/Int32 → short/int (sign-extended), UInt16/UInt32 → ushort/uint,
        /// Float → float, Packed/String → string without trailing padding, Date → DateTime.
        /// </summary>
        public void Unpack(byte[] buffer)
        {
            if (buffer == null)
            {
                return;
            }
            switch (_DataType)
            {
                case HartDataType.Bool:
                    // Bool and Byte read only the last byte.
                    _Value = buffer.Length > 0 && buffer[buffer.Length - 1] != 0;
                    break;
                case HartDataType.Byte:
                    _Value = buffer.Length > 0 ? buffer[buffer.Length - 1] : (byte)0;
                    break;
                case HartDataType.Int16:
                    // The casts keep the low bits: FF FE reads as -2 for Int16 and as 65534 for
                    // UInt16.
                    _Value = (short)FromBigEndian(buffer, 2);
                    break;
                case HartDataType.Int24:
                    long int24 = FromBigEndian(buffer, 3);
                    // Sign-extends 24 bits: 0xFFFFFF reads as -1 and 0x800000 as -8388608.
                    _Value = (int)(((int24 & 0x800000) != 0) ? int24 - 0x1000000 : int24);
                    break;
                case HartDataType.Int32:
                    // The cast keeps the low 32 bits, so FF FF FF FF reads as -1.
                    _Value = (int)FromBigEndian(buffer, 4);
                    break;
                case HartDataType.UInt16:
                    _Value = (ushort)FromBigEndian(buffer, 2);
                    break;
                case HartDataType.UInt32:
                    _Value = (uint)FromBigEndian(buffer, 4);
                    break;
                case HartDataType.Float:
                    byte[] single = new byte[4];
                    // Takes the last four bytes right-aligned; a shorter buffer leaves the leading
                    // bytes zero.
                    Array.Copy(buffer, Math.Max(0, buffer.Length - 4), single, 4 - Math.Min(4, buffer.Length), Math.Min(4, buffer.Length));
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(single);
                    }
                    _Value = BitConverter.ToSingle(single, 0);
                    break;
                case HartDataType.Packed:
                    _Value = UnpackAscii(buffer);
                    break;
                case HartDataType.String:
                    // Code page 28591 maps each byte to the character of the same number, so bytes
                    // 0-255 survive Pack and Unpack; trailing spaces and NULs are removed.
                    _Value = Encoding.GetEncoding(28591).GetString(buffer).TrimEnd(' ', '\0');
                    break;
                case HartDataType.Date:
                    try
                    {
                        // Day, month and year offset are read from the first three bytes; an
                        // impossible day or month, such as 0, gives a null Value.
                        _Value = new DateTime(1900 + buffer[2], buffer[1], buffer[0]);
                    }
                    catch (ArgumentException)
                    {
                        _Value = null;
                    }
                    break;
                default:
                    // Types not listed keep a copy of the raw bytes.
                    _Value = buffer.Clone();
                    break;
            }
        }

        /// <summary>
        /// HART Packed ASCII: four 6-bit characters in three bytes, upper case, space padded.
        /// </summary>
        public static byte[] PackAscii(string text, int length)
        {
            byte[] buffer = new byte[length];
            // Four characters per three bytes: length 6 holds 8 characters and length 12 holds 16;
            // longer text is cut off.
            int characters = length * 4 / 3;
            text = (text ?? string.Empty).ToUpperInvariant().PadRight(characters);
            int bit = 0;
            for (int i = 0; i < characters; i++)
            {
                // Only the low six bits are stored, so 'A' (0x41) becomes 0x01 and space stays
                // 0x20; this is why the text is upper-cased first.
                int code = text[i] & 0x3F;
                for (int b = 5; b >= 0; b--, bit++)
                {
                    if ((code & (1 << b)) != 0)
                    {
                        // Bits fill each byte from its most significant bit down.
                        buffer[bit / 8] |= (byte)(0x80 >> (bit % 8));
                    }
                }
            }
            return buffer;
        }

        public static string UnpackAscii(byte[] buffer)
        {
            StringBuilder text = new StringBuilder();
            // Six bits per character: 3 bytes give 4 characters, 4 bytes give 5, and leftover bits
            // are ignored.
            int characters = buffer.Length * 8 / 6;
            int bit = 0;
            for (int i = 0; i < characters; i++)
            {
                int code = 0;
                for (int b = 0; b < 6; b++, bit++)
                {
                    code = (code << 1) | (((buffer[bit / 8] & (0x80 >> (bit % 8))) != 0) ? 1 : 0);
                }
                // Codes below 0x20 stand for 0x40-0x5F ('@', 'A'-'Z', ...).
                text.Append((char)(code < 0x20 ? code | 0x40 : code));
            }
            return text.ToString().TrimEnd(' ');
        }

        private static byte[] PackString(string text, int length)
        {
            // Padding first and then Fit cuts text longer than length at its end.
            byte[] buffer = Encoding.GetEncoding(28591).GetBytes((text ?? string.Empty).PadRight(length));
            return Fit(buffer, length, false);
        }

        private static long ToInteger(object value)
        {
            if (value is bool)
            {
                return ((bool)value) ? 1 : 0;
            }
            string text = value as string;
            if (text != null)
            {
                text = text.Trim();
                bool flag;
                if (bool.TryParse(text, out flag))
                {
                    return flag ? 1 : 0;
                }
                // "0x" text is read as hexadecimal; other text goes through double, which Convert
                // rounds, so "12.7" gives 13.
                if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    return Convert.ToInt64(text.Substring(2), 16);
                }
                return Convert.ToInt64(Convert.ToDouble(text, CultureInfo.InvariantCulture));
            }
            if (value is float || value is double || value is decimal)
            {
                // Rounded to the nearest integer by Convert, not truncated.
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            if (value is ulong)
            {
                // A ulong above long.MaxValue keeps its bit pattern, which BigEndian then packs
                // unchanged.
                return unchecked((long)(ulong)value);
            }
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        private static byte[] BigEndian(long value, int length)
        {
            byte[] buffer = new byte[length];
            for (int i = length - 1; i >= 0; i--)
            {
                buffer[i] = (byte)value;
                // The shift is arithmetic, so negative values fill the higher bytes with FF.
                value >>= 8;
            }
            return buffer;
        }

        private static long FromBigEndian(byte[] buffer, int size)
        {
            long value = 0;
            // Only the last size bytes count; a shorter buffer gives a smaller value with no sign
            // extension.
            int start = Math.Max(0, buffer.Length - size);
            for (int i = start; i < buffer.Length; i++)
            {
                value = (value << 8) | buffer[i];
            }
            return value;
        }

        /// <summary>
        /// Sizes bytes to length: right-aligned for numbers, left-aligned for text.
        /// </summary>
        private static byte[] Fit(byte[] bytes, int length, bool rightAligned = true)
        {
            // An array of the right length is returned without copying.
            if (bytes.Length == length)
            {
                return bytes;
            }
            byte[] buffer = new byte[length];
            int count = Math.Min(bytes.Length, length);
            if (rightAligned)
            {
                // Numbers keep their low-order bytes when shrinking and get zero bytes in front
                // when growing.
                Array.Copy(bytes, bytes.Length - count, buffer, length - count, count);
            }
            else
            {
                // Text keeps its leading bytes and gets zero bytes after it when growing.
                Array.Copy(bytes, 0, buffer, 0, count);
            }
            return buffer;
        }
    }

    /// <summary>
    /// Parameters in frame order; Find(name) answers null for an unknown name.
    /// </summary>
    public class HartParameterCollection : List<HartParameter>
    {
        public HartParameter Find(string name)
        {
            // Names are compared exactly, case included; the first match wins.
            return Find(delegate (HartParameter parameter) { return parameter.Name == name; });
        }
    }

    /// <summary>
    /// Request parameters of a HART command.
    /// </summary>
    public class HartCommandRequest
    {
        private HartParameterCollection _Parameters = new HartParameterCollection();
        public HartParameterCollection Parameters
        {
            get { return _Parameters; }
            set { _Parameters = value; }
        }
    }

    /// <summary>
    /// Reply parameters of a HART command, filled by HartCommand.Unpack.
    /// </summary>
    public class HartCommandResponse
    {
        private HartParameterCollection _Parameters = new HartParameterCollection();
        public HartParameterCollection Parameters
        {
            get { return _Parameters; }
            set { _Parameters = value; }
        }
    }
}
