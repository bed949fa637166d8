using System.Collections.Generic;

namespace SOLRELIO.Connection
{
    /// <summary>
    /// List of channels held by the server side.
    /// </summary>
    public class ServerConnectionList : List<INetworkChannel>
    {
        public ServerConnectionList()
            : base()
        {

        }
    }
}
