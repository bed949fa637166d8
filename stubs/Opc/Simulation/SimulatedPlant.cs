// Simulated AMS OPC server (a host stand-in, not the product): one plant server's address space.
using System;
using System.Collections.Generic;
using System.Linq;
using Opc;
using Opc.Da;

namespace AmsSimulation
{
    /// <summary>A plant server: its networks and devices, item-ID resolution and browse tree.</summary>
    internal sealed class SimulatedPlant
    {
        private const string DeviceIdPrefix = "/DeviceId/";
        private const string DeviceNode = "Device";

        public SimulatedPlant(string name)
        {
            Name = name;
            Networks = new List<string>();
            Devices = new List<SimulatedDevice>();
        }

        public string Name { get; private set; }
        public List<string> Networks { get; private set; }
        public List<SimulatedDevice> Devices { get; private set; }

        /// <summary>
        /// "/DeviceId/&lt;id&gt;/Param/HART_Frame" (HART device), "/DeviceId/&lt;id&gt;/Param/&lt;item&gt;/Value"
        /// (HART) or "/DeviceId/&lt;id&gt;/BLOCK/&lt;item&gt;/Value" (FF) of a device of this plant; else null.
        /// </summary>
        public ServerItem Resolve(string itemName)
        {
            if (itemName == null || !itemName.StartsWith(DeviceIdPrefix, StringComparison.Ordinal))
                return null;
            string rest = itemName.Substring(DeviceIdPrefix.Length);
            int slash = rest.IndexOf('/');
            if (slash <= 0)
                return null;
            string id = rest.Substring(0, slash);
            rest = rest.Substring(slash + 1);
            SimulatedDevice device = Devices.FirstOrDefault(d => string.Equals(d.AMSDeviceID, id, StringComparison.OrdinalIgnoreCase));
            if (device == null)
                return null;
            string section = device.IsHart ? "Param/" : "BLOCK/";
            if (!rest.StartsWith(section, StringComparison.Ordinal))
                return null;
            rest = rest.Substring(section.Length);
            if (device.IsHart && rest == "HART_Frame")
                return new ServerItem(device, null);
            const string valueSuffix = "/Value";
            if (!rest.EndsWith(valueSuffix, StringComparison.Ordinal))
                return null;
            string name = rest.Substring(0, rest.Length - valueSuffix.Length);
            return device.HasItem(name) ? new ServerItem(device, name) : null;
        }

        /// <summary>"" → networks; "/net" → "Device"; "/net/Device" → devices (Name = AMS tag); a device → none.</summary>
        public BrowseElement[] Browse(string itemName)
        {
            if (string.IsNullOrEmpty(itemName))
                return Networks.Select(n => new BrowseElement { Name = n, ItemName = "/" + n }).ToArray();
            foreach (string network in Networks)
            {
                string networkId = "/" + network;
                string deviceNodeId = networkId + "/" + DeviceNode;
                if (itemName == networkId)
                    return new[] { new BrowseElement { Name = DeviceNode, ItemName = deviceNodeId } };
                if (itemName == deviceNodeId)
                    return Devices.Where(d => d.Network == network)
                        .Select(d => new BrowseElement { Name = d.AMSTag, ItemName = deviceNodeId + "/" + d.AMSTag })
                        .ToArray();
                if (Devices.Any(d => d.Network == network && itemName == deviceNodeId + "/" + d.AMSTag))
                    return new BrowseElement[0];
            }
            throw new ResultIDException(ResultID.E_UNKNOWN_ITEM_NAME, "Unknown browse position: " + itemName);
        }
    }

    /// <summary>An item added to a subscription: a device's HART_Frame (ItemName null) or a named value.</summary>
    internal sealed class ServerItem
    {
        private readonly SimulatedDevice _device;
        private readonly string _name;

        public ServerItem(SimulatedDevice device, string name)
        {
            _device = device;
            _name = name;
        }

        public ResultID Read(out object value)
        {
            return _name == null ? _device.ReadHartFrame(out value) : _device.ReadItem(_name, out value);
        }

        public ResultID Write(object value)
        {
            return _name == null ? _device.WriteHartFrame(value) : _device.WriteItem(_name, value);
        }
    }
}
