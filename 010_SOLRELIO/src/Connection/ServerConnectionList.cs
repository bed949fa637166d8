/*
 * A plain list of network channels, adding nothing beyond List.
 */
using System.Collections.Generic;
using SOLRELIO.Network;

namespace SOLRELIO.Connection
{
    public class ServerConnectionList : List<INetworkChannel>
    {
        public ServerConnectionList()
            : base()
        {

        }
    }
}
