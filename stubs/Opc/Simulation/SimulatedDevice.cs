// Simulated AMS OPC server (a host stand-in, not the product): one device with its items and the
// last answer of its HART_Frame item.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Opc;

namespace AmsSimulation
{
    /// <summary>A device listed in the data file, as the simulated AMS OPC server serves it.</summary>
    public sealed class SimulatedDevice
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, Type> _itemTypes = new Dictionary<string, Type>(StringComparer.Ordinal);
        private readonly Dictionary<string, object> _itemValues = new Dictionary<string, object>(StringComparer.Ordinal);
        private byte[] _lastHartResponse = { 0, 0 };
        private volatile bool _online;

        internal SimulatedDevice(string plantServer, string network, XElement e)
        {
            PlantServer = plantServer;
            Network = network;
            AMSTag = SimulatedAmsServer.Required(e, "AMSTag");
            AMSDeviceID = SimulatedAmsServer.Required(e, "AMSDeviceID");
            Protocol = SimulatedAmsServer.Required(e, "Protocol");
            if (!IsHart && !string.Equals(Protocol, "FF", StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("AMS OPC server data file: device '" + AMSTag + "' has Protocol '" + Protocol + "' (HART or FF).");
            DeviceTypeCode = ParseInt((string)e.Attribute("DeviceTypeCode"));
            Revision = ParseInt((string)e.Attribute("Revision"));
            string online = (string)e.Attribute("Online");
            _online = online == null || ParseBool(online);
            foreach (XElement item in e.Elements("Item"))
            {
                string name = SimulatedAmsServer.Required(item, "Name");
                Type type = ParseType((string)item.Attribute("Type"));
                _itemTypes[name] = type;
                string text = (string)item.Attribute("Value");
                _itemValues[name] = text == null ? null : ConvertTo(text, type);
            }
        }

        public string PlantServer { get; private set; }
        public string Network { get; private set; }
        public string AMSTag { get; private set; }
        public string AMSDeviceID { get; private set; }
        /// <summary>"HART" or "FF", as in the data file.</summary>
        public string Protocol { get; private set; }
        public int DeviceTypeCode { get; private set; }
        public int Revision { get; private set; }
        public bool IsHart { get { return string.Equals(Protocol, "HART", StringComparison.OrdinalIgnoreCase); } }

        /// <summary>False: every read and write of the device's items answers the AMS comm error 0x8004F003.</summary>
        public bool Online { get { return _online; } set { _online = value; } }

        public object GetItemValue(string name)
        {
            lock (_lock)
            {
                return _itemValues[name];
            }
        }

        internal bool HasItem(string name)
        {
            lock (_lock)
            {
                return _itemTypes.ContainsKey(name);
            }
        }

        internal ResultID ReadItem(string name, out object value)
        {
            value = null;
            if (!_online)
                return ResultID.E_AMS_HART_COMM;
            lock (_lock)
            {
                value = _itemValues[name];
            }
            return ResultID.S_OK;
        }

        internal ResultID WriteItem(string name, object value)
        {
            if (!_online)
                return ResultID.E_AMS_HART_COMM;
            lock (_lock)
            {
                try
                {
                    _itemValues[name] = ConvertTo(value, _itemTypes[name]);
                }
                catch (OverflowException)
                {
                    return ResultID.E_RANGE;
                }
                catch (Exception e) when (e is InvalidCastException || e is FormatException || e is ArgumentNullException)
                {
                    return ResultID.E_BADTYPE;
                }
            }
            return ResultID.S_OK;
        }

        internal ResultID ReadHartFrame(out object value)
        {
            value = null;
            if (!_online)
                return ResultID.E_AMS_HART_COMM;
            lock (_lock)
            {
                value = (byte[])_lastHartResponse.Clone();
            }
            return ResultID.S_OK;
        }

        /// <summary>Passes the written bytes to the HART responder; see IHartFrameResponder for the layout.</summary>
        internal ResultID WriteHartFrame(object value)
        {
            byte[] request = value as byte[];
            if (request == null)
                return ResultID.E_BADTYPE;
            if (!_online)
                return ResultID.E_AMS_HART_COMM;
            IHartFrameResponder responder = SimulatedAmsServer.GetResponder();
            if (responder == null)
                return ResultID.E_AMS_HART_COMM;
            lock (_lock)
            {
                byte[] reply = responder.Respond(AMSDeviceID, (byte[])request.Clone());
                if (reply == null)
                    return ResultID.E_AMS_HART_COMM;
                byte[] framed = new byte[reply.Length + 2];
                framed[0] = (byte)(reply.Length >> 8);
                framed[1] = (byte)reply.Length;
                Buffer.BlockCopy(reply, 0, framed, 2, reply.Length);
                _lastHartResponse = framed;
            }
            return ResultID.S_OK;
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            if (type == typeof(bool) && value is string)
                return ParseBool((string)value);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static bool ParseBool(string text)
        {
            text = text.Trim();
            if (text == "1") return true;
            if (text == "0") return false;
            return bool.Parse(text);
        }

        private static int ParseInt(string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : int.Parse(text, CultureInfo.InvariantCulture);
        }

        private static Type ParseType(string name)
        {
            switch ((name ?? "string").Trim().ToLowerInvariant())
            {
                case "bool": return typeof(bool);
                case "byte": return typeof(byte);
                case "sbyte": return typeof(sbyte);
                case "short": return typeof(short);
                case "ushort": return typeof(ushort);
                case "int": return typeof(int);
                case "uint": return typeof(uint);
                case "long": return typeof(long);
                case "ulong": return typeof(ulong);
                case "float": return typeof(float);
                case "double": return typeof(double);
                case "string": return typeof(string);
                default: throw new InvalidDataException("AMS OPC server data file: unknown item Type '" + name + "'.");
            }
        }
    }
}
