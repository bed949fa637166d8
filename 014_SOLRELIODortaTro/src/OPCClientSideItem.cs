namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// One item of an OPC client group: the device variable name, the OPC item name it is read and
    /// written under, the server's handles and the outcome of the last read or write.
    /// </summary>
    public class OPCClientSideItem
    {
        public OPCClientSideItem(string name, string opcName)
        {
            Name = name;
            OPCName = opcName;
        }

        public string Name { get; set; }

        public string OPCName { get; set; }

        public object ServerHandle { get; set; }

        public object ClientHandle { get; set; }

        public object Value { get; set; }

        public Opc.Da.Quality Quality { get; set; }

        public Opc.ResultID ResultID { get; set; }
    }
}
