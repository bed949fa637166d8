namespace SOLRELIO.Modbus
{
    /// <summary>
    /// One Modbus application data unit without its transport envelope: the slave address, the
    /// function code and the fields the function carries. Request frames are built from items and
    /// turned into messages by the message builders; response frames come from the parser (or are
    /// filled field by field by a channel while the bytes arrive).
    /// </summary>
    public class ModbusFrame
    {
        #region Properties

        /// <summary>
        /// Gets or sets the slave (unit) address.
        /// </summary>
        public byte SlaveAddress { get; set; }

        /// <summary>
        /// Gets or sets the function code; for an exception reply the code of the function that
        /// failed.
        /// </summary>
        public byte FunctionCode { get; set; }

        /// <summary>
        /// Gets or sets the first coil or register the frame addresses.
        /// </summary>
        public int Address { get; set; }

        /// <summary>
        /// Gets or sets the number of coils or registers.
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// Gets or sets the number of data bytes the frame carries.
        /// </summary>
        public int DataCount { get; set; }

        /// <summary>
        /// Gets or sets the data bytes: read replies carry the coil bits or the register bytes
        /// (big-endian), write requests the value to write.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Gets or sets whether the frame is an exception reply (function code with bit 0x80).
        /// </summary>
        public bool IsErrorFrame { get; set; }

        /// <summary>
        /// Gets or sets the exception code of an exception reply.
        /// </summary>
        public byte ErrorCode { get; set; }

        #endregion
    }
}
