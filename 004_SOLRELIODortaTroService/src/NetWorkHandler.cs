using System ;
using System.Linq ;
using NLog;
using DPI;
using SOLRELIO.Common;

namespace SOLRELIO.DortaTro.Service
{
    using System . Collections . Generic ;
    using System.Windows.Forms ;
    using SOLRELIO.DortaTro.WPFCore ;
    using SOLRELIO . Configuration ;

    /// <summary>
    /// Keeps at most one running task per network key and maps each device tag to the path used as
    /// that key.
    /// </summary>
    internal class NetworkHandler
    {
        private SchedulerService _SchedulerService;
        public System.Collections.Generic.Dictionary<string , string> DevicesPathDictionary = new System.Collections.Generic.Dictionary<string , string>();
        public System.Collections.Generic.Dictionary<string , IDortaTroTask> NetworkDictionary = new System.Collections.Generic.Dictionary<string , IDortaTroTask>();
        private AMSDeviceInfoList amsDevInfoList;
        private List<string> _AMSTagList = new List<string>();

        public NetworkHandler()
        {
            // Registers this instance in the container so other components resolve this same
            // handler.
            Global.Container.RegisterInstanceWithLifetimeManager<NetworkHandler>(this);
            this._SchedulerService = Global.Container.Resolve<SchedulerService>();
        }

        public string GetDevicePhysicalPath(string device)
        {
            string retValue = "Unknown";

            return retValue;
        }

        public bool IsNetWorkTaskExist(string network)
        {
            // NetworkDictionary and _AMSTagList are both guarded by locking on NetworkDictionary,
            // so every access to either list must take this lock.
            System.Threading.Monitor.Enter(this.NetworkDictionary);
            try
            {
                foreach (string amsTag in _AMSTagList)
                {
                    string DevicePath = this.GetDevicePhysicalPath(amsTag);
                    if (DevicePath == network)
                    {
                        return true;
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this.NetworkDictionary);
            }
            return false;
        }

        public IDortaTroTask GetNetworkTask(string network)
        {
            System.Threading.Monitor.Enter(this.NetworkDictionary);
            IDortaTroTask networkTask = null;
            try
            {
                if (this.NetworkDictionary.ContainsKey(network))
                {
                    networkTask = this.NetworkDictionary[network];
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this.NetworkDictionary);
            }

            return networkTask;
        }

        public void AddNetworkTask(string network, string amsTag, IDortaTroTask task)
        {
            System.Threading.Monitor.Enter(this.NetworkDictionary);
            try
            {
                // Only the first task added for a network is kept. A later add for the same
                // network is ignored, and its tag is not recorded either.
                if (!this.NetworkDictionary.ContainsKey(network))
                {
                    this.NetworkDictionary[network] = task;
                    _AMSTagList.Add(amsTag);

               }
            }
            finally
            {
                System.Threading.Monitor.Exit(this.NetworkDictionary);
            }
        }

        public void RemoveNetworkTask(string network, string amsTag)
        {
            System.Threading.Monitor.Enter(this.NetworkDictionary);
            try
            {
                // The tag is removed only when the network is present, which keeps the tag list in
                // step with the dictionary.
                if (this.NetworkDictionary.ContainsKey (network))
                {
                    this.NetworkDictionary.Remove(network);
                    _AMSTagList.Remove(amsTag);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this.NetworkDictionary);
            }
        }

        public bool UpdateDevicesPhysicalPathCollection()
        { 
            DPI.Log.Debug( "Started: UpdateDevicesPhysicalPathCollection");
            SchedulerService schedulerService = Global.Container.Resolve<SchedulerService>();
            amsDevInfoList = schedulerService.GetAvailableDeviceList();

            List<string> PlantServersHandled = new List<string>();


            // Pass1 - to get path for HART physical layer interface
            foreach(AMSDeviceInfo amsDeviceInfo in amsDevInfoList)
            {
               // Each plant server is queried once. A server whose connect fails is not marked as
               // handled, so a later device on it tries again.
               if (!PlantServersHandled.Contains(amsDeviceInfo.PlantServer))
               {
                  OPCProxyServer opcProxyServer = new OPCProxyServer();
                  if (opcProxyServer.Connect(amsDeviceInfo.PlantServer))
                  {
                     PlantServersHandled.Add(amsDeviceInfo.PlantServer);
                     System.Windows.Forms.TreeNode deviceTree = opcProxyServer.GetNetWorkTree();
                     this.ParseDeviceNode(deviceTree, amsDeviceInfo.PlantServer);              
                  }
               }

            }


            // Pass2 - to get physical path for devices on HART physical layer
            {
               List<string> DeviceConnectedToHartPhisicalLayer = new List<string>();
               foreach(string amsTag in DevicesPathDictionary.Keys)
               {
                  // Device list tags are trimmed before comparison, matching the trimmed keys
                  // stored by ParseDeviceNode.
                  AMSDeviceInfo amsDeviceInfo = amsDevInfoList.Where(i => i.AMSTag.Trim() == amsTag).FirstOrDefault();

                  if (amsDeviceInfo != null && amsDeviceInfo.MajorCategory == "Interface" && amsDeviceInfo.Protocol == "HART")
                  {
                     // this device is a HART physical interface, read parameter 25 to get the number of devices on the HART physical layer
                     OPCProxyServer opcProxyServer = new OPCProxyServer();
                     if (opcProxyServer.Connect(amsDeviceInfo.PlantServer))
                     {
                        string deviceId = amsDeviceInfo.AMSId;
                        opcProxyServer._DeviceTag =  "/DeviceId/" + deviceId + "/Param/";

                        byte[] cmdArray = new byte[1];
                        byte[] returnArray = null;
                        cmdArray[0] = 0;
                        opcProxyServer.ReadCmd(cmdArray, Constants.HARTDataType.BIT_ENUM, out returnArray);
                        if (returnArray != null  &&  returnArray.Length >= 26
                              &&  returnArray[25] == 132 )
                        {
                              // this HART physical interface is connected with another HART physical interface, 
                              // there is no automatic way to determine its multi-drop address, so designated as unsupported
                              DeviceConnectedToHartPhisicalLayer.Add(amsTag);
                        }
                     }
                  }
               }
 
               foreach(string hartPhysicalInterfaceHub in DeviceConnectedToHartPhisicalLayer)
               {
                  string devicePath = DevicesPathDictionary[hartPhysicalInterfaceHub];
                  // Requires the hub path to contain "/Device/"; otherwise Substring throws. For
                  // example, "Net/A/Device/Hub1" becomes "Net/A".
                  devicePath = devicePath.Substring(0, devicePath.IndexOf("/Device/"));
                  Dictionary<string, string> devicesBeingReplaced = new Dictionary<string, string>();

                  // find all the HART interface connected to another HART interface
                  foreach (string amsTag in DevicesPathDictionary.Keys)
                  {
                     string path = DevicesPathDictionary[amsTag];
                     // Substring match: the hub itself and every device whose path includes the
                     // prefix get that prefix as their path, so they all share one network key.
                     if (path.Contains(devicePath))
                     {
                        devicesBeingReplaced[amsTag] = devicePath ;
                     }
                  }

                  // mark the above HART physical interface and devices on the HART layer as unsupported
                  foreach(string deviceTag in devicesBeingReplaced.Keys)
                  {
                     string pathValue = devicesBeingReplaced[deviceTag];
                     DevicesPathDictionary[deviceTag] = pathValue;
                  }

               }
            }

            return true;
        }



        public System.Windows.Forms.TreeNode ParseDeviceNode(System.Windows.Forms.TreeNode rootNode, string serverName)
        {
            System.Windows.Forms.TreeNode deviceNode = null;

            // Nodes other than "Device" are searched recursively. Children of a "Device" node are
            // read as device entries and are not descended into.
            foreach (System.Windows.Forms.TreeNode node in rootNode.Nodes)
            {
                if (node.Text == "Device")
                {
                    foreach (System.Windows.Forms.TreeNode deviceNode1 in node.Nodes)
                    {
                        string deviceAMSTag = deviceNode1.Text.Trim();
                        // Double slashes in the tag are collapsed so the keys match tags written
                        // with single slashes.
                        deviceAMSTag = deviceAMSTag.Replace("//", "/");
                        if (!string.IsNullOrEmpty(deviceNode1.Name))
                        {
                            // The node text is removed from the end of the name as an exact suffix.
                            // For example, "Net/Dev1" with text "Dev1" gives "Net/".
                            string devicePath = deviceNode1.Name.EndsWith(deviceNode1.Text, StringComparison.Ordinal)
                                ? deviceNode1.Name.Substring(0, deviceNode1.Name.Length - deviceNode1.Text.Length)
                                : deviceNode1.Name;

                            DevicesPathDictionary[deviceAMSTag] = devicePath;
                            Log.Debug(string.Format ("Device Path: Device = {0}, Path = {1}", deviceAMSTag , devicePath));
                        }
                    }
                }
                else
                {
                    deviceNode = this.ParseDeviceNode(node, serverName);
                }
            }

            return deviceNode;
        }

    }
}
