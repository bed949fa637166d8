/*
 * Integer codes for the Modbus RTU and ASCII transmission modes.
 */
namespace SOLRELIO.Modbus
{
    public class ModbusTransmissionMode
    {
        public static readonly int Rtu = 0;
        public static readonly int Ascii = 1;
    }
}
