using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SOLRELIO.Common
{
    /// <summary>
    /// What identifies a device: string values by key, with typed properties over the common keys.
    /// </summary>
    [Serializable]
    public class DeviceIdentity : Dictionary<string, string>
    {
        public DeviceIdentity()
        {
        }

        protected DeviceIdentity(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public new string this[string key]
        {
            get { return GetFailSafeString(key); }
            set { base[key] = value; }
        }

        /// <summary>
        /// The value of key, or an empty string where it is missing.
        /// </summary>
        public string GetFailSafeString(string key)
        {
            string value;
            return TryGetValue(key, out value) && value != null ? value : string.Empty;
        }

        /// <summary>
        /// The value of key as an integer; 0 where it is missing or not a number.
        /// </summary>
        public int GetValueAsInteger(string key)
        {
            int value;
            return int.TryParse(GetFailSafeString(key).Trim(), out value) ? value : 0;
        }

        public string DeviceID
        {
            get { return GetFailSafeString("DEVICE_ID"); }
            set { this["DEVICE_ID"] = value; }
        }

        public string DeviceTag
        {
            get { return GetFailSafeString("DEVICE_TAG"); }
            set { this["DEVICE_TAG"] = value; }
        }

        /// <summary>
        /// Protocol of the device ("HART", "FF").
        /// </summary>
        public string DeviceType
        {
            get { return GetFailSafeString("DEVICE_TYPE"); }
            set { this["DEVICE_TYPE"] = value; }
        }

        public int DeviceTypeCode
        {
            get { return GetValueAsInteger("DEVICE_TYPE_CODE"); }
            set { this["DEVICE_TYPE_CODE"] = Convert.ToString(value); }
        }

        public int SoftwareRevision
        {
            get { return GetValueAsInteger("SOFTWARE_REVISION"); }
            set { this["SOFTWARE_REVISION"] = Convert.ToString(value); }
        }

        public int VendorCode
        {
            get { return GetValueAsInteger("VENDOR"); }
            set { this["VENDOR"] = Convert.ToString(value); }
        }

        public string VendorName
        {
            get { return GetFailSafeString("VENDOR_NAME"); }
            set { this["VENDOR_NAME"] = value; }
        }

        public string DeviceName
        {
            get { return GetFailSafeString("DEVICE_NAME"); }
            set { this["DEVICE_NAME"] = value; }
        }

        public string DeviceModel
        {
            get { return GetFailSafeString("DEVICE_MODEL"); }
            set { this["DEVICE_MODEL"] = value; }
        }

        public string Port
        {
            get { return GetFailSafeString("PORT"); }
            set { this["PORT"] = value; }
        }

        /// <summary>
        /// Key "ADDRESS", the same key as the connection settings' address.
        /// </summary>
        public int Address
        {
            get { return GetValueAsInteger("ADDRESS"); }
            set { this["ADDRESS"] = Convert.ToString(value); }
        }
    }

    [Serializable]
    public class DeviceIdentifierList : List<DeviceIdentity>
    {
    }
}
