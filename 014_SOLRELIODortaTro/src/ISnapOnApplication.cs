/*
 * Declares the Snap-On application service on top of IDPIApplication: reading features, setting up
 * the data source, checking the device, loading resources and starting an OPC server.
 */
using SOLRELIO.Common;
using SOLRELIO.Core;
using DPI.Feature;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Defines Snapon Application service
    /// </summary>
    public interface ISnapOnApplication : IDPIApplication
    {
        #region functions
        void ReadFeatures();
        bool InitializeDataSource();
        bool CheckDeviceValidity();
        void LoadResourceFile();
        bool StartOPCServer();
        /// <summary>
        /// The device definition is read-write, so implementations can swap it after construction.
        /// </summary>
        DeviceDefinition DeviceDefinition { get; set; }
        #endregion
    }
}
