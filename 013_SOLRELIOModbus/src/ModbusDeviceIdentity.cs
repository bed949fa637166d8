using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The identity of a Modbus device, taken from its connection properties (ADDRESS, IPADDRESS,
    /// PORT, ...).
    /// </summary>
    public class ModbusDeviceIdentity : DeviceIdentity
    {
        public ModbusDeviceIdentity(NamedProperties connectionProperties)
        {
            if (connectionProperties != null)
            {
                foreach (var property in connectionProperties)
                {
                    this[property.Key] = property.Value;
                }
            }
        }
    }
}
