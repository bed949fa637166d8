using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Xml;
using DPI;
using SOLRELIO.Common;
using DPI.Windows;
using Microsoft.Practices.Unity;
using System.Reflection;
using SOLRELIO.UI;
using SOLRELIO.DortaTro;
using MeterVerification.Model;
using DPI.Logging;
using NLog;
using NLog.Targets;
using MeterVerification.Model.DALInterface;
using SciChart.Charting.Visuals;

namespace MeterVerification
{
    public partial class App : System.Windows.Application
    {
        private Bootstrapper _BootStrapper;
        private static readonly Logger  _Log = LogManager.GetLogger("App");
        public static DalraLor.MeterVerificationContext MeterVerificationContext = new DalraLor.MeterVerificationContext();
        public static bool Exit = false;

        bool CommandLineLaunch = false;          //debug command line launch
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);
            // Logging is configured before the first log call. The static logger picks up the new
            // configuration.
            Log();

            _Log.Debug("\n\n Enter App.OnStartup!");
           
            // Keyed by assembly name. A later launch is refused here, and the running copy gets
            // SingleInstanceCallback instead.
            if (!ApplicationInstanceManager.CreateSingleInstance(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, SingleInstanceCallback))
            {
                _Log.Debug("An instance of the Meter Verification SNAP-ON is already running.", "Meter Verification v3.4");
                DPIMessageBox.Show("An instance of the Meter Verification SNAP-ON is already running.", "Meter Verification v3.4");
                return;
            }
           
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the executable path, so at least two real switches are needed. For
            // example, "app.exe /dX /uY" has Length 3.
            CommandLineLaunch = (args.Length > 2);

            // Only an automation launch starts the COM server. The command-line path reads its
            // identity from the arguments and AMSDeviceList.xml instead.
            if (CommandLineLaunch == false)
            {
                 // Run the com server
                 AMSComServer.Instance.Run();
                 _Log.Debug(" AMSComServer.Instance.Run() Exit!");
            }

            // Now create the prism application (to replace the need to declare statrup uri in app.xaml
            _Log.Debug("OnStartup: Before initializing BootStrapper");
            try
            {
                // Identity is resolved before Run. BeginInvoke defers Run until after OnStartup
                // returns.
                _BootStrapper = new Bootstrapper()
                {
                    Identity = CommandLineLaunch ? GetDeviceCommandLineLaunch() : GetDeviceCOMLaunch()
                };
          
                // Run the bootstrapper. Note we aren't using a synchronization context here.
                Current.Dispatcher.BeginInvoke(new Action(() => _BootStrapper.Run(true)));
                SciChartSurface.SetRuntimeLicenseKey("YOUR_SCICHART_LICENSE_KEY");
            }
            catch (Exception ex)
            {
                _Log.Error("Exception Captured in App:OnStartup ", ex);
            }

            _Log.Debug("\n Exit App.OnStartup!\n\n");
        }
        // Callback for SNAPON is already running
        void SingleInstanceCallback(object sender, InstanceCallbackEventArgs args)
        {
            if (args == null || this.Dispatcher == null)
            {
                return;        // get out its not initialised
            }

            Action<bool> action = (x =>
            {
                // A second launch can arrive before Run has built the container. In that case no
                // window is activated.
                if (_BootStrapper != null && _BootStrapper.Container != null)
                {
                    try
                    {
                        var mainWindow = _BootStrapper.Container.Resolve<MainWindow>("MeterVerificationWindow");
                        if (mainWindow != null)
                        {
                            mainWindow.Activate();
                        }
                    }
                    catch (Exception e)
                    {
                        _Log.Error("Exception Captured in App:SingleInstanceCallback", e);
                    }
                }
            });

            // Force it to run in the main UI thread
            this.Dispatcher.Invoke(action, true);
        }
        private AMSDeviceIdentity GetDeviceCOMLaunch()
        {
            #region Create AMSDeviceIdentity
            var device = new AMSDeviceIdentity();
            device.VendorCode = 31;
      
            try
            {
                string comLineData = AMSComLaunch.AMSdata;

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
        private AMSDeviceIdentity GetDeviceCommandLineLaunch()
        {

            #region Create AMSDeviceIdentity
            var device = new AMSDeviceIdentity();
            device.VendorCode = 31;

            try
            {
                string[] args = Environment.GetCommandLineArgs();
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
                    using (XmlReader reader = XmlReader.Create(SnapOnApplication.GetAbsoultePath("\\AMSDeviceList.xml")))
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
            // This path always appends "/Param/", whatever the protocol.
            device.AMSDeviceID = device.AMSDeviceID + "/Param/";                                              //append /Param/ at the end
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
        private string GetDataFromXml(string amsData, string element)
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
        public int ParseAndGetDeviceTypeCode(string AMSId, string protocol)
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

        private void Log()
        {
            var config = new NLog.Config.LoggingConfiguration();

            // Targets where to log to: File
            var fileTarget = new NLog.Targets.FileTarget();
            config.AddTarget("file", fileTarget);

            fileTarget.FileName = "${specialfolder:folder=CommonApplicationData}/GALRAVIO/AMS Snap-On/Meter Verification/logs/MeterVerification1.log";
            // With rolling numbering, archive .00000 is always the newest. Beyond 20 archives the
            // oldest is deleted, which caps the archives at about 20 × 256000 bytes.
            fileTarget.ArchiveFileName = "${specialfolder:folder=CommonApplicationData}/GALRAVIO/AMS Snap-On/Meter Verification/logs/MeterVerification1.{#####}.log";
            fileTarget.ArchiveAboveSize = 2*128000;	// (2 * 128000) size in bytes before file will be archived i.e. 256000 = 250KB.
            fileTarget.MaxArchiveFiles = 20;        // Max number of log files to archive
            fileTarget.ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.Rolling;
            // Allows more than one process to append to the same log file.
            fileTarget.ConcurrentWrites = true;
            fileTarget.Layout = "${longdate} ${level} ${message}";
            var asyncFileTarget = new NLog.Targets.Wrappers.AsyncTargetWrapper(fileTarget);//Use async override so that it doesn't block calling code execution on I/O
            config.AddTarget("file", asyncFileTarget);

            // Rules for mapping loggers to targets            
            var rule = new NLog.Config.LoggingRule("*", LogLevel.Debug, asyncFileTarget);
            // The rule targets the async wrapper directly, so every logger at Debug or above
            // writes through it.
            config.LoggingRules.Add(rule);

            // Apply config           
            NLog.LogManager.Configuration = config;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        protected override void OnLoadCompleted(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnLoadCompleted(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
        }

    }
}
