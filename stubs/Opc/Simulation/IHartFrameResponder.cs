// Simulated AMS OPC server (a host stand-in, not the product): the hook through which a simulated
// HART transmitter answers writes of a device's HART_Frame item.
namespace AmsSimulation
{
    /// <summary>
    /// Answers the HART commands that the AMS pass-through (014 AMSChannelMaster.SendandReceiveRawCmd
    /// via OPCProxyServer.WriteHARTFrameItem) writes to "/DeviceId/&lt;AMSDeviceID&gt;/Param/HART_Frame".
    /// Register one with SimulatedAmsServer.HartResponder, or name its type in the data file
    /// (root attribute HartResponder="Namespace.Type, Assembly"; public parameterless constructor).
    ///
    /// request (exactly the byte[] written to HART_Frame, OPCProxyServer.ComposeHARTCommandData):
    ///   [0] command number (low 8 bits), [1] n = number of data bytes (low 8 bits), [2..2+n) request
    ///   data bytes of the HART frame (what follows the byte count; no preambles, delimiter, address,
    ///   byte count or checksum). The channel takes command/data from the 012 frame at [11]/[13..] for
    ///   long (≥14-byte) frames and [7]/[9..] for short (10–13-byte) frames.
    /// return: the HART reply data field, i.e. what follows the byte count in a HART reply, without
    ///   checksum: [0] response code, [1] field device status, [2..] reply data bytes.
    ///   Return null when the device does not answer.
    ///
    /// The server stores [count high byte, count low byte] + returned bytes (2-byte big-endian length
    /// prefix, count = returned length) as the item's value, and every later read of the item gets
    /// that byte[] (reads before the first answer get {0, 0}). AMSChannelMaster.ProcessResponseData
    /// strips the 2 bytes, prepends delimiter..command copied from the request frame (query[5..]) plus
    /// a byte count = returned length, and appends the XOR checksum; it takes response[8] (long frame)
    /// as the response code.
    ///
    /// Write results: returned bytes → S_OK; null, no responder, or device Online="false" →
    /// 0x8004F003 (AMS HART comm error, AMSErrorCode.HART_RAWCOMMAND_COMM_ERROR1; the channel maps it to
    /// 5101); a value that is not byte[] → 0xC0040004 (bad type). Calls for one device are serialized.
    /// </summary>
    public interface IHartFrameResponder
    {
        byte[] Respond(string deviceId, byte[] request);
    }
}
