// Stand-in for a HART transmitter (a device stand-in, not the product): answers HART requests per the
// project's own HART command configuration and a table of values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AmsSimulation;
using SOLRELIO.HART;

namespace HartSimulation
{
    /// <summary>
    /// A simulated HART transmitter. The command layouts come from the HART command configuration
    /// (elements "command" with attributes name/number/frameType and children request/reply with
    /// name/length/dataType, in frame order); the first command of each number answers it. Values
    /// come from the data file:
    /// <code>
    /// &lt;HartTransmitter&gt;
    ///   &lt;Value Name="DeviceTypeCode" Value="42"/&gt;                 for every device
    ///   &lt;Device AMSDeviceID="..."&gt; &lt;Value Name=".." Value=".."/&gt; &lt;/Device&gt;   one device
    /// &lt;/HartTransmitter&gt;
    /// </code>
    /// A request decodes its parameters and stores them (writes update the table); the reply encodes
    /// its parameters from the table (missing values as zeros) behind response code 0 and device
    /// status 0. A reply parameter is looked up first as "Name:first request value" (alarm groups),
    /// then as "Name". ModbusDataValue/ModbusFloatValue live at "Modbus:address", the address being
    /// the last written ModbusOverHartStartingAddress. An unknown command answers response code 64
    /// (command not implemented).
    /// </summary>
    public class HartTransmitter : IHartFrameResponder
    {
        public const string DataFileName = "HartTransmitter.xml";
        public const string ConfigurationFileName = "Config/HartCommandConfiguration.xml";
        public const byte CommandNotImplemented = 64;

        private const string AllDevices = "";
        private static readonly string[] ModbusValueNames = { "ModbusDataValue", "ModbusFloatValue" };

        private readonly Dictionary<int, XElement> _Commands = new Dictionary<int, XElement>();
        private readonly Dictionary<string, Dictionary<string, string>> _Tables =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private readonly object _Lock = new object();

        /// <summary>
        /// Loads both files from beside this assembly (how the simulated AMS OPC server creates it).
        /// </summary>
        public HartTransmitter()
            : this(Path.Combine(AssemblyFolder(), ConfigurationFileName), Path.Combine(AssemblyFolder(), DataFileName))
        {
        }

        public HartTransmitter(string configurationPath, string dataPath)
        {
            foreach (XElement command in XDocument.Load(configurationPath).Descendants().Where(e => e.Name.LocalName == "command"))
            {
                int number = Convert.ToInt32((string)command.Attribute("number"), CultureInfo.InvariantCulture);
                if (!_Commands.ContainsKey(number))
                {
                    _Commands[number] = command;
                }
            }
            _Tables[AllDevices] = new Dictionary<string, string>();
            if (File.Exists(dataPath))
            {
                XElement root = XDocument.Load(dataPath).Root;
                foreach (XElement value in root.Elements("Value"))
                {
                    _Tables[AllDevices][(string)value.Attribute("Name")] = (string)value.Attribute("Value");
                }
                foreach (XElement device in root.Elements("Device"))
                {
                    Dictionary<string, string> table = Table((string)device.Attribute("AMSDeviceID"));
                    foreach (XElement value in device.Elements("Value"))
                    {
                        table[(string)value.Attribute("Name")] = (string)value.Attribute("Value");
                    }
                }
            }
        }

        /// <summary>
        /// The hook of the simulated AMS OPC server: request [command, count, data...], answer
        /// [response code, device status, reply data...].
        /// </summary>
        public byte[] Respond(string deviceId, byte[] request)
        {
            if (request == null || request.Length < 2)
            {
                return null;
            }
            int count = Math.Min(request[1], request.Length - 2);
            byte[] data = new byte[count];
            Array.Copy(request, 2, data, 0, count);
            return Answer(deviceId, request[0], data);
        }

        /// <summary>
        /// A whole HART request frame in, the reply frame out (delimiter 0x06/0x86, the request's
        /// address, XOR checksum); null for a frame with a bad checksum.
        /// </summary>
        public byte[] Respond(byte[] requestFrame)
        {
            HartFrame frame = new HartFrame();
            if (!frame.Unpack(requestFrame))
            {
                return null;
            }
            HartMasterType master = frame.MasterType;
            frame.Data = Answer(AllDevices, frame.Command, frame.Data);
            frame.Delimiter = frame.FrameType == HartFrameType.Long ? HartDelimiter.SlaveToMasterLong : HartDelimiter.SlaveToMaster;
            return frame.Pack(master);
        }

        /// <summary>
        /// Current table value of a parameter for a device ("" = the values for every device).
        /// </summary>
        public string GetValue(string deviceId, string name)
        {
            lock (_Lock)
            {
                return Lookup(deviceId ?? AllDevices, name);
            }
        }

        private byte[] Answer(string deviceId, int number, byte[] data)
        {
            XElement command;
            if (!_Commands.TryGetValue(number, out command))
            {
                return new byte[] { CommandNotImplemented, 0 };
            }
            lock (_Lock)
            {
                deviceId = deviceId ?? AllDevices;
                string selector = null;
                int index = 0;
                foreach (XElement tag in command.Elements().Where(e => e.Name.LocalName == "request"))
                {
                    HartParameter parameter = Parameter(tag);
                    if (index + parameter.Length > data.Length)
                    {
                        break;
                    }
                    byte[] bytes = new byte[parameter.Length];
                    Array.Copy(data, index, bytes, 0, bytes.Length);
                    index += bytes.Length;
                    parameter.Unpack(bytes);
                    string text = Convert.ToString(parameter.Value, CultureInfo.InvariantCulture);
                    selector = selector ?? text;
                    Table(deviceId)[Key(deviceId, parameter.Name)] = text;
                }

                List<byte> reply = new List<byte> { 0, 0 };
                foreach (XElement tag in command.Elements().Where(e => e.Name.LocalName == "reply"))
                {
                    HartParameter parameter = Parameter(tag);
                    string value = (selector != null ? Lookup(deviceId, parameter.Name + ":" + selector) : null)
                        ?? Lookup(deviceId, Key(deviceId, parameter.Name));
                    parameter.Value = value;
                    reply.AddRange(parameter.Pack());
                }
                return reply.ToArray();
            }
        }

        private static HartParameter Parameter(XElement tag)
        {
            return new HartParameter((string)tag.Attribute("name"),
                Convert.ToInt32((string)tag.Attribute("length"), CultureInfo.InvariantCulture), (string)tag.Attribute("dataType"));
        }

        /// <summary>
        /// Table key of a parameter; the Modbus values go to the selected register.
        /// </summary>
        private string Key(string deviceId, string name)
        {
            if (ModbusValueNames.Contains(name))
            {
                return "Modbus:" + (Lookup(deviceId, "ModbusOverHartStartingAddress") ?? "0");
            }
            return name;
        }

        private string Lookup(string deviceId, string key)
        {
            string value;
            if (Table(deviceId).TryGetValue(key, out value) || _Tables[AllDevices].TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        private Dictionary<string, string> Table(string deviceId)
        {
            Dictionary<string, string> table;
            if (!_Tables.TryGetValue(deviceId ?? AllDevices, out table))
            {
                table = new Dictionary<string, string>();
                _Tables[deviceId] = table;
            }
            return table;
        }

        private static string AssemblyFolder()
        {
            return Path.GetDirectoryName(new Uri(typeof(HartTransmitter).Assembly.CodeBase).LocalPath);
        }
    }
}
