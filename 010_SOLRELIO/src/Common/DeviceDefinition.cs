using System;
using System.Globalization;
using System.Linq;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
    /// <summary>
    /// A device kind of the device registry: identification, the client and UI device classes with
    /// their configuration files, and a data source per connection type.
    /// </summary>
    [Serializable]
    public class DeviceDefinition : ElementDefinition
    {
        [ConfigXMLField("vendor")]
        public string Vendor { get; set; }

        [ConfigXMLField("vendorCode")]
        public string VendorCode { get; set; }

        [ConfigXMLField("deviceTypeCode")]
        public string DeviceTypeCode { get; set; }

        /// <summary>
        /// Protocol ("hart", "ff"); empty matches any.
        /// </summary>
        [ConfigXMLField("deviceType")]
        public string DeviceType { get; set; }

        [ConfigXMLField("descriptor")]
        public string Descriptor { get; set; }

        /// <summary>
        /// Lowest software revision the definition applies to; empty means no limit.
        /// </summary>
        [ConfigXMLField("minRevision")]
        public string MinRevision { get; set; }

        /// <summary>
        /// Highest software revision the definition applies to; empty means no limit.
        /// </summary>
        [ConfigXMLField("maxRevision")]
        public string MaxRevision { get; set; }

        public ClientDeviceDefinition ClientDeviceDefinition
        {
            get { return Children.OfType<ClientDeviceDefinition>().FirstOrDefault(); }
        }

        public UIDeviceDefinition UIDeviceDefinition
        {
            get { return Children.OfType<UIDeviceDefinition>().FirstOrDefault(); }
        }

        /// <summary>
        /// The data sources, one per connection type (keyed by it).
        /// </summary>
        public DataSourcesDefinition DataSources
        {
            get { return Children.OfType<DataSourcesDefinition>().FirstOrDefault(); }
        }

        /// <summary>
        /// The data source for a connection type, or null.
        /// </summary>
        public DataSourceDefinition GetDataSource(string connectionType)
        {
            DataSourcesDefinition dataSources = DataSources;
            return dataSources == null ? null : dataSources.GetElement(connectionType) as DataSourceDefinition;
        }

        /// <summary>
        /// Whether the definition is the one for these codes, protocol and revision.
        /// </summary>
        public bool IsMatch(string vendorCode, string deviceTypeCode, string revision, string protocol)
        {
            if (!IsSameCode(VendorCode, vendorCode) || !IsSameCode(DeviceTypeCode, deviceTypeCode))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(DeviceType) && !string.Equals(DeviceType.Trim(), (protocol ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            double value;
            if (!double.TryParse(revision, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return string.IsNullOrEmpty(MinRevision) && string.IsNullOrEmpty(MaxRevision);
            }
            double limit;
            if (double.TryParse(MinRevision, NumberStyles.Float, CultureInfo.InvariantCulture, out limit) && value < limit)
            {
                return false;
            }
            if (double.TryParse(MaxRevision, NumberStyles.Float, CultureInfo.InvariantCulture, out limit) && value > limit)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Codes are equal as numbers (decimal or 0x hex), else as text ignoring case.
        /// </summary>
        internal static bool IsSameCode(string configured, string given)
        {
            if (configured == null || given == null)
            {
                return false;
            }
            long a;
            long b;
            if (TryParseCode(configured, out a) && TryParseCode(given, out b))
            {
                return a == b;
            }
            return string.Equals(configured.Trim(), given.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool TryParseCode(string text, out long value)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return long.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            }
            return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        protected internal override Type GetChildElementType(string xmlName)
        {
            switch (xmlName)
            {
                case "clientDevice":
                    return typeof(ClientDeviceDefinition);
                case "uiDevice":
                    return typeof(UIDeviceDefinition);
                case "dataSources":
                    return typeof(DataSourcesDefinition);
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// The device class used by the client and its FDA and DD configuration files.
    /// </summary>
    [Serializable]
    public class ClientDeviceDefinition : ElementDefinition
    {
        [ConfigXMLField("type")]
        public string Type { get; set; }

        [ConfigXMLField("configurationPath")]
        public string ConfigurationPath { get; set; }

        [ConfigXMLField("deviceConfigurationPath")]
        public string DeviceConfigurationPath { get; set; }
    }

    /// <summary>
    /// The device class used by the UI and its UI configuration file.
    /// </summary>
    [Serializable]
    public class UIDeviceDefinition : ElementDefinition
    {
        [ConfigXMLField("type")]
        public string Type { get; set; }

        [ConfigXMLField("configurationPath")]
        public string ConfigurationPath { get; set; }
    }

    /// <summary>
    /// The data sources of a device definition.
    /// </summary>
    [Serializable]
    public class DataSourcesDefinition : ElementDefinition
    {
        protected internal override Type GetChildElementType(string xmlName)
        {
            return typeof(DataSourceDefinition);
        }
    }

    /// <summary>
    /// The data source of one connection type (its name) and its configuration file.
    /// </summary>
    [Serializable]
    public class DataSourceDefinition : ElementDefinition
    {
        [ConfigXMLField("type")]
        public string Type { get; set; }

        [ConfigXMLField("configurationPath")]
        public string ConfigurationPath { get; set; }
    }

    /// <summary>
    /// A connection type (its name) and the classes that provide, find and connect its channels.
    /// </summary>
    [Serializable]
    public class ChannelDefinition : ElementDefinition
    {
        [ConfigXMLField("type")]
        public string Type { get; set; }

        [ConfigXMLField("providerType")]
        public string ProviderType { get; set; }

        [ConfigXMLField("deviceFinderType")]
        public string DeviceFinderType { get; set; }

        [ConfigXMLField("deviceConnectorType")]
        public string DeviceConnectorType { get; set; }

        [ConfigXMLField("deviceFinderDataSourceType")]
        public string DeviceFinderDataSourceType { get; set; }

        [ConfigXMLField("deviceFinderDataSourceConfigurationPath")]
        public string DeviceFinderDataSourceConfigurationPath { get; set; }
    }

    /// <summary>
    /// General information on a device kind, found by vendor, type code and protocol.
    /// </summary>
    [Serializable]
    public class DeviceInformationDefinition : ElementDefinition
    {
        [ConfigXMLField("vendorCode")]
        public string VendorCode { get; set; }

        [ConfigXMLField("deviceTypeCode")]
        public string DeviceTypeCode { get; set; }

        [ConfigXMLField("deviceType")]
        public string DeviceType { get; set; }
    }
}
