using System;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// A utility class to the status and results of an operation.
    /// </summary>
    public class ModbusErrors
    {
        #region Modbus Framework Error codes

        /// <summary>
        /// Framework codes mix decimal and hex literals; the 1000+ range overlaps SerialPortErrors
        /// values.
        /// </summary>
        public static readonly int DeviceNotFound = 1010;

        /// <summary>
        /// Modbus Time Out
        /// </summary>
        public static readonly int ModbusTimeOut = 0x000001;

        /// <summary>
        /// Modbus Invalid RTU Request
        /// </summary>
        public static readonly int InvalidRtuRequest = 0x000003;

        /// <summary>
        /// Modbus Invalid ASCII Request
        /// </summary>
        public static readonly int InvalidAsciiRequest = 0x000004;

        /// <summary>
        /// Modbus Invalid Function Code
        /// </summary>
        public static readonly int InvalidFunctionCode = 0x00005;

        /// <summary>
        /// Modbus Frame Parser Not Found Request
        /// </summary>
        public static readonly int FrameParserNotFound = 0x00006;

        /// <summary>
        /// Modbus Query Builder Not Found Request
        /// </summary>
        public static readonly int QueryBuilderNotFound = 0x00007;

        /// <summary>
        /// Modbus Device To Host Convert Not Found Request
        /// </summary>
        public static readonly int DeviceToHostConverterNotFound = 0x00008;

        /// <summary>
        /// Modbus Host To Device Convert Not Found Request
        /// </summary>
        public static readonly int HostToDeviceConverterNotFound = 0x00009;

        /// <summary>
        /// Modbus DataSource Not Found
        /// </summary>
        public static readonly int DataSourceNotFound = 10;

        /// <summary>
        /// Modbus Device Configuration Not Found
        /// </summary>
        public static readonly int DeviceConfigurationNotFound = 11;

        /// <summary>
        /// BadTimeout (1011) is distinct from ModbusTimeOut (1), and callers must pick the right
        /// one.
        /// </summary>
        public static readonly int BadTimeout = 1011;

        public static readonly int NoDataReceived = 13;

        public static readonly int DeviceFinderNotFound = 14;

        public static readonly int ReadHandlerNotDefined = 15;

        public static readonly int WriteHandlerNotDefined = 16;

        public static readonly int BadInsufficientData = 17;
        #endregion

    }

    //! Defines system error codes.
    public class SerialPortErrors
    {

        #region Modbus Serial Port Specific Error Codes

        /// <summary>
        /// Failed Write
        /// </summary>
        public static readonly int BadWriteFailed = 1000;

        /// <summary>
        /// Failed Read
        /// </summary>
        public static readonly int BadReadFailed = 1001;

        /// <summary>
        /// SerialPort Not Opened 
        /// </summary>
        public static readonly int SerialPortNotOpen = 1002;

        /// <summary>
        /// Control IO Failed 
        /// </summary>
        public static readonly int ControlIOFailed = 0x000000004;

        #endregion
    }
}
