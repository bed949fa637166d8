using System.Collections.Generic;

using SOLRELIO.Common;
using SOLRELIO.Core;
using DPI.Util;


namespace SOLRELIO.Network
{
    /// <summary>
    /// A channel factory.
    /// </summary>
    public abstract class ChannelFactory
    {
        #region Data Members

        /// <summary>
        /// The channel provider map.
        /// </summary>
        private static Dictionary<string, IChannelProvider> _ChannelProviderMap = new Dictionary<string, IChannelProvider>();

        #endregion

        /// <summary>
        /// Gets the channel provider.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="dpiApplication">The DPI application.</param>
        /// <returns>A channel provider.</returns>
        public static IChannelProvider GetChannelProvider(string name, IDPIApplication dpiApplication)
        {
            // Providers are cached per connection type name in a static map that is shared by
            // every application instance and guarded by a lock, so concurrent first calls for one
            // name create a single instance.
            lock (_ChannelProviderMap)
            {
                if (!_ChannelProviderMap.ContainsKey(name))
                {
                    ChannelDefinition channelDefinition = dpiApplication.DeviceRegistry.Configuration.GetChannelDefinition(name);
                    if (channelDefinition != null)
                    {
                        System.Type providerType = TypeLoader.LoadType(channelDefinition.ProviderType);
                        if (providerType != null)
                        {
                            IChannelProvider channelProvider = System.Activator.CreateInstance(providerType) as IChannelProvider;
                            // A failed lookup is not cached, so a missing definition, an unloadable
                            // type or a type that does not implement IChannelProvider is tried again
                            // on every call.
                            if (channelProvider != null)
                            {
                                _ChannelProviderMap[name] = channelProvider;
                            }
                        }
                    }
                }

                if (_ChannelProviderMap.ContainsKey(name))
                {
                    return _ChannelProviderMap[name];
                }
            
                // Null means no provider could be made for this name; callers must check it.
                return null;
            }
        }

        /// <summary>
        /// Gets the channel.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="connectionProperties">The connection properties.</param>
        /// <param name="dpiApplication">The DPI application.</param>
        /// <param name="diagnosticInfo">The diagnostic info.</param>
        /// <returns>A channel.</returns>
        public static IChannel GetChannel(OperationContext context, NamedProperties connectionProperties, IDPIApplication dpiApplication, out DiagnosticInfo diagnosticInfo)
        {
            diagnosticInfo = null;

            // Without a CONNECTION_TYPE entry there is no provider to pick, so the result is null
            // and diagnosticInfo stays null.
            if (connectionProperties.ContainsKey("CONNECTION_TYPE"))
            {
                string connectionType = connectionProperties["CONNECTION_TYPE"];
                IChannelProvider channelProvider = GetChannelProvider(connectionType, dpiApplication);

                if (channelProvider != null)
                {
                    // The provider decides whether an existing channel is reused or a new one is
                    // made, and it fills diagnosticInfo.
                    return channelProvider.GetOrCreateChannel(context, connectionProperties, dpiApplication, out diagnosticInfo);
                }
            }

            return null;
        }
        
        /// <summary>
        /// Gets the device finder.
        /// </summary>
        /// <param name="connectionProperties">The connection properties.</param>
        /// <param name="dpiApplication">The DPI application.</param>
        /// <returns>A device finder.</returns>
        public static IDeviceFinder GetDeviceFinder(NamedProperties connectionProperties, IDPIApplication dpiApplication)
        {
            IDeviceFinder deviceFinder = null;
            // Throws when the properties are null or empty, before any configuration lookup.
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionString");
            string connectionType = connectionProperties.GetValueAsString("CONNECTION_TYPE");
            ChannelDefinition channelDefinition = dpiApplication.DeviceRegistry.Configuration.GetChannelDefinition(connectionType);

            if (channelDefinition != null)
            {
                System.Type deviceFinderType = TypeLoader.LoadType(channelDefinition.DeviceFinderType);

                // The finder type must have a constructor taking the application; a null type from
                // TypeLoader, or no such constructor, makes CreateInstance throw instead of
                // returning null.
                IDeviceFinder newDeviceRecord = System.Activator.CreateInstance(deviceFinderType, new object[] { dpiApplication }) as IDeviceFinder;
                if (newDeviceRecord != null)
                {
                    deviceFinder = newDeviceRecord;
                }
            }

            // Null when no channel definition exists for the connection type, or when the created
            // object does not implement IDeviceFinder.
            return deviceFinder;
        }

        /// <summary>
        /// Gets the device connector.
        /// </summary>
        /// <param name="connectionProperties">The connection properties.</param>
        /// <param name="dpiApplication">The DPI application.</param>
        /// <returns>A device connector.</returns>
        public static IDataSourceConnector GetDeviceConnector(NamedProperties connectionProperties, IDPIApplication dpiApplication)
        {
            IDataSourceConnector deviceConnector = null;

            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");
            string connectionType = connectionProperties.GetValueAsString("CONNECTION_TYPE");
            ChannelDefinition channelDefinition = dpiApplication.DeviceRegistry.Configuration.GetChannelDefinition(connectionType);

            if (channelDefinition != null)
            {
                // As with the finder, the connector type needs a constructor taking the
                // application, and a null type makes CreateInstance throw.
                System.Type deviceConnectorType = TypeLoader.LoadType(channelDefinition.DeviceConnectorType);

                // The as cast gives null when the created object does not implement
                // IDataSourceConnector.
                deviceConnector = System.Activator.CreateInstance(deviceConnectorType, new object[] { dpiApplication }) as IDataSourceConnector;
                return deviceConnector;
            }

            return deviceConnector;
        }
    }
}
