using System;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Thrown when a Modbus message cannot be built or parsed, or when a device answers with an
    /// exception reply; ErrorCode holds the device's exception code or a ModbusErrors code.
    /// </summary>
    public class ModbusException : Exception
    {
        public ModbusException(int errorCode)
            : this(errorCode, "Modbus error " + errorCode)
        {
        }

        public ModbusException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets the exception code.
        /// </summary>
        public int ErrorCode { get; private set; }
    }
}
