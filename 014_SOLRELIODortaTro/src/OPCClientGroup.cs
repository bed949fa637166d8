using System.Collections.Generic;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Client side of one OPC group: the server subscription and the items added to it.
    /// </summary>
    public class OPCClientGroup
    {
        public string Groupname { get; set; }

        public Opc.Da.Subscription Group { get; set; }

        public List<OPCClientSideItem> ItemCollection { get; set; }
    }

    /// <summary>
    /// OPC groups created on the server, by group name.
    /// </summary>
    public class OPCClientgroupCollection : Dictionary<string, OPCClientGroup> { }
}
