// Simulated AMS OPC server (a host stand-in, not the product): plant servers, networks and devices
// loaded from the data file AmsOpcServer.xml; Opc.Da.Server connects to it in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Opc;

namespace AmsSimulation
{
    /// <summary>
    /// The in-process AMS OPC server. State (item values, last HART_Frame answers) is shared by all
    /// connections of the process and kept in memory; the data file is read once, on first use.
    ///
    /// Data file (default: AmsOpcServer.xml beside OpcNetApi.dll, i.e. beside the program):
    /// <code>
    /// &lt;AmsOpcServer [HartResponder="Namespace.Type, Assembly"]&gt;
    ///   &lt;PlantServer Name="AMSPLANT"&gt;                        host of opcda://AMSPLANT/AMS.OPCServer.1
    ///     &lt;Network Name="HART Modem 1"&gt;                      browse: /HART Modem 1/Device/&lt;AMSTag&gt;
    ///       &lt;Device AMSTag="FT-101" AMSDeviceID="..." Protocol="HART|FF" DeviceTypeCode="8006"
    ///               Revision="1" [Online="false"]&gt;
    ///         &lt;Item Name="TRANSDUCER.FeatureKeyCode" Type="int" Value="0"/&gt;   (FF: the DD VarName)
    ///       &lt;/Device&gt; ...
    /// </code>
    /// Item IDs: HART "/DeviceId/&lt;AMSDeviceID&gt;/Param/HART_Frame" (and "/Param/&lt;Item&gt;/Value"),
    /// FF "/DeviceId/&lt;AMSDeviceID&gt;/BLOCK/&lt;Item&gt;/Value". Types: bool, byte, sbyte, short, ushort,
    /// int, uint, long, ulong, float, double, string (default).
    /// </summary>
    public static class SimulatedAmsServer
    {
        public const string DataFileName = "AmsOpcServer.xml";
        public const string ServerName = "AMS.OPCServer.1";

        private static readonly object _lock = new object();
        private static List<SimulatedPlant> _plants;
        private static string _responderTypeName;
        private static IHartFrameResponder _hartResponder;

        /// <summary>
        /// The simulated HART transmitter answering HART_Frame writes. When null, the type named by
        /// the data file's HartResponder attribute (if any) is created on first need.
        /// </summary>
        public static IHartFrameResponder HartResponder
        {
            get { lock (_lock) { return _hartResponder; } }
            set { lock (_lock) { _hartResponder = value; } }
        }

        /// <summary>The device with this AMS device ID (case-insensitive), or null.</summary>
        public static SimulatedDevice GetDevice(string amsDeviceId)
        {
            return Plants().SelectMany(p => p.Devices)
                .FirstOrDefault(d => string.Equals(d.AMSDeviceID, amsDeviceId, StringComparison.OrdinalIgnoreCase));
        }

        internal static SimulatedPlant Connect(URL url)
        {
            if (!string.Equals(url.Scheme, "opcda", StringComparison.OrdinalIgnoreCase))
                throw new ResultIDException(ResultID.E_NOTSUPPORTED, "Unsupported URL scheme: " + url);
            List<SimulatedPlant> plants;
            try
            {
                plants = Plants();
            }
            catch (Exception e)
            {
                throw new ResultIDException(ResultID.E_NETWORK_ERROR, "Simulated AMS OPC server unavailable: " + e.Message);
            }
            SimulatedPlant plant = plants.FirstOrDefault(p => string.Equals(p.Name, url.HostName, StringComparison.OrdinalIgnoreCase));
            if (plant == null)
                throw new ResultIDException(ResultID.E_NETWORK_ERROR, "Plant server '" + url.HostName + "' cannot be reached.");
            if (!string.Equals(url.Path, ServerName, StringComparison.OrdinalIgnoreCase))
                throw new ResultIDException(ResultID.E_CLASSNOTREG, "Server '" + url.Path + "' is not registered on '" + url.HostName + "'.");
            return plant;
        }

        internal static IHartFrameResponder GetResponder()
        {
            string typeName;
            lock (_lock)
            {
                if (_hartResponder != null || string.IsNullOrEmpty(_responderTypeName))
                    return _hartResponder;
                typeName = _responderTypeName;
            }
            Type type = Type.GetType(typeName, true);
            IHartFrameResponder responder = (IHartFrameResponder)Activator.CreateInstance(type);
            lock (_lock)
            {
                if (_hartResponder == null)
                    _hartResponder = responder;
                return _hartResponder;
            }
        }

        /// <summary>The data file's plants, read once, on first use.</summary>
        private static List<SimulatedPlant> Plants()
        {
            lock (_lock)
            {
                if (_plants == null)
                    _plants = ReadDataFile(DefaultDataFilePath(), out _responderTypeName);
                return _plants;
            }
        }

        private static string DefaultDataFilePath()
        {
            string dir = null;
            try
            {
                dir = Path.GetDirectoryName(new Uri(typeof(SimulatedAmsServer).Assembly.CodeBase).LocalPath);
            }
            catch (Exception)
            {
            }
            if (string.IsNullOrEmpty(dir) || !File.Exists(Path.Combine(dir, DataFileName)))
                dir = AppDomain.CurrentDomain.BaseDirectory;
            return Path.Combine(dir, DataFileName);
        }

        private static List<SimulatedPlant> ReadDataFile(string path, out string responderTypeName)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("AMS OPC server data file not found: " + path, path);
            XElement root = XDocument.Load(path).Root;
            responderTypeName = (string)root.Attribute("HartResponder");
            List<SimulatedPlant> plants = new List<SimulatedPlant>();
            HashSet<string> ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement p in root.Elements("PlantServer"))
            {
                SimulatedPlant plant = new SimulatedPlant(Required(p, "Name"));
                foreach (XElement n in p.Elements("Network"))
                {
                    string network = Required(n, "Name");
                    plant.Networks.Add(network);
                    foreach (XElement d in n.Elements("Device"))
                    {
                        SimulatedDevice device = new SimulatedDevice(plant.Name, network, d);
                        if (!ids.Add(device.AMSDeviceID))
                            throw new InvalidDataException(path + ": AMSDeviceID '" + device.AMSDeviceID + "' listed twice.");
                        plant.Devices.Add(device);
                    }
                }
                plants.Add(plant);
            }
            return plants;
        }

        internal static string Required(XElement e, string attribute)
        {
            string value = (string)e.Attribute(attribute);
            if (string.IsNullOrEmpty(value))
                throw new InvalidDataException("AMS OPC server data file: <" + e.Name + "> lacks " + attribute + ".");
            return value;
        }
    }
}
