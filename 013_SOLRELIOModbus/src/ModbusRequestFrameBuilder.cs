using System;
using System.Linq;
using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Builds the read request frame for a run of neighbouring items of one location type.
    /// </summary>
    public interface IModbusReadRequestFrameBuilder
    {
        ModbusFrame BuildFrame(int slaveAddress, ModbusItemCollection items);
    }

    /// <summary>
    /// Builds the write request frame for one item and its host value.
    /// </summary>
    public interface IModbusWriteRequestFrameBuilder
    {
        ModbusFrame BuildFrame(int slaveAddress, ModbusItemValue item);
    }

    /// <summary>
    /// Read frames: coils FC1, input bits FC2, holding registers FC3, input registers FC4; the
    /// quantity spans from the first item's address to the end of the last item.
    /// </summary>
    public class ModbusReadRequestFrameBuilder : IModbusReadRequestFrameBuilder
    {
        protected IModbusDataSource _DataSource;

        public ModbusReadRequestFrameBuilder(IModbusDataSource dataSource)
        {
            _DataSource = dataSource;
        }

        public ModbusFrame BuildFrame(int slaveAddress, ModbusItemCollection items)
        {
            if (items == null || items.Count == 0)
            {
                throw new ConfigurationException(StatusCode.BadConfigurationError, "No Modbus items to read");
            }
            ModbusCommandDefinition first = items[0].Tag;
            ModbusCommandDefinition last = items[items.Count - 1].Tag;
            ModbusFrame frame = new ModbusFrame { SlaveAddress = (byte)slaveAddress, Address = first.Address };
            switch (first.LocationType)
            {
                case LocationType.Coil:
                    frame.FunctionCode = ModbusFunctionCode.ReadCoils;
                    frame.Quantity = last.Address + 1 - first.Address;
                    break;
                case LocationType.InputBit:
                    frame.FunctionCode = ModbusFunctionCode.ReadDiscreteInputs;
                    frame.Quantity = last.Address + 1 - first.Address;
                    break;
                case LocationType.InputRegister:
                    frame.FunctionCode = ModbusFunctionCode.ReadInputRegisters;
                    frame.Quantity = last.Address + RegisterCount(last.Length) - first.Address;
                    break;
                default:
                    frame.FunctionCode = ModbusFunctionCode.ReadHoldingRegisters;
                    frame.Quantity = last.Address + RegisterCount(last.Length) - first.Address;
                    break;
            }
            return frame;
        }

        private static int RegisterCount(int length)
        {
            return Math.Max(1, (length + 1) / 2);
        }
    }

    /// <summary>
    /// Write frames: a coil FC5 (0xFF00 for a non-zero value), one holding register FC6, more
    /// registers FC16. The value is converted by the item's host-to-device converter and fitted to
    /// the item's length (numbers padded in front, text with NUL behind).
    /// </summary>
    public class ModbusWriteRequestFrameBuilder : IModbusWriteRequestFrameBuilder
    {
        protected IModbusDataSource _DataSource;

        public ModbusWriteRequestFrameBuilder(IModbusDataSource dataSource)
        {
            _DataSource = dataSource;
        }

        public ModbusFrame BuildFrame(int slaveAddress, ModbusItemValue item)
        {
            ModbusCommandDefinition tag = item.Tag;
            ModbusFrame frame = new ModbusFrame { SlaveAddress = (byte)slaveAddress, Address = tag.Address };
            if (tag.LocationType == LocationType.InputBit || tag.LocationType == LocationType.InputRegister)
            {
                throw new ConfigurationException(StatusCode.BadConfigurationError, tag.Name + " is read-only (" + tag.LocationType + ")");
            }
            IHostToDeviceConverter converter = _DataSource.GetHostToDeviceConvertor(tag.HostToDeviceConverter);
            byte[] bytes;
            try
            {
                bytes = converter.Convert(item.Value);
            }
            catch (Exception ex)
            {
                throw new ConfigurationException(StatusCode.BadDeviceWriteError,
                    string.Format("Cannot convert {0} for {1}: {2}", item.Value, tag.Name, ex.Message));
            }

            if (tag.LocationType == LocationType.Coil)
            {
                frame.FunctionCode = ModbusFunctionCode.WriteSingleCoil;
                frame.Data = bytes.Any(b => b != 0) ? new byte[] { 0xFF, 0x00 } : new byte[] { 0x00, 0x00 };
                frame.DataCount = 2;
                return frame;
            }

            bool text = converter is HostToDeviceStringConverter;
            int length = tag.Length > 0 ? tag.Length : bytes.Length;
            length += length % 2;
            byte[] data = new byte[length];
            if (text)
            {
                Array.Copy(bytes, 0, data, 0, Math.Min(bytes.Length, length));
            }
            else
            {
                int count = Math.Min(bytes.Length, length);
                Array.Copy(bytes, bytes.Length - count, data, length - count, count);
            }
            frame.Data = data;
            frame.DataCount = data.Length;
            frame.Quantity = data.Length / 2;
            frame.FunctionCode = frame.Quantity == 1 ? ModbusFunctionCode.WriteSingleRegister : ModbusFunctionCode.WriteMultipleRegisters;
            return frame;
        }
    }
}
