namespace SOLRELIO.Network
{
    /// <summary>
    /// Values a data source reports through GetCommunicationStatus: 0 while the device answers,
    /// 1 after a communication failure (the value the data sources set on COMMFAIL).
    /// </summary>
    public static class CommunicationStatus
    {
        public const int Connected = 0;
    }
}
