using SOLRELIO.Common;
using SOLRELIO.Core;

namespace SOLRELIO.Network
{
    /// <summary>
    /// Hands out the channel for a connection type: ChannelFactory creates one provider per
    /// CONNECTION_TYPE (ChannelDefinition.ProviderType) and asks it for a channel.
    /// </summary>
    public interface IChannelProvider
    {
        /// <summary>
        /// Returns the channel serving <paramref name="connectionProperties"/>, reusing an open one
        /// or creating and starting a new one; a failure is reported in
        /// <paramref name="diagnosticInfo"/>.
        /// </summary>
        IChannel GetOrCreateChannel(OperationContext context, NamedProperties connectionProperties, IDPIApplication dpiApplication, out DiagnosticInfo diagnosticInfo);
    }
}
