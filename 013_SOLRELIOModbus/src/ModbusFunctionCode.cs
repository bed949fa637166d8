namespace SOLRELIO.Modbus
{

    /// <summary>
    /// Modbus Function Codes
    /// </summary>
    public class ModbusFunctionCode
    {
        /// <summary>
        /// Function Code
        /// </summary>
        public const byte ReadCoils = 0x1;

        /// <summary>
        ///Function Code
        /// </summary>
        public const byte ReadDiscreteInputs = 0x2;

        /// <summary>
        /// Function Code
        /// </summary>
        public const byte ReadHoldingRegisters = 0x3;

        /// <summary>
        /// Function Code
        /// </summary>
        public const byte ReadInputRegisters = 0x4;

        /// <summary>
        /// Function Code
        /// </summary>
        public const byte WriteSingleCoil = 0x5;

        /// <summary>
        /// Function Code
        /// </summary>
        public const byte WriteSingleRegister = 0x6;
        
        /// <summary>
        ///Function Code
        /// </summary>
        public const byte ReadExceptionStatus = 0x7;

        /// <summary>
        ///Function Code
        /// </summary>
        public const byte Diagnostics = 0x8;
        
        /// <summary>
        /// Function Code
        /// </summary>
        public const byte WriteMultipleCoils = 0xF;

        /// <summary>
        /// Function Code
        /// </summary>
        public const byte WriteMultipleRegisters = 0x10;

        /// <summary>
        /// Function codes from the Modbus application protocol; 0xFF is not a protocol code and is
        /// used here to mark an error.
        /// </summary>
        public const byte ReadWriteMultipleRegister = 0x17;

        public const byte Error = 0xFF;
    }

    /// <summary>
    /// Exception codes returned by a device in an exception response.
    /// </summary>
    public class ModbusExceptions
    {
        /// <summary>
        /// Exception Code
        /// </summary>
        public static readonly byte FunctionCodeNotSupported = 0x01;

        public static readonly byte QuantityOfInputOutsideRange = 0x02;

        public static readonly byte StartAddressOrQualityInputNotOK = 0x03;

        public static readonly byte ReadDiscreateInputNotOK = 0x04;
    }

}
