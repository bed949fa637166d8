using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DPI;
using SOLRELIO.Configuration;
using SOLRELIO.Core;

namespace SOLRELIO.Common
{
    /// <summary>
    /// The device registry of the application: AppData\Devices\DeviceRegistry.xml below the
    /// application folder (format: top of ConfigXmlReader.cs).
    /// </summary>
    public class DeviceRegistry
    {
        /// <summary>
        /// Place of the registry file, relative to the application folder.
        /// </summary>
        public const string RegistryFilePath = @"AppData\Devices\DeviceRegistry.xml";

        /// <summary>
        /// Loads the registry below the folder the application runs from.
        /// </summary>
        public DeviceRegistry()
            : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RegistryFilePath))
        {
        }

        /// <summary>
        /// Loads the registry of the package.
        /// </summary>
        public DeviceRegistry(IDPIPackage package)
            : this(package.GetFileAbsoultePath(RegistryFilePath))
        {
        }

        private DeviceRegistry(string registryFilePath)
        {
            DeviceRegistryConfiguration configuration = new DeviceRegistryConfiguration();
            if (configuration.Load(registryFilePath))
            {
                Configuration = configuration;
            }
            else
            {
                Log.Error("DeviceRegistry: could not load " + registryFilePath);
                configuration.Dispose();
            }
        }

        /// <summary>
        /// The loaded registry; null when the file could not be loaded.
        /// </summary>
        public DeviceRegistryConfiguration Configuration { get; private set; }
    }

    /// <summary>
    /// Device, channel and device-information definitions of the registry, found in any section.
    /// </summary>
    public class DeviceRegistryConfiguration : Configuration.Configuration
    {
        /// <summary>
        /// Every device definition, in file order.
        /// </summary>
        public List<DeviceDefinition> DeviceDefinitionList
        {
            get { return Elements<DeviceDefinition>().ToList(); }
        }

        /// <summary>
        /// The first device definition for these vendor and type codes, software revision and
        /// protocol ("hart", "ff"), or null.
        /// </summary>
        public DeviceDefinition GetDeviceDefinition(string vendorCode, string deviceTypeCode, string revision, string protocol)
        {
            return Elements<DeviceDefinition>().FirstOrDefault(d => d.IsMatch(vendorCode, deviceTypeCode, revision, protocol));
        }

        /// <summary>
        /// The device definition for an identity (vendor, type code, software revision, protocol).
        /// </summary>
        public DeviceDefinition GetDeviceDefinition(DeviceIdentity identity)
        {
            if (identity == null)
            {
                return null;
            }
            return GetDeviceDefinition(identity.VendorCode.ToString(CultureInfo.InvariantCulture),
                identity.DeviceTypeCode.ToString(CultureInfo.InvariantCulture),
                identity.SoftwareRevision.ToString(CultureInfo.InvariantCulture),
                identity.DeviceType.ToLower());
        }

        /// <summary>
        /// The channel definition of a connection type, or null.
        /// </summary>
        public ChannelDefinition GetChannelDefinition(string name)
        {
            return DeviceConfiguration.FindElement<ChannelDefinition>(this, "channelSection", name);
        }

        /// <summary>
        /// The device information for these vendor and type codes and protocol (empty protocol
        /// in the definition: any), or null.
        /// </summary>
        public DeviceInformationDefinition GetDeviceInformation(string vendorCode, string deviceTypeCode, string deviceType)
        {
            return Elements<DeviceInformationDefinition>().FirstOrDefault(d =>
                DeviceDefinition.IsSameCode(d.VendorCode, vendorCode)
                && DeviceDefinition.IsSameCode(d.DeviceTypeCode, deviceTypeCode)
                && (string.IsNullOrEmpty(d.DeviceType) || string.Equals(d.DeviceType.Trim(), (deviceType ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase)));
        }

        private IEnumerable<T> Elements<T>() where T : class
        {
            return Children.OfType<Section>().SelectMany(s => s.Children.OfType<T>());
        }
    }
}
