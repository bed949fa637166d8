using System.Collections;

namespace DalraLor
{
    /// <summary>
    /// Lists the computers of the local network for NetworkList. Here there is no Windows network
    /// browsing (NetServerEnum), so the list is empty.
    /// </summary>
    public class NetworkBrowser
    {
        public ArrayList getNetworkComputers()
        {
            return new ArrayList();
        }
    }
}
