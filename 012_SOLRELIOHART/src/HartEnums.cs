namespace SOLRELIO.HART
{
    /// <summary>
    /// Address form of a HART frame: short (one polling-address byte) or long (five-byte unique
    /// address).
    /// </summary>
    public enum HartFrameType
    {
        Short,
        Long
    }

    /// <summary>
    /// Master bit of the first address byte: 0x80 for the primary master, 0 for the secondary.
    /// </summary>
    public enum HartMasterType : byte
    {
        SecondaryMaster = 0x00,
        PrimaryMaster = 0x80
    }

    /// <summary>
    /// Start delimiter of a HART frame; bit 0x80 marks the long address form.
    /// </summary>
    public enum HartDelimiter : byte
    {
        MasterToSlave = 0x02,
        MasterToSlaveLong = 0x82,
        SlaveToMaster = 0x06,
        SlaveToMasterLong = 0x86
    }

    /// <summary>
    /// Direction used to look up the command that carries an item.
    /// </summary>
    public enum CommandType
    {
        READ,
        WRITE
    }

    /// <summary>
    /// Response codes of the first reply data byte that still count as a good reply.
    /// </summary>
    public static class CommErrorCode
    {
        public const byte ERR_NONE = 0;
        public const byte ERR_INVALID_SELECTION = 2;
    }
}
