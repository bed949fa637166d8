namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The steps a channel master goes through for one request.
    /// </summary>
    public enum ModbusMasterRequestState
    {
        None,
        Ready,
        Send,
        Receive,
        Retry,
        Completed
    }

    /// <summary>
    /// The fields of an incoming frame, in the order a frame pattern lists them
    /// (ModbusFrameStateMap); Ready and Error end a frame.
    /// </summary>
    public enum ModbusFrameState
    {
        None,
        Identifier,
        Protocol,
        MessageLength,
        SlaveAddress,
        FunctionCode,
        Address,
        RegisterCount,
        Exception,
        DataCount,
        ByteCount,
        Data,
        CheckByte,
        Ready,
        Error
    }

    /// <summary>
    /// What one step of processing incoming bytes achieved.
    /// </summary>
    public enum FrameProcessStatus
    {
        None,
        More,
        NotEnoughData,
        Completed,
        Error
    }
}
