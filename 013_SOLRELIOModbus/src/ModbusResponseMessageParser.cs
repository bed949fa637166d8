using System;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Turns the bytes of a reply into a frame.
    /// </summary>
    public interface IModbusMessageParser
    {
        ModbusFrame Parse(byte[] message);
    }

    /// <summary>
    /// Parses a reply that starts at the slave address: an RTU message with its CRC (checked) or
    /// the same message without CRC as a TCP channel hands it on (MBAP header removed).
    /// </summary>
    public class ModbusResponseMessageParser : IModbusMessageParser
    {
        public ModbusFrame Parse(byte[] message)
        {
            // Three bytes is the minimum: address, function code, and either the exception code or
            // the byte count.
            if (message == null || message.Length < 3)
            {
                throw new ModbusException(ModbusErrors.BadInsufficientData, "Modbus reply too short");
            }
            ModbusFrame frame = new ModbusFrame
            {
                SlaveAddress = message[0],
                FunctionCode = (byte)(message[1] & 0x7F)
            };
            int length;
            if ((message[1] & 0x80) != 0)
            {
                frame.IsErrorFrame = true;
                frame.ErrorCode = message[2];
                frame.DataCount = 1;
                frame.Data = new[] { message[2] };
                // An exception reply is 3 bytes before any CRC.
                length = 3;
            }
            else
            {
                switch (frame.FunctionCode)
                {
                    case ModbusFunctionCode.ReadCoils:
                    case ModbusFunctionCode.ReadDiscreteInputs:
                    case ModbusFunctionCode.ReadHoldingRegisters:
                    case ModbusFunctionCode.ReadInputRegisters:
                        // The byte count sets the data size, and the data starts at offset 3.
                        frame.DataCount = message[2];
                        length = 3 + frame.DataCount;
                        CheckLength(message, length);
                        frame.Data = new byte[frame.DataCount];
                        Array.Copy(message, 3, frame.Data, 0, frame.DataCount);
                        break;
                    case ModbusFunctionCode.WriteSingleCoil:
                    case ModbusFunctionCode.WriteSingleRegister:
                        // These replies echo the address and the written value: 6 bytes.
                        length = 6;
                        CheckLength(message, length);
                        frame.Address = ModbusHelper.ConvertRtuToInt(message, 2, 2);
                        frame.DataCount = 2;
                        frame.Data = new[] { message[4], message[5] };
                        break;
                    case ModbusFunctionCode.WriteMultipleCoils:
                    case ModbusFunctionCode.WriteMultipleRegisters:
                        length = 6;
                        CheckLength(message, length);
                        frame.Address = ModbusHelper.ConvertRtuToInt(message, 2, 2);
                        // These replies echo the address and quantity and carry no data.
                        frame.Quantity = ModbusHelper.ConvertRtuToInt(message, 4, 2);
                        break;
                    default:
                        throw new ModbusException(ModbusErrors.InvalidFunctionCode, "Unsupported Modbus function code " + message[1]);
                }
            }
            // Two more bytes than the frame needs: an RTU message, whose CRC must match.
            if (message.Length >= length + 2)
            {
                // The CRC covers the frame bytes and is sent low byte first. A single extra
                // trailing byte, or any bytes past the CRC, are not checked.
                ushort crc = ModbusHelper.CRC16(message, 0, length);
                if (message[length] != (byte)(crc & 0xFF) || message[length + 1] != (byte)(crc >> 8))
                {
                    throw new ModbusException(ModbusErrors.InvalidRtuRequest, "Modbus reply CRC mismatch");
                }
            }
            return frame;
        }

        private static void CheckLength(byte[] message, int length)
        {
            if (message.Length < length)
            {
                throw new ModbusException(ModbusErrors.BadInsufficientData,
                    string.Format("Modbus reply has {0} bytes, {1} expected", message.Length, length));
            }
        }
    }
}
