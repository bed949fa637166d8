namespace SOLRELIO.Network
{
    /// <summary>
    /// Connects data sources for a connection type (ChannelDefinition.DeviceConnectorType, built
    /// with the application as its constructor argument).
    /// </summary>
    public interface IDataSourceConnector
    {
    }

    /// <summary>
    /// A channel held by the server side (ServerConnectionList).
    /// </summary>
    public interface INetworkChannel
    {
    }

    /// <summary>
    /// The connection service a client device is attached to.
    /// </summary>
    public interface INetworkService
    {
    }
}
