/*
 * Decodes four-byte floats whose byte order on the wire is set per device. Initialize must run
 * before Convert: it builds a table of four orderings, then reads the device's
 * FloatingPointByteOrderCode item and decodes it with that tag's own converter to choose one.
 * Convert then places each incoming byte in the array slot that the chosen ordering names, and
 * BitConverter.ToSingle assembles the value.
 */
using System;
using System.Text;
using System.IO;
using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    public class DeviceToHostFloatConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        protected int _FloatByteOrder;

        protected uint[] _FloatByteOrders;

        public DeviceToHostFloatConverter(IModbusDataSource dataSource) : base(dataSource)
        {
        }


        public override void Initialize()
        {
            // Each entry packs four destination indices, lowest byte first. Entry 0 (0x00010203)
            // sends the first byte read to index 3 and the last to index 0, while entry 3 keeps
            // stream order.
            _FloatByteOrders = new uint[]
                                   {
                                       0x00010203,
                                       0x02030001,
                                       0x01000302,
                                       0x03020100
                                   };

            ModbusItem byteOrder = new ModbusItem(m_DataSource.ModbusConfiguration.GetDataItemDefinition("FloatingPointByteOrderCode"));
            DiagnosticInfo diagInfo;
            ModbusItemValueResult value;

            if (StatusCode.IsGood(m_DataSource.Read(new OperationContext(), byteOrder, out value, out diagInfo)))
            {
                if (value.Value != null)
                {
                    IDeviceToHostConverter convertor = m_DataSource.GetDeviceToHostConvertor(byteOrder.Tag.DeviceToHostConverter);
                    MemoryStream byteOrderStream = new MemoryStream(value.Value as byte[]);
                    convertor.Convert(byteOrderStream, ref value);
                }
                // A null value converts to 0, which selects the first ordering. A failed read
                // leaves the field unchanged, which is 0 if it was never set.
                _FloatByteOrder = System.Convert.ToInt32(value.Value);
            }

        }

        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            byte[] floatData = new byte[4];
            // The code must be 0 to 3; any other value throws IndexOutOfRangeException here.
            uint BOrder = this._FloatByteOrders[this._FloatByteOrder];
             /* Floating Point transmission byte order */
            floatData[BOrder & 0xFF] = (byte)messageStream.ReadByte();
            floatData[(BOrder >> 8) & 0xFF] = (byte)messageStream.ReadByte();
            floatData[(BOrder >> 16) & 0xFF] = (byte)messageStream.ReadByte();
            floatData[(BOrder >> 24)] = (byte)messageStream.ReadByte();

            dataItem.Value = BitConverter.ToSingle(floatData,0);

        }
    }
}
