/*
 * Exposes a device's identity values as typed properties over the base class's string-keyed store.
 * Getters read through GetFailSafeString, or GetValueAsInteger for FeatureKey, and setters write
 * this[key]. Most keys match the session constants in AppConstants, such as AMSTAG and LONG_TAG.
 */
using SOLRELIO.Common;
using System;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Provides properties which specify the identity of a specific device.
    /// </summary>
    public class AMSDeviceIdentity : DeviceIdentity
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the AMSDeviceIdentity class.
        /// </summary>
        public AMSDeviceIdentity() : base() { }

        #endregion

        #region Public Properites

        public string AMSTag
        {
            get { return GetFailSafeString("AMSTag"); }

            set
            {
                this["AMSTag"] = value;
            }

        }

        /// <summary>
        /// Uses the same key as AppConstants.AMSDEVICE_ID, which is different from
        /// AppConstants.DEVICE_ID ("DeviceID").
        /// </summary>
        public string AMSDeviceID
        {
            get
            {
                return GetFailSafeString("AMSDeviceID");
            }

            set
            {
                this["AMSDeviceID"] = value;
            }

        }

        public string AMSUserName
        {
            get { return GetFailSafeString("AMSUserName"); }

            set
            {
                this["AMSUserName"] = value;
            }

        }

        public string SensorSerialNumber
        {
            get { return GetFailSafeString("SensorSerialNumber"); }

            set
            {
                this["SensorSerialNumber"] = value;
            }

        }

        public string LongTag
        {
            get { return GetFailSafeString("LongTag"); }

            set
            {

                this["LongTag"] = value;
            }

        }

        public string TransmitterSerialNumber
        {
            get { return GetFailSafeString("TransmitterSerialNumber"); }

            set
            {

                this["TransmitterSerialNumber"] = value;
            }

        }

        public string SensorModel
        {
            get { return GetFailSafeString("SensorModel"); }

            set
            {

                this["SensorModel"] = value;

            }

        }

        /// <summary>
        /// Stored as a string under "FEATURE_KEY" and converted back on read. For example, setting
        /// 2048 stores "2048", and the getter turns that into the integer 2048 again.
        /// </summary>
        public int FeatureKey
        {
            get { return GetValueAsInteger("FEATURE_KEY"); }

            set
            {

                this["FEATURE_KEY"] = System.Convert.ToString(value);
            }

        }
        /// <summary>
        /// The property name and its key differ: the value lives under "PlantServerName", which is
        /// AppConstants.PLANT_SERVER_NAME.
        /// </summary>
        public string PlantServer
        {
            get { return GetFailSafeString("PlantServerName"); }
            set
            {
                this["PlantServerName"] = value;
            }
        }
        #endregion
    }
}
