/*
 * List of DeviceIdentity marked as a WCF collection contract, with copies to and from
 * DeviceIdentifierList that add the same items in the same order.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SOLRELIO.Common;

namespace SOLRELIO.DortaTro.WPFCore
{
    [CollectionDataContract]
    public class WcfDeviceIdentifierList : List<DeviceIdentity>
    {
        public DeviceIdentifierList CloneToDeviceIdentifierList()
        {
            DeviceIdentifierList deviceIdentifierList = new DeviceIdentifierList();
            foreach (DeviceIdentity deviceIdentifier in this)
            {
                deviceIdentifierList.Add(deviceIdentifier);
            }
            return deviceIdentifierList;
        }

        /// <summary>
        /// The result depends only on the argument, since the list this is called on is neither
        /// read nor changed, and a null argument throws at the foreach.
        /// </summary>
        public WcfDeviceIdentifierList CloneToWcfDeviceIdentifierList(DeviceIdentifierList deviceIdentifierList)
        {
            WcfDeviceIdentifierList wcfDeviceIdentifierList = new WcfDeviceIdentifierList();
            foreach (DeviceIdentity deviceIdentifier in deviceIdentifierList)
            {
                wcfDeviceIdentifierList.Add(deviceIdentifier);
            }
            return wcfDeviceIdentifierList;
        }
    }
}
