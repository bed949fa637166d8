namespace SOLRELIO.HART
{
    /// <summary>
    /// Represents the device status code.
    /// </summary>
    /// <CreatedDate> 07-May-12</CreatedDate>
    class DeviceStatusCode
    {
        #region Constructors
        /// <summary>
        /// Bit masks for the device status byte of a reply; each constant is one bit, so several
        /// may be set at once and must be tested with a bitwise AND.
        /// </summary>
        public DeviceStatusCode() 
        { }
        #endregion

        #region Members
        /// <summary>
        /// Device malfunction
        /// </summary>
        /// <CreatedDate>07-May-12</CreatedDate>
        public readonly static byte DEVICE_MALFUNCTION = 128;
        /// <summary>
        /// configuration has been changed 
        /// </summary>
        /// <CreatedDate>07-May-12</CreatedDate>
        public readonly static byte CONFIG_CHANGED = 64;
        /// <summary>
        /// Device has been restarted
        /// </summary>
        /// <CreatedDate>07-May-12</CreatedDate>
        public readonly static byte COLD_START = 32;
        /// <summary>
        /// Command can not be executed as intended
        /// </summary>
        /// <CreatedDate>07-May-12</CreatedDate>
        public readonly static byte MORE_STATUS = 16;
        /// <summary>
        /// PV analog channel is in fixed mode
        /// </summary>
        /// <CreatedDate>07-May-12</CreatedDate>
        public readonly static byte PV_AO_FIXED = 8;
        /// <summary>
        /// PV analog channel is saturated
        /// </summary>
        /// <CreatedDate>07-May-12</CreatedDate>
        public readonly static byte PV_AO_SATURATED = 4;
        /// <summary>
        /// Non-primary variable out of limits
        /// </summary>
        /// <CreatedDate>07-May-12</CreatedDate>
        public readonly static byte NPV_OOL = 2;
        /// <summary>
        /// Primary variable out of limits
        /// </summary>
        /// <CreatedDate>07-May-12</CreatedDate>
        public readonly static byte PV_OOL = 1;
        #endregion Members
    }
}
