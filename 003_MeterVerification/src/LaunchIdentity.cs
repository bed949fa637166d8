using System;
using System.Xml;
using NLog;
using SOLRELIO.DortaTro;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;

namespace MeterVerification
{
    /// <summary>
    /// The device the program is launched for: from the AMS COM launch XML or from the command
    /// line plus AMS's device list (AMSDeviceList.xml in common application data).
    /// </summary>
    public static class LaunchIdentity
    {
        private static readonly Logger _Log = LogManager.GetLogger("App");

        /// <summary>
        /// The identity of the device AMS launched the program for, from the launch XML
        /// (AMSComLaunch.AMSdata).
        /// </summary>
        public static AMSDeviceIdentity GetDeviceCOMLaunch(string comLineData)
        {
            #region Create AMSDeviceIdentity
            var device = new AMSDeviceIdentity();
            device.VendorCode = 31;
      
            try
            {
                device.DeviceType = GetDataFromXml(comLineData, "PROTOCOL");
                device.AMSTag = GetDataFromXml(comLineData, "AMSTAG");
                device.PlantServer = GetDataFromXml(comLineData, "PLANTSERVERNAME");
                device.AMSUserName = GetDataFromXml(comLineData, "AMSUSERNAME");
                // Only exact "HART" or "FF" fill the code, revision and ID. HART keeps its case
                // and ends "/Param/", while FF becomes "ff" and ends "/BLOCK/".
                if (device.DeviceType == "HART")
                {
                    // A missing element gives null, which Convert turns into 0. Non-numeric text
                    // throws, and the fields already set are kept.
                    device.DeviceTypeCode = Convert.ToInt16(GetDataFromXml(comLineData, "HART_DEVICE_TYPE"));
                    device.SoftwareRevision = Convert.ToInt16(GetDataFromXml(comLineData, "HART_DEVICE_REVISION")); ;
                    device.AMSDeviceID = GetDataFromXml(comLineData, "OPCMONIKER") + "/Param/";
                    device.DeviceType = device.DeviceType;
                }
                if (device.DeviceType == "FF")
                {
                    device.DeviceTypeCode = Convert.ToInt16(GetDataFromXml(comLineData, "DEVICE_TYPE_ID")); ;
                    device.SoftwareRevision = Convert.ToInt16(GetDataFromXml(comLineData, "DEVICE_REVISION")); ;
                    device.AMSDeviceID = GetDataFromXml(comLineData, "OPCMONIKER") + "/BLOCK/";
                    device.DeviceType = device.DeviceType.ToLower();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("App:GetDevice : Exception Captured while processing COM Launch xml data", ex);
            }
            #endregion

            _Log.Debug(string.Format("DeviceType = {0}", device.DeviceType));
            _Log.Debug(string.Format("AMSTag = {0}", device.AMSTag));
            _Log.Debug(string.Format("PlantServer = {0}", device.PlantServer));
            _Log.Debug(string.Format("AMSUserName = {0}", device.AMSUserName));
            _Log.Debug(string.Format("DeviceTypeCode = {0}", device.DeviceTypeCode));
            _Log.Debug(string.Format("SoftwareRevision = {0}", device.SoftwareRevision));
            _Log.Debug(string.Format("AMSDeviceID = {0}", device.AMSDeviceID));
            _Log.Debug(string.Format("DeviceType = {0}", device.DeviceType));
            return device;
        }
        /// <summary>
        /// The identity of the device named on the command line (/d&lt;AMS id&gt; /u&lt;user&gt;
        /// /s&lt;plant server&gt;), completed from AMSDeviceList.xml.
        /// </summary>
        public static AMSDeviceIdentity GetDeviceCommandLineLaunch(string[] args)
        {

            #region Create AMSDeviceIdentity
            var device = new AMSDeviceIdentity();
            device.VendorCode = 31;

            try
            {
                _Log.Debug("OnStartup: Parsing command line arguments");
                for (int i = 0; i < args.Length; i++)
                {
                    _Log.Debug(string.Format("Arg[{0}] = [{1}]", i, args[i]));
                    // Matches anywhere in the argument, but Substring(2) assumes the switch is the
                    // first two characters, so "/dXYZ" gives "XYZ". When several arguments match,
                    // the last one wins.
                    if (args[i].Contains("/d"))       //If this is an argument
                    {
                        device.AMSDeviceID = args[i].Substring(2);
                    }
                    if (args[i].Contains("/u"))       //If this is an argument
                    {
                        device.AMSUserName = args[i].Substring(2);
                    }
                    if (args[i].Contains("/s"))       //If this is an argument
                    {
                        device.PlantServer = args[i].Substring(2);
                    }

                }
                    GetDeviceListFromAMS();      // debug command DeviceIdentity
                    // Drops the first 10 characters, the same cut ParseAndGetDeviceTypeCode makes,
                    // so the result can match the AMSId attribute in the device list. If any step
                    // here throws, tag, revision and type stay unset.
                    var amsid = device.AMSDeviceID.Substring(10);
                    using (XmlReader reader = XmlReader.Create(SnapOnApplication.GetCommonAppDataPath("\\AMSDeviceList.xml")))
                    {
                    while (reader.Read())
                    {
                        var data = reader.Value;

                        // Only the first Device whose AMSId matches is read, because of the break
                        // below. If none matches, tag, revision and type keep their defaults.
                        if (reader.IsStartElement("Device") && reader.MoveToAttribute("AMSId") && reader.Value == amsid)
                        {
                            // Returns to the element so the attribute walk starts from the first
                            // attribute. AMSId itself falls through to default.
                            reader.MoveToElement();
                            while (reader.MoveToNextAttribute())
                            {
                                switch (reader.Name)
                                {
                                    case ("AMSTag"):
                                        device.AMSTag = reader.Value;
                                        break;
                                    case ("DevRev"):
                                        device.SoftwareRevision = Convert.ToInt16(reader.Value);
                                        break;
                                    case ("Protocol"):
                                        device.DeviceType = reader.Value;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                        }
                    }
                    }
            }

            catch (Exception ex)
            {
                _Log.Error("App:GetDevice : Exception Captured while processing COM Launch xml data" + ex);
            }

            #endregion

            // Outside the try: a device ID that is null or shorter than 10 characters, or a null
            // DeviceType, throws here and reaches OnStartup's catch, so no bootstrapper is
            // created. The type code is parsed before "/Param/" is appended, so the suffix never
            // shifts the offsets.
            device.DeviceTypeCode = ParseAndGetDeviceTypeCode(device.AMSDeviceID, device.DeviceType );      //This function will extract Device Type Code from AMSID
            // FF devices are addressed by block, as on the COM launch.
            device.AMSDeviceID = device.AMSDeviceID + (device.DeviceType.ToLower() == "ff" ? "/BLOCK/" : "/Param/");
            _Log.Debug(string.Format("DeviceType = {0}", device.DeviceType));
            _Log.Debug(string.Format("AMSTag = {0}", device.AMSTag));
            _Log.Debug(string.Format("PlantServer = {0}", device.PlantServer));
            _Log.Debug(string.Format("AMSUserName = {0}", device.AMSUserName));
            _Log.Debug(string.Format("DeviceTypeCode = {0}", device.DeviceTypeCode));
            _Log.Debug(string.Format("SoftwareRevision = {0}", device.SoftwareRevision));
            _Log.Debug(string.Format("AMSDeviceID = {0}", device.AMSDeviceID));
            _Log.Debug(string.Format("DeviceType = {0}", device.DeviceType));

            return device;
        }
        /// <summary>
        /// Plain text search on the first occurrence of each tag, without XML parsing. Tags with
        /// attributes do not match and entities are not unescaped. Returns null when a tag is
        /// missing or out of order.
        /// </summary>
        public static string GetDataFromXml(string amsData, string element)
        {
            string elementData = null;
            try
            {
                string startTag = "<" + element + ">";
                string endTag = "</" + element + ">";
                int startindex = amsData.IndexOf(startTag);
                int endIndex = amsData.IndexOf(endTag);
                if ( (startindex >= 0 ) && ( endIndex >= 0 ) && ( endIndex > startindex ))
                {
                    startindex = startindex + startTag.Length;
                    // Example: "<AMSTAG>FT-1</AMSTAG>" has startindex 8 after adjustment and
                    // endIndex 12, giving Substring(8, 4), which is "FT-1".
                    elementData = amsData.Substring(startindex, endIndex - startindex);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Exception Captured in App.GetDataFromXml", ex);
            }
            return elementData;
        }
        public static int ParseAndGetDeviceTypeCode(string AMSId, string protocol)
        {
            string deviceTypeCode = "";
            AMSId = AMSId.Substring(10);      //strip AMS: from the ID

            // Protocol is compared ignoring case, so "HART", "hart" and "ff" all match. Any other
            // protocol returns 0.
            if (protocol.ToLower() == "hart")
            {
                // Example: a stripped ID "00310008ABCD0001" gives "ABCD", which is 43981.
                deviceTypeCode = AMSId.Substring(4*2, 2 * 2);          //ignore 00310008 at the start (8 hex chars), read next 2 bytes
            }
            if (protocol.ToLower() == "ff")
            {
                var pos = AMSId.IndexOf("000310");      //get position of house SNAPON (0031) + length (0006) as explained in URS
                if (pos >= 0)
                {
                    // Example: a stripped ID "12000310" followed by "0A1B" finds pos 2 and reads
                    // chars 8..11, "0A1B", which is 2587. Text that is not hex makes Convert throw
                    // FormatException, and this method does not catch it.
                    deviceTypeCode = AMSId.Substring(pos + 3*2, 2 * 2);     //pos + 6 ignores 0003100006, read next 2 bytes
                }

            }

            if (!string.IsNullOrEmpty(deviceTypeCode))
            {
                return Convert.ToInt32(deviceTypeCode, 16);    //Convert From hex to decimal int
            }

            return 0;   //If unknown device type return 0
        }

        /// <summary>
        /// Asks AMS ("AMSGenericExports.DeviceParams") for its device list and saves it as
        /// AMSDeviceList.xml in common application data, where the service saves it too. False
        /// when AMS is not there (the list saved before is then read) or the list cannot be saved.
        /// </summary>
        public static bool GetDeviceListFromAMS()
        {
            try
            {
                Guid clsid = default(Guid);
                int hr = COMNative.CLSIDFromProgID("AMSGenericExports.DeviceParams", ref clsid);
                if (hr != 0)
                {
                    _Log.Error("GetDeviceListFromAMS: AMS device list not available, CLSIDFromProgID failed w/err 0x" + hr.ToString("X"));
                    return false;
                }
                object deviceParams = Activator.CreateInstance(Type.GetTypeFromCLSID(clsid));
                object returnedXML = deviceParams.GetType().InvokeMember("GetDeviceList", System.Reflection.BindingFlags.InvokeMethod, null, deviceParams,
                    new object[] { null, "<AMSExportParams Version=\"1\" ClientId=\"GALRAVIO1\" AllBlocks=\"true\"></AMSExportParams>" });
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(returnedXML.ToString());
                doc.Save(SnapOnApplication.GetCommonAppDataPath("\\AMSDeviceList.xml"));
                return true;
            }
            catch (Exception ex)
            {
                _Log.Error("Exception while saving AMSDeviceList.xml file", ex);
                return false;
            }
        }
    }
}
