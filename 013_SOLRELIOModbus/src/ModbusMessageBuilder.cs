using System.IO;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Turns a request frame into the bytes of a Modbus RTU message (CRC included); a TCP channel
    /// drops the CRC and puts the MBAP header in front.
    /// </summary>
    public interface IModbusMessageBuilder
    {
        byte[] BuildMessage(ModbusFrame frame);
    }

    /// <summary>
    /// Common part of the builders: slave address, function code, address, then the CRC.
    /// </summary>
    public abstract class ModbusMessageBuilder : IModbusMessageBuilder
    {
        public byte[] BuildMessage(ModbusFrame frame)
        {
            MemoryStream message = new MemoryStream();
            message.WriteByte(frame.SlaveAddress);
            message.WriteByte(frame.FunctionCode);
            WriteWord(message, frame.Address);
            WriteBody(message, frame);
            byte[] data = message.ToArray();
            ushort crc = ModbusHelper.CRC16(data, 0, data.Length);
            message.WriteByte((byte)(crc & 0xFF));
            message.WriteByte((byte)(crc >> 8));
            return message.ToArray();
        }

        /// <summary>
        /// Writes what follows the address.
        /// </summary>
        protected abstract void WriteBody(MemoryStream message, ModbusFrame frame);

        protected static void WriteWord(MemoryStream message, int value)
        {
            message.WriteByte((byte)((value >> 8) & 0xFF));
            message.WriteByte((byte)(value & 0xFF));
        }
    }

    /// <summary>
    /// Read requests (function codes 1-4): address and quantity.
    /// </summary>
    public class ModbusReadRequestMessageBuilder : ModbusMessageBuilder
    {
        protected override void WriteBody(MemoryStream message, ModbusFrame frame)
        {
            switch (frame.FunctionCode)
            {
                case ModbusFunctionCode.ReadCoils:
                case ModbusFunctionCode.ReadDiscreteInputs:
                case ModbusFunctionCode.ReadHoldingRegisters:
                case ModbusFunctionCode.ReadInputRegisters:
                    WriteWord(message, frame.Quantity);
                    break;
                default:
                    throw new ModbusException(ModbusErrors.InvalidFunctionCode, "Not a read function code: " + frame.FunctionCode);
            }
        }
    }

    /// <summary>
    /// Write requests: single coil/register (5, 6) carry the two value bytes of Data; multiple
    /// coils/registers (15, 16) carry quantity, byte count and Data.
    /// </summary>
    public class ModbusWriteRequestMessageBuilder : ModbusMessageBuilder
    {
        protected override void WriteBody(MemoryStream message, ModbusFrame frame)
        {
            byte[] data = frame.Data ?? new byte[0];
            switch (frame.FunctionCode)
            {
                case ModbusFunctionCode.WriteSingleCoil:
                case ModbusFunctionCode.WriteSingleRegister:
                    if (data.Length != 2)
                    {
                        throw new ModbusException(ModbusErrors.BadInsufficientData, "A single write needs two data bytes");
                    }
                    message.Write(data, 0, 2);
                    break;
                case ModbusFunctionCode.WriteMultipleCoils:
                case ModbusFunctionCode.WriteMultipleRegisters:
                    WriteWord(message, frame.Quantity);
                    message.WriteByte((byte)data.Length);
                    message.Write(data, 0, data.Length);
                    break;
                default:
                    throw new ModbusException(ModbusErrors.InvalidFunctionCode, "Not a write function code: " + frame.FunctionCode);
            }
        }
    }
}
