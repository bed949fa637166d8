// Replaces the OPC .NET API (only the members this project calls): URL, ConnectData,
// ItemIdentifier, IdentifiedResult.
using System;
using System.Net;

namespace Opc
{
    /// <summary>Server address such as "opcda://PLANT1/AMS.OPCServer.1".</summary>
    [Serializable]
    public class URL
    {
        private readonly string _url;

        public URL(string url)
        {
            _url = url ?? string.Empty;
            string rest = _url;
            int schemeEnd = rest.IndexOf("://", StringComparison.Ordinal);
            if (schemeEnd >= 0)
            {
                Scheme = rest.Substring(0, schemeEnd);
                rest = rest.Substring(schemeEnd + 3);
            }
            else
            {
                Scheme = string.Empty;
            }
            int slash = rest.IndexOf('/');
            HostName = slash >= 0 ? rest.Substring(0, slash) : rest;
            Path = slash >= 0 ? rest.Substring(slash + 1) : string.Empty;
        }

        internal string Scheme { get; private set; }
        internal string HostName { get; private set; }
        internal string Path { get; private set; }

        public override string ToString()
        {
            return _url;
        }
    }

    /// <summary>Credentials, proxy and licence key handed to Server.Connect. The key is not checked.</summary>
    [Serializable]
    public class ConnectData
    {
        public ConnectData(NetworkCredential credentials, WebProxy proxy)
        {
            Credentials = credentials;
            Proxy = proxy;
        }

        internal NetworkCredential Credentials { get; private set; }
        internal WebProxy Proxy { get; private set; }

        public string LicenseKey { get; set; }
    }

    /// <summary>Names an item; the handles are set by client and server.</summary>
    [Serializable]
    public class ItemIdentifier
    {
        public ItemIdentifier()
        {
        }

        public ItemIdentifier(string itemName)
        {
            ItemName = itemName;
        }

        public string ItemName { get; set; }
        public object ClientHandle { get; set; }
        public object ServerHandle { get; set; }
    }

    /// <summary>Outcome of an operation on one item.</summary>
    [Serializable]
    public class IdentifiedResult : ItemIdentifier
    {
        public ResultID ResultID { get; set; }
    }
}
