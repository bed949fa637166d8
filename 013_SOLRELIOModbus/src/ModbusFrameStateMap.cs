using System;
using System.Collections.Generic;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The order in which the fields of an incoming frame arrive. A channel walks the generic TCP
    /// pattern (MBAP header, slave address, function code) and, once the function code is known,
    /// the pattern of that function's reply.
    /// </summary>
    public static class ModbusFrameStateMap
    {
        /// <summary>
        /// The MBAP header (transaction id, protocol id, length), then the unit id and the function
        /// code.
        /// </summary>
        public static readonly ModbusFrameState[] GenericTcpPattern =
        {
            ModbusFrameState.Identifier,
            ModbusFrameState.Protocol,
            ModbusFrameState.MessageLength,
            ModbusFrameState.SlaveAddress,
            ModbusFrameState.FunctionCode
        };

        /// <summary>
        /// Reads of bits and registers: byte count, data.
        /// </summary>
        private static readonly ModbusFrameState[] ReadPattern =
        {
            ModbusFrameState.ByteCount,
            ModbusFrameState.Data,
            ModbusFrameState.CheckByte
        };

        /// <summary>
        /// Single writes echo address and value (the channel sets the data count to 2).
        /// </summary>
        private static readonly ModbusFrameState[] WriteSinglePattern =
        {
            ModbusFrameState.Address,
            ModbusFrameState.Data,
            ModbusFrameState.CheckByte
        };

        /// <summary>
        /// Multiple writes answer address and quantity.
        /// </summary>
        private static readonly ModbusFrameState[] WriteMultiplePattern =
        {
            ModbusFrameState.Address,
            ModbusFrameState.RegisterCount,
            ModbusFrameState.CheckByte
        };

        /// <summary>
        /// Exception replies carry one exception code byte.
        /// </summary>
        private static readonly ModbusFrameState[] ExceptionPattern =
        {
            ModbusFrameState.Exception,
            ModbusFrameState.Data,
            ModbusFrameState.CheckByte
        };

        /// <summary>
        /// Returns an enumerator over the given pattern (call MoveNext for the first state).
        /// </summary>
        public static IEnumerator<ModbusFrameState> GetEnumerator(IEnumerable<ModbusFrameState> pattern)
        {
            return pattern.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator over the reply pattern of a function code; an exception reply
        /// (bit 0x80) of a known function gets the exception pattern.
        /// </summary>
        /// <exception cref="NotImplementedException">The function code is not supported.</exception>
        public static IEnumerator<ModbusFrameState> GetEnumerator(byte functionCode)
        {
            ModbusFrameState[] pattern = GetPattern((byte)(functionCode & 0x7F));
            if ((functionCode & 0x80) != 0)
            {
                pattern = ExceptionPattern;
            }
            return GetEnumerator(pattern);
        }

        private static ModbusFrameState[] GetPattern(byte functionCode)
        {
            switch (functionCode)
            {
                case ModbusFunctionCode.ReadCoils:
                case ModbusFunctionCode.ReadDiscreteInputs:
                case ModbusFunctionCode.ReadHoldingRegisters:
                case ModbusFunctionCode.ReadInputRegisters:
                    return ReadPattern;
                case ModbusFunctionCode.WriteSingleCoil:
                case ModbusFunctionCode.WriteSingleRegister:
                    return WriteSinglePattern;
                case ModbusFunctionCode.WriteMultipleCoils:
                case ModbusFunctionCode.WriteMultipleRegisters:
                    return WriteMultiplePattern;
                default:
                    throw new NotImplementedException(string.Format("Modbus function code 0x{0:X2} is not supported", functionCode));
            }
        }
    }
}
