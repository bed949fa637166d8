// Stand-in for a HART transmitter (a device stand-in, not the product): answers HART requests per the
// project's own HART command configuration and a table of values; Modbus over HART reaches the
// register table of the Modbus stand-in (stubs/ModbusSlave).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AmsSimulation;
using ModbusSlave;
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
    ///   &lt;Value Name="DeviceTypeCode" Value="8006"/&gt;               for every device
    ///   &lt;Device AMSDeviceID="..."&gt; &lt;Value Name=".." Value=".."/&gt; &lt;/Device&gt;   one device
    ///   &lt;Register Table="holding" Address="3002" Type="uint32" Value="52340"/&gt;
    /// &lt;/HartTransmitter&gt;
    /// </code>
    /// A request decodes its parameters and stores them (writes update the table); the reply encodes
    /// its parameters from the table (missing values as zeros) behind response code 0 and device
    /// status 0. A reply parameter is looked up first as "Name:first request value" (alarm groups),
    /// then as "Name". An unknown command answers response code 64 (command not implemented).
    ///
    /// Modbus over HART: ModbusDataValue/ModbusFloatValue are the register(s) at the last written
    /// ModbusOverHartStartingAddress, read or written as the last written ModbusOverHartDataType
    /// says: 1 a coil (reads fall back to a discrete input), 2 one 16-bit register, 3 two registers
    /// (32-bit, high register first), 4 two registers holding an IEEE float (ABCD); reads fall back
    /// from holding to input registers. The registers are those of the Modbus stand-in's data file
    /// (stubs/ModbusSlave, Data/ModbusRegisters.txt, read through its RegisterTable), plus the
    /// data file's Register elements (same fields as a line of that file) for registers only this
    /// device has. A register that does not exist, or an unknown data type, answers response code 2
    /// (invalid selection).
    /// </summary>
    public class HartTransmitter : IHartFrameResponder
    {
        public const string DataFileName = "HartTransmitter.xml";
        public const string ConfigurationFileName = "Config/HartCommandConfiguration.xml";
        public const string RegisterFileName = "Data/ModbusRegisters.txt";
        public const byte InvalidSelection = 2;
        public const byte CommandNotImplemented = 64;

        private const string AllDevices = "";
        private static readonly string[] ModbusValueNames = { "ModbusDataValue", "ModbusFloatValue" };

        private readonly Dictionary<int, XElement> _Commands = new Dictionary<int, XElement>();
        private readonly Dictionary<string, Dictionary<string, string>> _Tables =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private readonly RegisterTable _Registers;
        private readonly object _Lock = new object();

        /// <summary>
        /// Loads the files from beside this assembly (how the simulated AMS OPC server creates it).
        /// </summary>
        public HartTransmitter()
            : this(Path.Combine(AssemblyFolder(), ConfigurationFileName), Path.Combine(AssemblyFolder(), DataFileName),
                   Path.Combine(AssemblyFolder(), RegisterFileName))
        {
        }

        /// <summary>
        /// A missing data file or register file leaves its table empty.
        /// </summary>
        public HartTransmitter(string configurationPath, string dataPath, string registerPath)
        {
            _Registers = File.Exists(registerPath) ? RegisterTable.Load(registerPath) : new RegisterTable();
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
                foreach (XElement register in root.Elements("Register"))
                {
                    _Registers.Set((string)register.Attribute("Table"), Convert.ToInt32((string)register.Attribute("Address"), CultureInfo.InvariantCulture),
                        (string)register.Attribute("Type"), (string)register.Attribute("Value"));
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
                    if (ModbusValueNames.Contains(parameter.Name))
                    {
                        if (!WriteModbus(deviceId, parameter.Value))
                        {
                            return new byte[] { InvalidSelection, 0 };
                        }
                    }
                    else
                    {
                        Table(deviceId)[parameter.Name] = text;
                    }
                }

                List<byte> reply = new List<byte> { 0, 0 };
                foreach (XElement tag in command.Elements().Where(e => e.Name.LocalName == "reply"))
                {
                    HartParameter parameter = Parameter(tag);
                    object value;
                    if (ModbusValueNames.Contains(parameter.Name))
                    {
                        if (!ReadModbus(deviceId, out value))
                        {
                            return new byte[] { InvalidSelection, 0 };
                        }
                    }
                    else
                    {
                        value = (selector != null ? Lookup(deviceId, parameter.Name + ":" + selector) : null)
                            ?? Lookup(deviceId, parameter.Name);
                    }
                    parameter.Value = value;
                    reply.AddRange(parameter.Pack());
                }
                return reply.ToArray();
            }
        }

        /// <summary>
        /// The value at the selected register(s) as the selected data type; false when there is none.
        /// </summary>
        private bool ReadModbus(string deviceId, out object value)
        {
            value = null;
            int address = ModbusAddress(deviceId);
            switch (ModbusDataType(deviceId))
            {
                case 1:
                    bool[] bits = _Registers.ReadBits(false, address, 1) ?? _Registers.ReadBits(true, address, 1);
                    if (bits != null)
                    {
                        value = bits[0] ? 1 : 0;
                    }
                    break;
                case 2:
                    ushort[] register = ReadRegisters(address, 1);
                    if (register != null)
                    {
                        value = register[0];
                    }
                    break;
                case 3:
                case 4:
                    ushort[] registers = ReadRegisters(address, 2);
                    if (registers != null)
                    {
                        uint bits32 = ((uint)registers[0] << 16) | registers[1];
                        value = (ModbusDataType(deviceId) == 3) ? (object)bits32 : BitConverter.ToSingle(BitConverter.GetBytes(bits32), 0);
                    }
                    break;
            }
            return value != null;
        }

        /// <summary>
        /// Writes the value to the selected coil or holding register(s); false when they do not exist.
        /// </summary>
        private bool WriteModbus(string deviceId, object value)
        {
            int address = ModbusAddress(deviceId);
            double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            switch (ModbusDataType(deviceId))
            {
                case 1:
                    return _Registers.WriteCoils(address, new[] { number != 0 });
                case 2:
                    return _Registers.WriteRegisters(address, new[] { unchecked((ushort)(long)Math.Round(number)) });
                case 3:
                    uint integer = unchecked((uint)(long)Math.Round(number));
                    return _Registers.WriteRegisters(address, new[] { (ushort)(integer >> 16), (ushort)integer });
                case 4:
                    uint single = BitConverter.ToUInt32(BitConverter.GetBytes((float)number), 0);
                    return _Registers.WriteRegisters(address, new[] { (ushort)(single >> 16), (ushort)single });
                default:
                    return false;
            }
        }

        private ushort[] ReadRegisters(int address, int count)
        {
            return _Registers.ReadRegisters(false, address, count) ?? _Registers.ReadRegisters(true, address, count);
        }

        private int ModbusDataType(string deviceId)
        {
            return Convert.ToInt32(Lookup(deviceId, "ModbusOverHartDataType") ?? "0", CultureInfo.InvariantCulture);
        }

        private int ModbusAddress(string deviceId)
        {
            return Convert.ToInt32(Lookup(deviceId, "ModbusOverHartStartingAddress") ?? "0", CultureInfo.InvariantCulture);
        }

        private static HartParameter Parameter(XElement tag)
        {
            return new HartParameter((string)tag.Attribute("name"),
                Convert.ToInt32((string)tag.Attribute("length"), CultureInfo.InvariantCulture), (string)tag.Attribute("dataType"));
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
