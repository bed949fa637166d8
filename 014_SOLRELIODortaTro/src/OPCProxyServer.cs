/*
 * Wraps one OPC DA server connection for a single device, whose tag is prefixed to every item
 * name. Connect creates the server object that every other call uses, so it has to come first.
 * CreateGroup makes inactive subscriptions that are tracked for cleanup, and AddItems registers
 * client items and copies the server handles back onto them. ReadOPCItem and WriteOPCItem then
 * move values, pairing server results with client items by position. ReadCmd sends a raw HART
 * frame through a short-lived group and reads the reply, ReadDeviceProfile reads one profile item
 * the same way, and Disconnect removes all groups before releasing the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Opc.Da;
using Opc;
using Opc.Cpx;
using System.Windows.Forms;
using DPI;

namespace SOLRELIO.DortaTro
{
    public class OPCProxyServer
    {
        /// <summary>
        /// Null until Connect and set back to null by Disconnect; every browse, group and
        /// disconnect call dereferences it.
        /// </summary>
        private Opc.Da.Server _OpcDAServer;
        /// <summary>
        /// Groups created by CreateGroup, kept so RemoveGroups can cancel and dispose them; ReadCmd
        /// and ReadDeviceProfile remove their temporary groups themselves.
        /// </summary>
        private List<ISubscription> _Subscription = new List<ISubscription>();
        /// <summary>
        /// Set only while ReadCmd runs; WriteHARTFrameItem takes its first item's server handle and
        /// writes through its group.
        /// </summary>
        public OPCClientGroup RawCmdOPCClientGrp;
        /// <summary>
        /// Prefix for every item name; with the default empty string the names are the bare OPC
        /// names.
        /// </summary>
        public string _DeviceTag = string.Empty;
        /// <summary>
        /// Incremented for each created group and decremented for each removed one.
        /// </summary>
        private int _GroupCount;

        public OPCProxyServer()
        {

        }

        public OPCProxyServer(string deviceTag)
        {
            _DeviceTag = deviceTag;
        }

        ~OPCProxyServer()
        {
        }

        /// <summary>
        /// Groups start inactive with a 5000 ms update rate, so the server sends no data-change
        /// updates and values move through the explicit Read and Write calls. On any failure the
        /// error is logged and null is returned, and the group is neither tracked nor counted.
        /// </summary>
        public Subscription CreateGroup(string grpName)
        {
            Subscription grp = null;
            try
            {
                SubscriptionState groupState = new SubscriptionState();
                groupState.Active = false;
                groupState.UpdateRate = 5000;
                groupState.Name = grpName;

                grp = (Subscription)_OpcDAServer.CreateSubscription(groupState);
                _Subscription.Add(grp);
                _GroupCount += 1;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("OPCProxyServer->CreateGroup: Exception occured!, {0}", e));
            }
            return grp;
        }

        public void AddItems(ref OPCClientGroup opcClientGroup)
        {
            // The request array follows ItemCollection order, and the server's results are matched
            // back to the items by that same position.
            Item[] myItemArray = new Item[opcClientGroup.ItemCollection.Count()];
            int i = 0;

            foreach (var singleClientItem in opcClientGroup.ItemCollection)
            {
                Item item = CreateItem(singleClientItem.OPCName);
                myItemArray.SetValue(item, i);
                i += 1;
            }

            ItemResult[] returnResults = opcClientGroup.Group.AddItems(myItemArray);
            
            // A null or empty result array throws; an array shorter than the item list fails on
            // the indexing below instead.
            if (returnResults == null || returnResults.Count() <= 0)
            {
                Log.Error("OPCProxyServer->AddItems: Unable to add items to group! either resultArray is null OR has zero count, and throw exception");
                throw new Exception("Unable to Add items.");
            }

            i = 0;
            foreach (var singleClientItem in opcClientGroup.ItemCollection)
            {
                singleClientItem.ServerHandle = returnResults[i].ServerHandle;
                singleClientItem.ClientHandle = returnResults[i].ClientHandle;
                // Handles are copied even for an item the server rejected; the failure is only
                // logged, not raised.
                if (returnResults[i].ResultID != ResultID.S_OK)
                {
                    Log.Error("Item Failed to add = " + singleClientItem.Name + "Result ID = " + returnResults[i].ResultID.ToString());
                }
                i += 1;
            }
        }

        /// <summary>
        /// Registers the single HART_Frame item. ReadCmd builds ItemCollection with exactly one
        /// entry, which matches the one result copied back below.
        /// </summary>
        public void AddRawHartCmd(ref OPCClientGroup opcClientGroup)
        {
            Item item = CreateItemforHARTFrame();
            Item[] myItemArray = new Item[1];

            myItemArray.SetValue(item, 0);

            ItemResult[] returnResults = opcClientGroup.Group.AddItems(myItemArray);

            if (returnResults == null || returnResults.Count() <= 0)
            {
                Log.Error("OPCProxyServer->AddRawHartCmd: Unable to add Raw HART Command!, and throw exception");
                throw new Exception("Unable to Add items.");
            }

            int i = 0;
            foreach (var singleClientItem in opcClientGroup.ItemCollection)
            {
                singleClientItem.ServerHandle = returnResults[i].ServerHandle;
                singleClientItem.ClientHandle = returnResults[i].ClientHandle;
                i += 1;
            }
        }

        private void RemoveGroups()
        {
            // Every tracked group is cancelled, disposed and uncounted, then the list is emptied;
            // the raw command group is removed too if ReadCmd left it set.
            if (_Subscription.Count > 0)
            {
                foreach (var subscription in _Subscription)
                {
                    RemoveGroup(subscription);
                }
                _Subscription.Clear();
            }

            if (RawCmdOPCClientGrp != null)
            {
                if (RawCmdOPCClientGrp.Group != null)
                {
                    RemoveGroup(RawCmdOPCClientGrp.Group);
                }
                RawCmdOPCClientGrp = null;
            }
        }

        private void RemoveGroup(ISubscription group)
        {
            CancelSubscription(group);
            group.Dispose();
            group = null;
            _GroupCount -= 1;
        }

        /// <summary>
        /// Errors from the server are logged and swallowed, so RemoveGroups and the temporary-group
        /// teardown still go on to dispose the group.
        /// </summary>
        public void CancelSubscription(ISubscription group)
        {
            try
            {
                _OpcDAServer.CancelSubscription(group);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("OPCProxyServer->CancelSubscription: Exception while canceling the subscription. {0}", e));
            }
        }

        public bool Connect(string plantServer)
        {
            try
            {
                URL url = new URL("opcda://" + plantServer + "/AMS.OPCServer.1");
                Log.Debug(string.Format("OPCProxyServer->Connect: Establish communication with AMS OPC server {0}",url.ToString()));
                _OpcDAServer = new Opc.Da.Server(new OpcCom.Factory(), url);
                ComplexTypeCache.Server = _OpcDAServer;
                WebProxy webProxy = null;
                ConnectData connData = new ConnectData(null, webProxy);
                connData.LicenseKey = "OPC_LICENSE_KEY_PLACEHOLDER";
                Log.Debug("OPCProxyServer->Connect: AMS OPC server object created, executing connect method");
                _OpcDAServer.Connect(connData);
                Log.Debug(string.Format("OPCProxyServer->Connect: _OpcDAServer.IsConnected = {0}", _OpcDAServer.IsConnected));
            }
            catch (Exception exception)
            {
                Log.Error(string.Format("OPCProxyServer->Connect: Exception while connecting to the server. {0}", exception));
                // Any exception during creation or connection yields false; otherwise the result
                // is the server's own IsConnected state after Connect returns.
                return false;
            }
            return _OpcDAServer.IsConnected;
        }

        /// <summary>
        /// Needs a prior Connect, since it dereferences the server object. Returns the connection
        /// state left after disconnecting, so false means it ended disconnected; either way the
        /// object is disposed and a new Connect is required.
        /// </summary>
        public bool Disconnect()
        {
            RemoveGroups();
            if (_OpcDAServer.IsConnected)
            {
                _OpcDAServer.Disconnect();
            }
            bool _returnStatus = _OpcDAServer.IsConnected;
            _OpcDAServer.Dispose();
            _OpcDAServer = null;
            return _returnStatus;
        }

        /// <summary>
        /// Names follow CreateItem: tag "Dev" with OPCName "PV" gives "DevPV/Value". Returns 0 when
        /// every item is S_OK, otherwise the code of the last failing item. Every item's ResultID is
        /// updated.
        /// </summary>
        public long WriteOPCItem(OPCClientGroup OpcClientGroup)
        {
            long returnStatus = 0;
            int i = 0;
            ItemValue[] itemValues = new ItemValue[OpcClientGroup.ItemCollection.Count];
            foreach (var myDeviceItem in OpcClientGroup.ItemCollection)
            {
                // Each write gets a fresh client handle, Good quality and the current time, with
                // the server handle stored by AddItems.
                ItemValue temp = new ItemValue();
                temp.ItemName = _DeviceTag + myDeviceItem.OPCName + "/Value";
                temp.ClientHandle = Guid.NewGuid();
                temp.Quality = Quality.Good;
                temp.Timestamp = DateTime.Now;
                temp.ServerHandle = myDeviceItem.ServerHandle;
                temp.Value = myDeviceItem.Value;
                itemValues.SetValue(temp, i);
                Log.Debug(string.Format("OPCProxyServer->WriteOPCItem: Item = {0}, Value = {1}",myDeviceItem.Name,temp.Value));
                i += 1;
            }

            IdentifiedResult[] results = OpcClientGroup.Group.Write(itemValues);

            i = 0;
            // Results are paired with items by position, as in AddItems.
            foreach (var myDeviceItem in OpcClientGroup.ItemCollection)
            {
                if (results[i].ResultID != ResultID.S_OK)
                {
                    Log.Error(string.Format("OPCProxyServer->WriteOPCItem: {0} item failed to write, Result ID is {1}, Result code is {2:X}", myDeviceItem.Name, results[i].ResultID, results[i].ResultID.Code));
                }

                if (results[i].ResultID != ResultID.S_OK)
                {
                    returnStatus = Convert.ToInt64(results[i].ResultID.Code);
                }
                myDeviceItem.ResultID = results[i].ResultID;
                i += 1;
            }
            return returnStatus;
        }

        /// <summary>
        /// Reads every item of the group in one call and copies value, quality and ResultID back
        /// onto each item by position. Returns 0 when all reads succeed, otherwise the code of the
        /// last failing item; with A failing and B succeeding, A's code is returned.
        /// </summary>
        public long ReadOPCItem(OPCClientGroup opcClientGroup)
        {
            long returnStatus = 0;
            int i = 0;
            Item[] itemValues = new Item[opcClientGroup.ItemCollection.Count];
            foreach (var myDeviceItem in opcClientGroup.ItemCollection)
            {
                Item temp = new Item();
                temp.ItemName = _DeviceTag + myDeviceItem.OPCName + "/Value";
                temp.ClientHandle = Guid.NewGuid();
                temp.ServerHandle = myDeviceItem.ServerHandle;
                itemValues.SetValue(temp, i);
                i += 1;
            }

            ItemValueResult[] tempValues = opcClientGroup.Group.Read(itemValues);

            i = 0;
            foreach (var myDeviceItem in opcClientGroup.ItemCollection)
            {
                myDeviceItem.Value = tempValues[i].Value;
                myDeviceItem.Quality = tempValues[i].Quality;
                myDeviceItem.ResultID = tempValues[i].ResultID;

                if (myDeviceItem.ResultID != ResultID.S_OK)
                {
                    returnStatus = Convert.ToInt64(myDeviceItem.ResultID.Code);
                    Log.Error(string.Format("OPCProxyServer->ReadOPCItem: {0} item failed to read, Result ID is {1}, Result code is {2}", myDeviceItem.Name, myDeviceItem.ResultID, returnStatus));
                }
                else
                {
                    Log.Debug(string.Format("OPCProxyServer->ReadOPCItem: Item = {0}, Value = {1}, ResultID = {2}", myDeviceItem.Name, myDeviceItem.Value, myDeviceItem.ResultID));
                }

                i += 1;
            }
            return returnStatus;
        }

        /// <summary>
        /// Needs RawCmdOPCClientGrp to hold a registered HART_Frame item, as ReadCmd sets up.
        /// Writes the framed command, then reads the same item back as the reply.
        /// </summary>
        public long WriteHARTFrameItem(byte[] data, int cmdNo, out byte[] response)
        {
            response = null;

            ItemValue itemFrame = new ItemValue();
            itemFrame.ItemName = _DeviceTag + "HART_Frame";
            itemFrame.Value = ComposeHARTCommandData(data,cmdNo);
            itemFrame.ClientHandle = Guid.NewGuid();
            itemFrame.Quality = Quality.Good;
            itemFrame.Timestamp = DateTime.Now;
            itemFrame.ServerHandle = RawCmdOPCClientGrp.ItemCollection[0].ServerHandle;

            ItemValue[] itemValues = new ItemValue[1];
            itemValues.SetValue(itemFrame, 0);

            // An exception from Write becomes a one-entry E_NETWORK_ERROR result, so the check
            // below returns its code instead of the method throwing.
            IdentifiedResult[] results = null;
            try
            {
                results = RawCmdOPCClientGrp.Group.Write(itemValues);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("OPCProxyServer->WriteHARTFrameItem: Exception ocurred while perform RAW HART operation.\r\n{0}", e));
                if (results == null)
                {
                    results = new IdentifiedResult[1];
                    results[0] = new IdentifiedResult();
                    results[0].ResultID = ResultID.E_NETWORK_ERROR;
                }
            }

            // A lost connection is only logged here; the write's result code decides what happens
            // next.
            if (_OpcDAServer.IsConnected == false)
            {
                Log.Error("OPCProxyServer->WriteHARTFrameItem: _OpcDAServer.IsConnected is FALSE!!!!");
            }

            // On a failed write, response stays null and the write's result code is returned.
            if (results[0].ResultID != ResultID.S_OK)
            {
                return Convert.ToInt64(results[0].ResultID.Code);
            }

            CreateItemforHARTFrame();

            Item[] items = new Item[1];
            Item temp = new Item();
            temp.ItemName = _DeviceTag + "HART_Frame";
            temp.ClientHandle = Guid.NewGuid();
            temp.ServerHandle = RawCmdOPCClientGrp.ItemCollection[0].ServerHandle;

            items.SetValue(temp, 0);

            ItemValueResult[] tempValues = RawCmdOPCClientGrp.Group.Read(items);
            // The reply value is cast straight to byte[] and returned together with the read's own
            // result code.
            if (tempValues != null && tempValues.Count() > 0)
            {
                response = (byte[])tempValues[0].Value;
                return Convert.ToInt64(tempValues[0].ResultID.Code);
            }
            // An empty read result gives an empty response and a fixed no-reply error code.
            response = new byte[0];
            return AMSErrorCode.HART_RAWCOMMAND_COMM_ERROR1; // no reply
        }

        /// <summary>
        /// Frame layout is command number, data length, then the data: cmdNo 3 with data {10, 20}
        /// gives {3, 2, 10, 20}. Both header values are cast to byte, so a data length of 300 is
        /// stored as 44.
        /// </summary>
        private byte[] ComposeHARTCommandData(byte[] data, int cmdNo)
        {
            byte[] newBytes = new byte[data.Length + 2];
            newBytes[0] = (byte)cmdNo;
            newBytes[1] = (byte)data.Length;
            // now we add data in command
            Buffer.BlockCopy(data, 0, newBytes, 2, data.Length);
            return newBytes;
        }

        /// <summary>
        /// Sets only the name and a fresh client handle; the server handle is assigned when
        /// AddItems registers the item.
        /// </summary>
        private Item CreateItem(string itemName)
        {
            Item item = new Item();
            item.ClientHandle = Guid.NewGuid();
            item.ItemName = _DeviceTag + itemName + "/Value";
            return item;
        }

        private Item CreateItemforHARTFrame()
        {
            Item item = new Item();
            item.ClientHandle = Guid.NewGuid();
            item.ItemName = _DeviceTag + "HART_Frame";
            return item;
        }


        /// <summary>
        /// Browses the whole address space, starting from an empty item name, into an unnamed root
        /// node.
        /// </summary>
        public TreeNode GetNetWorkTree()
        {
            TreeNode rootnode = new TreeNode();
            FillNodes(ref rootnode, "");
            return rootnode;
        }

        /// <summary>
        /// Uses a temporary group with one profile item, reads it, and tears the group down again,
        /// undoing CreateGroup's tracking and count.
        /// </summary>
        public int ReadDeviceProfile()
        {
            OPCClientGroup OpcClientGroup = new OPCClientGroup();
            OpcClientGroup.Groupname = "deviceProfilegroup";
            OpcClientGroup.Group = CreateGroup(OpcClientGroup.Groupname);
            OpcClientGroup.ItemCollection = new List<OPCClientSideItem>();
            OpcClientGroup.ItemCollection.Add(new OPCClientSideItem("deviceProfile", "device_profile"));

            AddItems(ref OpcClientGroup);
            ReadOPCItem(OpcClientGroup);

            OPCClientSideItem _item = OpcClientGroup.ItemCollection[0];
            int returnValue = 0;
            // The read status is not used; only a null value maps to 0. Any other value goes
            // through Convert.ToInt16, so a value outside the short range throws.
            if (_item.Value != null)
            {
                returnValue = Convert.ToInt16(_item.Value);
            }
            CancelSubscription(OpcClientGroup.Group);
            OpcClientGroup.Group.Dispose();
            _Subscription.Remove(OpcClientGroup.Group);
            _GroupCount -= 1;
            OpcClientGroup.Group = null;
            return returnValue;
        }

        /// <summary>
        /// Builds a temporary group holding the HART_Frame item and exposes it through
        /// RawCmdOPCClientGrp for WriteHARTFrameItem, then tears it down. The status code from
        /// WriteHARTFrameItem is not passed on, so callers see only response: null after a failed
        /// write, empty when the read-back returned nothing.
        /// </summary>
        public void ReadCmd(byte[] data, int cmd, out byte[] response)
        {

            OPCClientGroup newRawHartCmdOPCClientGrp = new OPCClientGroup();
            string grpName = "RawHartCmd";
            newRawHartCmdOPCClientGrp.Groupname = grpName;
            newRawHartCmdOPCClientGrp.Group = CreateGroup(grpName);
            string HartFrameItem = _DeviceTag + "HART_Frame";
            newRawHartCmdOPCClientGrp.ItemCollection = new List<OPCClientSideItem>();
            newRawHartCmdOPCClientGrp.ItemCollection.Add(new OPCClientSideItem("RawHartCmd", HartFrameItem));

            // If this throws, the new group stays in _Subscription and is left for RemoveGroups to
            // clean up.
            AddRawHartCmd(ref newRawHartCmdOPCClientGrp);
            RawCmdOPCClientGrp = newRawHartCmdOPCClientGrp;
            WriteHARTFrameItem(data,cmd,out response);
            CancelSubscription(newRawHartCmdOPCClientGrp.Group);
            newRawHartCmdOPCClientGrp.Group.Dispose();
            _Subscription.Remove(newRawHartCmdOPCClientGrp.Group);
            _GroupCount -= 1;
            newRawHartCmdOPCClientGrp.Group = null;
            RawCmdOPCClientGrp = null;
        }

        /// <summary>
        /// Adds each browse element as a child node, with its text set to the display name and its
        /// Name key set to the item ID, then recurses into it. Children of a node whose text is
        /// "Device" are added but not browsed further. An exception at any level is logged at debug
        /// level and leaves that subtree partly filled, while the rest of the tree is still built.
        /// </summary>
        private void FillNodes(ref TreeNode rootnode, string ItemName)
        {
            try 
            {

                Opc.Da.BrowseFilters browseFilter = new BrowseFilters();
                ItemIdentifier rootiStr;

                rootiStr = new ItemIdentifier(ItemName);
                Opc.Da.BrowsePosition position;
                Opc.Da.BrowseElement[] elements = _OpcDAServer.Browse(rootiStr, browseFilter, out position);


                foreach (Opc.Da.BrowseElement elmt in elements)
                {
                    TreeNode newnode = rootnode.Nodes.Add(elmt.Name);
                    newnode.Name = elmt.ItemName;

                    if (newnode.Parent.Text != "Device")
                    {
                        FillNodes(ref newnode, elmt.ItemName);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Debug(string.Format("OPCProxyServer->FillNodes: Exception occurred while browsing the item - {0} - {1}", ItemName, e));
            }


        }
    }
}
