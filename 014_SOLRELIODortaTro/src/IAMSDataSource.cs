using System;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Access Type of AMS variables
    /// </summary>
    public enum AccessType { Read = 0, Write = 1 }

    /// <summary>
    /// Defines service to get data and communictaion with field device
    /// </summary>
    public interface IAMSDataSource : IDataSource
    {
        DDConfiguration DDConfiguration { get; set; }
        string ConfigurationPath { get; set; }
        string DDConfigurationPath { get; set; }
        /// <summary>
        /// Initialize is given the channel used to talk to the device, alongside the configuration
        /// members above.
        /// </summary>
        void Initialize(IChannel channelMaster);
    }
}
