using System;
using System.Globalization;
using System.Text;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Turns a host value into the bytes written for an item (registers big-endian).
    /// </summary>
    public interface IHostToDeviceConverter
    {
        void Initialize();

        byte[] Convert(object value);
    }

    /// <summary>
    /// Base of the host-to-device converters: the data source they serve.
    /// </summary>
    public abstract class HostToDeviceConverter : IHostToDeviceConverter
    {
        protected IModbusDataSource m_DataSource;

        protected HostToDeviceConverter(IModbusDataSource dataSource)
        {
            m_DataSource = dataSource;
        }

        /// <summary>
        /// Called once when the converter is registered (after the device-to-host converters).
        /// </summary>
        public virtual void Initialize()
        {
        }

        public abstract byte[] Convert(object value);

        /// <summary>
        /// The low <paramref name="count"/> bytes of the value, most significant first.
        /// </summary>
        protected static byte[] BigEndian(long value, int count)
        {
            byte[] bytes = new byte[count];
            for (int i = count - 1; i >= 0; i--)
            {
                bytes[i] = (byte)(value & 0xFF);
                value >>= 8;
            }
            return bytes;
        }
    }

    /// <summary>
    /// true/false (or a non-zero number) as 0x0001/0x0000; a coil write sends 0xFF00/0x0000.
    /// </summary>
    public class HostToDeviceBoolConverter : HostToDeviceConverter
    {
        public HostToDeviceBoolConverter(IModbusDataSource dataSource) : base(dataSource) { }

        public override byte[] Convert(object value)
        {
            string text = value as string;
            bool flag = text != null
                ? text.Trim() == "1" || text.Trim().Equals("true", StringComparison.OrdinalIgnoreCase)
                : System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            return new byte[] { 0, (byte)(flag ? 1 : 0) };
        }
    }

    public class HostToDeviceByteConverter : HostToDeviceConverter
    {
        public HostToDeviceByteConverter(IModbusDataSource dataSource) : base(dataSource) { }

        public override byte[] Convert(object value)
        {
            return new[] { System.Convert.ToByte(value, CultureInfo.InvariantCulture) };
        }
    }

    public class HostToDeviceInt8Converter : HostToDeviceConverter
    {
        public HostToDeviceInt8Converter(IModbusDataSource dataSource) : base(dataSource) { }

        public override byte[] Convert(object value)
        {
            return new[] { (byte)System.Convert.ToSByte(value, CultureInfo.InvariantCulture) };
        }
    }

    public class HostToDeviceInt16Converter : HostToDeviceConverter
    {
        public HostToDeviceInt16Converter(IModbusDataSource dataSource) : base(dataSource) { }

        public override byte[] Convert(object value)
        {
            return BigEndian(System.Convert.ToInt16(value, CultureInfo.InvariantCulture), 2);
        }
    }

    public class HostToDeviceUInt16Converter : HostToDeviceConverter
    {
        public HostToDeviceUInt16Converter(IModbusDataSource dataSource) : base(dataSource) { }

        public override byte[] Convert(object value)
        {
            return BigEndian(System.Convert.ToUInt16(value, CultureInfo.InvariantCulture), 2);
        }
    }

    /// <summary>
    /// Three bytes, most significant first (-8388608..8388607).
    /// </summary>
    public class HostToDeviceInt24Converter : HostToDeviceConverter
    {
        public HostToDeviceInt24Converter(IModbusDataSource dataSource) : base(dataSource) { }

        public override byte[] Convert(object value)
        {
            return BigEndian(System.Convert.ToInt32(value, CultureInfo.InvariantCulture), 3);
        }
    }

    public class HostToDeviceInt32Converter : HostToDeviceConverter
    {
        public HostToDeviceInt32Converter(IModbusDataSource dataSource) : base(dataSource) { }

        public override byte[] Convert(object value)
        {
            return BigEndian(System.Convert.ToInt32(value, CultureInfo.InvariantCulture), 4);
        }
    }

    public class HostToDeviceUInt32Converter : HostToDeviceConverter
    {
        public HostToDeviceUInt32Converter(IModbusDataSource dataSource) : base(dataSource) { }

        public override byte[] Convert(object value)
        {
            return BigEndian(System.Convert.ToUInt32(value, CultureInfo.InvariantCulture), 4);
        }
    }

    /// <summary>
    /// IEEE 754 double, most significant byte first.
    /// </summary>
    public class HostToDeviceDoubleConverter : HostToDeviceConverter
    {
        public HostToDeviceDoubleConverter(IModbusDataSource dataSource) : base(dataSource) { }

        public override byte[] Convert(object value)
        {
            return BigEndian(BitConverter.DoubleToInt64Bits(System.Convert.ToDouble(value, CultureInfo.InvariantCulture)), 8);
        }
    }

    /// <summary>
    /// ASCII text; the frame builder pads it with NUL to the item's length.
    /// </summary>
    public class HostToDeviceStringConverter : HostToDeviceConverter
    {
        public HostToDeviceStringConverter(IModbusDataSource dataSource) : base(dataSource) { }

        public override byte[] Convert(object value)
        {
            return Encoding.ASCII.GetBytes(System.Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
        }
    }

    /// <summary>
    /// IEEE 754 float in the device's byte order: the code and order table the device-to-host
    /// float converter reads in Initialize (0 = ABCD); a code outside the table writes ABCD.
    /// </summary>
    public class HostToDeviceFloatConverter : DeviceToHostFloatConverter, IHostToDeviceConverter
    {
        public HostToDeviceFloatConverter(IModbusDataSource dataSource) : base(dataSource) { }

        public byte[] Convert(object value)
        {
            byte[] floatData = BitConverter.GetBytes(System.Convert.ToSingle(value, CultureInfo.InvariantCulture));
            uint order = _FloatByteOrders[_FloatByteOrder >= 0 && _FloatByteOrder < _FloatByteOrders.Length ? _FloatByteOrder : 0];
            return new[]
            {
                floatData[order & 0xFF],
                floatData[(order >> 8) & 0xFF],
                floatData[(order >> 16) & 0xFF],
                floatData[order >> 24]
            };
        }
    }
}
