namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The Modbus data table an item lives in; it selects the function code used to read it.
    /// </summary>
    public enum LocationType
    {
        /// <summary>
        /// Read/write bits (function codes 1, 5, 15).
        /// </summary>
        Coil,

        /// <summary>
        /// Read-only bits, discrete inputs (function code 2).
        /// </summary>
        InputBit,

        /// <summary>
        /// Read/write 16-bit registers (function codes 3, 6, 16).
        /// </summary>
        HoldingRegister,

        /// <summary>
        /// Read-only 16-bit registers (function code 4).
        /// </summary>
        InputRegister
    }

    /// <summary>
    /// The location types under their Modbus names.
    /// </summary>
    public static class ModbusLocationType
    {
        public const LocationType Coil = LocationType.Coil;
        public const LocationType InputBit = LocationType.InputBit;
        public const LocationType HoldingRegister = LocationType.HoldingRegister;
        public const LocationType InputRegister = LocationType.InputRegister;
    }
}
