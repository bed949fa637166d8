using DPI.Localization;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Network;
using SOLRELIO.UI;

namespace SOLRELIO.Core
{
    /// <summary>
    /// An application built on the framework: its container, package, resources, device registry,
    /// data source and device (implemented by DPIApplication).
    /// </summary>
    public interface IDPIApplication
    {
        IDPIContainer Container { get; set; }
        IDPIPackage Package { get; set; }
        IResourceProvider ResourceProvider { get; set; }
        DeviceRegistry DeviceRegistry { get; set; }
        IDataSource DataSource { get; set; }
        IDevice Device { get; set; }

        /// <summary>
        /// Builds the device on the data source and registers it in the container; false when it
        /// could not be built.
        /// </summary>
        bool BuildDevice();
    }
}
