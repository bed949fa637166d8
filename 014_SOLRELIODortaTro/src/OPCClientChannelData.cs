namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Query data for the AMS channel: the group to read or write.
    /// </summary>
    public class OPCClientChannelData
    {
        public OPCClientGroup OPCClientGroup { get; set; }

        public AccessType AccessType { get; set; }
    }
}
