using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Network;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Hands out Modbus TCP channels (ChannelDefinition.ProviderType of the Modbus TCP connection
    /// type): one connected ModbusTcpChannelMaster per IPADDRESS:PORT, shared by the data sources
    /// of that address and replaced when its worker has stopped.
    /// </summary>
    public class ModbusTcpChannelProvider : IChannelProvider
    {
        private readonly Dictionary<string, ModbusTcpChannelMaster> _Channels = new Dictionary<string, ModbusTcpChannelMaster>();

        public IChannel GetOrCreateChannel(OperationContext context, NamedProperties connectionProperties, IDPIApplication dpiApplication, out DiagnosticInfo diagnosticInfo)
        {
            string key = connectionProperties.GetFailSafeString("IPADDRESS") + ":" + connectionProperties.GetFailSafeString("PORT");
            lock (_Channels)
            {
                ModbusTcpChannelMaster channel;
                if (_Channels.TryGetValue(key, out channel) && channel.IsRunning)
                {
                    diagnosticInfo = new DiagnosticInfo(StatusCode.GoodCode);
                    return channel;
                }
                channel = new ModbusTcpChannelMaster(connectionProperties);
                channel.Initialize(connectionProperties);
                if (!StatusCode.IsGood(channel.Connect(out diagnosticInfo)))
                {
                    _Channels.Remove(key);
                    return null;
                }
                _Channels[key] = channel;
                return channel;
            }
        }
    }
}
