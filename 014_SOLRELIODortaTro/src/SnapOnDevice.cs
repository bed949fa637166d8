/// Snap-On Device Class
/// Description: This class represents the Snap-On Device.
using System;
using System.Threading;
using System.Windows.Threading;
using System.Linq;
using DPI;
using System.Windows;
using SOLRELIO.Network;
using SOLRELIO.Client;
using SOLRELIO.Data;
using SOLRELIO.Common;

namespace SOLRELIO.DortaTro {
    /// <summary>
    /// Device class that adds licence-type detection, retrying read and write wrappers, and
    /// configuration-driven item groups to ClientFDADevice. Initialize runs the base setup steps
    /// and then derives SMVLicenseType from feature flags and a licence read. MsgRead and MsgWrite
    /// retry only on the communication error code. GetGroup builds named item groups from the group
    /// configuration section, and GetItemCollectionFromGroup turns them into read requests.
    /// </summary>
    public class SnapOnDevice : ClientFDADevice {

        private object _MsgWindow = null; // a WPF Window; typed object so the class loads without WPF
        /// <summary>
        /// Name of the configuration section GetGroup searches for group definitions.
        /// </summary>
        private static readonly string GroupSectionName = "groupSection";
        /// <summary>
        /// The one status code that makes MsgRead and MsgWrite retry; any other bad status is
        /// returned after the first attempt. It is also the status returned when the retry limits
        /// run out.
        /// </summary>
        private const int CommunicationErrorCode = 5101;
        /// <summary>
        /// Limits shared by the three retry loops: 30 minutes since the first attempt or 30 counted
        /// retries, whichever comes first. With the 300 ms pause the count limit ends the loop
        /// after 31 retries and about 9 seconds of sleeping, so the time limit only matters when
        /// each attempt is slow.
        /// </summary>
        private const int CommunicationTimeoutMinutes = 30;
        private const int MaxCommunicationRetries = 30;

        public SnapOnDevice(SOLRELIO.UI.IDPIContainer container, IDataSource dataSource) : base(container, dataSource) { }

        /// <summary>
        /// The licence type is resolved last; GetSMVLicenseType queries feature flags, may build
        /// item groups from DeviceConfiguration and reads from the device.
        /// </summary>
        public override void Initialize() {
            InitializeDeviceConfiguration();
            InitializeUIConfiguration();
            InitializeSubscriptionThread();
            InitializeFormatters();
            InitializeValidators();
            SMVLicenseType = GetSMVLicenseType();
        }

        public Int32 MVStartTypeCode {
            get;
            set;
        }

        public void SetDataSource(IDataSource dataSource) {
            _DataSource = dataSource;
        }

        public void ReadFeatures() {
            this.InitializeFeatures();
        }

        public void SetMsgWindow(System.Windows.Window msgwindow) {
            _MsgWindow = msgwindow;
        }

        /// <summary>
        /// Both overrides forward straight to the base class and add no behaviour.
        /// </summary>
        public override Boolean IsFeatureSetMatch(string expressionString) {
            return base.IsFeatureSetMatch(expressionString);
        }

        public override Boolean IsFeatureEnabled(string name) {
            return base.IsFeatureEnabled(name);
        }

        public string SMVLicenseType {
            get;
            set;
        }
        /// <summary>
        /// Result stays NotApplicable unless the device reports "IsMCSupported". Otherwise the
        /// licence items are read, GetFeatureKeyCode turns them into a code, and that code is
        /// masked by a protocol bit: 2048 for HART, 4096 or 16 for FF; any other protocol keeps the
        /// whole code. Zero means Basic, anything else Professional: a HART code of 2064 masks to
        /// 2048 and gives Professional, while 16 masks to 0 and gives Basic.
        /// </summary>
        private string GetSMVLicenseType() {
            Log.Debug("Enter SnapOnDevice::GetSMVLicenseType()");
            string returnSMVLicenseType = AppConstants.SMVLicenseType.NotApplicable.ToString();
            if (IsFeatureEnabled("IsMCSupported")) {
                ItemCollection itemstoRead;
                itemstoRead = GetLicenseValidityItems();
                ItemValueResultCollection mcResults = null;
                DiagnosticInfoCollection diagnostics = null;
                // One bulk read of every item GetLicenseValidityItems chose; only mcResults is
                // used afterwards.
                this.Read(new OperationContext(), itemstoRead, out mcResults, out diagnostics);
                int featureKeyCode = GetFeatureKeyCode(mcResults);
                if (Identity.DeviceType.ToLower() == "hart") {
                    featureKeyCode = featureKeyCode & 2048;
                } else if (Identity.DeviceType.ToLower() == "ff") {
                    // ITK, 5700 FF and 8712 M-Line FF devices keep the licence in bit 4096, the same
                    // bit GetFeatureKeyCode tests for FF; other FF devices use bit 16.
                    if (IsFeatureEnabled("IsITKDevice") || Identity.DeviceTypeCode == (int)FDADeviceType.Transmitter_5700FoundationFieldbus
                        || Identity.DeviceTypeCode == (int)FDADeviceType.Transmitter_8712MLineFF) {
                        featureKeyCode = featureKeyCode & 4096;
                    } else {
                        featureKeyCode = featureKeyCode & 16;
                    }
                }
                returnSMVLicenseType = featureKeyCode == 0 ? AppConstants.SMVLicenseType.Basic.ToString() : AppConstants.SMVLicenseType.Professional.ToString();
            }

            Log.Info("SMVLicenseType:: " + returnSMVLicenseType);
            return returnSMVLicenseType;
        }

        private int GetFeatureKeyCode(ItemValueResultCollection itemResults) {
            int returnValue = 0;
            // These five types are the ones GetLicenseValidityItems gives a configured licence
            // group; every other type requests only FeatureKeyCode, the item read in the else
            // branch.
            if ((Identity.DeviceTypeCode == (int)FDADeviceType.Transmitter_8732MLineHart) || (Identity.DeviceTypeCode == (int)FDADeviceType.Transmitter_8712MLineFF) || (Identity.DeviceTypeCode == (int)FDADeviceType.Transmitter_5700FoundationFieldbus) || (Identity.DeviceTypeCode == (int)FDADeviceType.Transmitter_Coriolis4200)
                 || (Identity.DeviceTypeCode == (int)FDADeviceType.Transmitter_Coriolis5700HART)) {
                UInt32 licenseComplete = 0;
                UInt32 licensePartial = 0;
                if (itemResults["FeatureKeyCodePermanentLicense"].Value != null) {
                    licenseComplete = Convert.ToUInt32(itemResults["FeatureKeyCodePermanentLicense"].Value);
                }
                if (itemResults["FeatureKeyCodeLicense"].Value != null) {
                    licensePartial = Convert.ToUInt32(itemResults["FeatureKeyCodeLicense"].Value);
                }
                // The tested bit is 4096 for FF and 2048 otherwise, the same bit GetSMVLicenseType
                // masks with for these HART and FF devices.
                if (Identity.DeviceType.ToLower() == "ff") {
                    returnValue = 4096;
                } else {
                    returnValue = 2048;
                }

                // Either licence value carrying the bit is enough: with a permanent value of 0 and
                // a second value of 4097, an FF device gets 4096. The outcome is also stored as
                // FeatureKey on the identity, 0 when neither value has the bit.
                if (((licenseComplete & returnValue) != 0) || ((licensePartial & returnValue) != 0)) {
                    ((AMSDeviceIdentity)Identity).FeatureKey = returnValue;
                } else {
                    ((AMSDeviceIdentity)Identity).FeatureKey = 0;
                    returnValue = 0;
                }
            } else if (itemResults["FeatureKeyCode"].Value != null) {
                // Other devices return the raw FeatureKeyCode; Convert.ToInt16 throws
                // OverflowException for values above 32767.
                returnValue = Convert.ToInt16(itemResults["FeatureKeyCode"].Value);
            }
            return returnValue;
        }

        /// <summary>
        /// Chooses the items for the licence read: a configured group for the 5700 family types or
        /// Coriolis 4200, otherwise the single FeatureKeyCode item. A group missing from
        /// configuration yields an empty collection.
        /// </summary>
        private ItemCollection GetLicenseValidityItems() {
            ItemCollection icollection = new ItemCollection();
            if ((Identity.DeviceTypeCode == (int)FDADeviceType.Transmitter_8732MLineHart) || (Identity.DeviceTypeCode == (int)FDADeviceType.Transmitter_8712MLineFF) || (Identity.DeviceTypeCode == (int)FDADeviceType.Transmitter_5700FoundationFieldbus) || (Identity.DeviceTypeCode == (int)FDADeviceType.Transmitter_Coriolis5700HART)) {
                icollection = GetItemCollectionFromGroup("5700FamilyLicenseValidityVars");
            } else if (Identity.DeviceTypeCode == (int)FDADeviceType.Transmitter_Coriolis4200) {
                icollection = GetItemCollectionFromGroup("4200LicenseValidityVars");
            } else {
                icollection.Add(new Item() { Name = "FeatureKeyCode" });
            }
            return icollection;
        }

        /// <summary>
        /// Returns a ItemCollection of Items from a Group.
        /// </summary>
        /// <param name="group">group to retrieve items from</param>
        /// <returns>collection of Items</returns>
        public ItemCollection GetItemCollectionFromGroup(Group group) {
            ItemCollection icollection = new ItemCollection();
            if (group != null) {
                foreach (GroupItemName groupItemName in group.ItemList) {
                    Item item = new Item();
                    item.Name = groupItemName.Name;
                    icollection.Add(item);
                }
            }
            return icollection;
        }

        /// <summary>
        /// Reads one variable and, only while the status code equals CommunicationErrorCode,
        /// retries until a read succeeds, the device is stopped, or a limit is hit. Any other bad
        /// status returns at once; a hit limit returns CommunicationErrorCode; stopping returns the
        /// last failed status. value holds the output of the last attempt.
        /// </summary>
        public StatusCode MsgRead(string FDAName, out object value) {
            Int32 retryCount = 0;
            DateTime SingleVarMsgRead_Start_Time = DateTime.UtcNow;
            StatusCode sc = Read(FDAName, out value);
            if (!StatusCode.IsGood(sc)) {
                while (sc.Code == CommunicationErrorCode && !_Isstopped) {
                    Log.Error("Communication error Occured!!");
                    sc = Read(FDAName, out value);
                    if (StatusCode.IsGood(sc)) {
                        break;
                    }
                    // Elapsed time counts from before the first attempt, so the initial read is
                    // part of the 30-minute budget.
                    TimeSpan SingleVarMsgRead_Time_Elasped = DateTime.UtcNow - SingleVarMsgRead_Start_Time;
                    if (SingleVarMsgRead_Time_Elasped.TotalMinutes >= CommunicationTimeoutMinutes || retryCount >= MaxCommunicationRetries) {
                        Log.Error(string.Format("SnapOnDevice->MsgRead: Communication error occured, Time elasped = {0}, Retry Count = {1}, Max Timeout = {2}, Max Retry = {3}, breaking loop.",
                            SingleVarMsgRead_Time_Elasped.Minutes, retryCount, CommunicationTimeoutMinutes, MaxCommunicationRetries));
                        sc = (StatusCode)CommunicationErrorCode;
                        break;
                    }
                    retryCount++;
                    // Blocks the calling thread between attempts.
                    Thread.Sleep(300);
                }
            }
            return sc;
        }

        /// <summary>
        /// Bulk form of the retry read. The first attempt counts as good when Read's status is good
        /// or at least one item came back good, so a partly successful read is not retried. Inside
        /// the loop only the status Read returns is checked.
        /// </summary>
        public StatusCode MsgRead(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection valueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection) {
            Int32 retryCount = 0;
            DateTime BulkVarMsgRead_Start_Time = DateTime.UtcNow;
            StatusCode sc = StatusCode.Bad;
            valueResultCollection = null;
            diagnosticInfoCollection = null;
            sc = Read(context, itemsToRead, out valueResultCollection, out diagnosticInfoCollection);
            // This scan can only raise sc to Good; a Good status from Read stays Good even if
            // every item failed.
            foreach (ItemValueResult item in valueResultCollection) {
                if (StatusCode.IsGood(item.StatusCode)) {
                    sc = StatusCode.Good;
                    break;
                }
            }
            if (!StatusCode.IsGood(sc)) {
                while (sc.Code == CommunicationErrorCode && !_Isstopped) {
                    Log.Error("Communication error Occured!!");
                    sc = Read(context, itemsToRead, out valueResultCollection, out diagnosticInfoCollection);
                    if (StatusCode.IsGood(sc)) {
                        break;
                    }
                    TimeSpan BulkVarMsgRead_Time_Elasped = DateTime.UtcNow - BulkVarMsgRead_Start_Time;
                    if (BulkVarMsgRead_Time_Elasped.TotalMinutes >= CommunicationTimeoutMinutes || retryCount >= MaxCommunicationRetries) {
                        Log.Error(string.Format("SnapOnDevice->MsgRead(collection): Communication error occured, Time elasped = {0}, Retry Count = {1}, Max Timeout = {2}, Max Retry = {3}, breaking loop.",
                    BulkVarMsgRead_Time_Elasped.Minutes, retryCount, CommunicationTimeoutMinutes, MaxCommunicationRetries));
                        sc = (StatusCode)CommunicationErrorCode;
                        break;
                    }
                    retryCount++;
                    Thread.Sleep(300);
                }
            }
            return sc;
        }

        /// <summary>
        /// Write counterpart of the single-variable MsgRead with the same retry rule, limits and
        /// return values; the same value is written again on each retry.
        /// </summary>
        public StatusCode MsgWrite(string FDAName, object value) {
            Int32 retryCount = 0;
            DateTime SingleVarMsgWrite_Start_Time = DateTime.UtcNow;
            StatusCode sc = Write(FDAName, value);
            if (!StatusCode.IsGood(sc)) {
                while (sc.Code == CommunicationErrorCode && !_Isstopped) {
                    Log.Error("Communication error Occured!!");
                    sc = Write(FDAName, value);
                    if (StatusCode.IsGood(sc)) {
                        break;
                    }
                    TimeSpan SingleVarMsgWrite_Time_Elasped = DateTime.UtcNow - SingleVarMsgWrite_Start_Time;
                    if (SingleVarMsgWrite_Time_Elasped.TotalMinutes >= CommunicationTimeoutMinutes || retryCount >= MaxCommunicationRetries) {
                        Log.Error(string.Format("SnapOnDevice->MsgWrite: Communication error occured, Time elasped = {0}, Retry Count = {1}, Max Timeout = {2}, Max Retry = {3}, breaking loop.",
                        SingleVarMsgWrite_Time_Elasped.Minutes, retryCount, CommunicationTimeoutMinutes, MaxCommunicationRetries));
                        sc = (StatusCode)CommunicationErrorCode;
                        break;
                    }
                    retryCount++;
                    Thread.Sleep(300);
                }
            }
            return sc;
        }

        /// <summary>
        /// Returns a ItemCollection of Items from a Group.
        /// </summary>
        /// <param name="groupName">group name to retrieve items from</param>
        /// <returns>collection of Items</returns>
        public ItemCollection GetItemCollectionFromGroup(string groupName) {
            Group snapOnCollectionGroup = GetGroup(groupName);
            return GetItemCollectionFromGroup(snapOnCollectionGroup);
        }

        /// <summary>
        /// Returns a group of items.
        /// </summary>
        /// <param name="groupName">group name to retrieve</param>
        /// <returns>Group of items</returns>
        public Group GetGroup(string groupName) {
            Group group = new Group(groupName);
            SOLRELIO.Configuration.Section fdaGroupSection = base.DeviceConfiguration.GetSection(GroupSectionName);
            try {
                if (fdaGroupSection != null) {
                    SOLRELIO.Configuration.IConfigurationElement element = fdaGroupSection.GetElement(groupName);
                    if (element != null) {
                        foreach (SOLRELIO.Configuration.IConfigurationElement child in element.Children) {
                            // A child that is not a GroupItemDefinition gives null here; the
                            // exception on the next line is caught below and ends the loop, so
                            // later items are skipped.
                            GroupItemDefinition groupItem = child as GroupItemDefinition;
                            string itemName = groupItem.Name;
                            string includeIf = groupItem.IncludeIf;
                            VariableDefinition vdef = GetVariableDefinition(itemName);
                            if (!string.IsNullOrEmpty(includeIf)) {
                                if (IsFeatureSetMatch(includeIf) && vdef != null) {
                                    // Label is the localised prefix label, a space and the
                                    // localised group item label, falling back to the variable's
                                    // own label when the group item has none; without a prefix
                                    // only the second part is used.
                                    if (!string.IsNullOrWhiteSpace(vdef.PrefixLabel)) {
                                        if (!string.IsNullOrWhiteSpace(groupItem.Label)) {
                                            group.AddItem(new GroupItemName(itemName, ResourceProvider.GetString(vdef.PrefixLabel) + " " + ResourceProvider.GetString(groupItem.Label)));
                                        } else {
                                            group.AddItem(new GroupItemName(itemName, ResourceProvider.GetString(vdef.PrefixLabel) + " " + ResourceProvider.GetString(vdef.Label)));
                                        }
                                    } else {
                                        if (!string.IsNullOrWhiteSpace(groupItem.Label)) {
                                            group.AddItem(new GroupItemName(itemName, ResourceProvider.GetString(groupItem.Label)));
                                        } else {
                                            group.AddItem(new GroupItemName(itemName, ResourceProvider.GetString(vdef.Label)));
                                        }
                                    }
                                }
                            } else if (vdef != null) {
                                // Same labelling as the IncludeIf branch above.
                                if (!string.IsNullOrWhiteSpace(vdef.PrefixLabel)) {
                                    if (!string.IsNullOrWhiteSpace(groupItem.Label)) {
                                        group.AddItem(new GroupItemName(itemName, ResourceProvider.GetString(vdef.PrefixLabel) + " " + ResourceProvider.GetString(groupItem.Label)));
                                    } else {
                                        group.AddItem(new GroupItemName(itemName, ResourceProvider.GetString(vdef.PrefixLabel) + " " + ResourceProvider.GetString(vdef.Label)));
                                    }
                                } else {
                                    if (!string.IsNullOrWhiteSpace(groupItem.Label)) {
                                        group.AddItem(new GroupItemName(itemName, ResourceProvider.GetString(groupItem.Label)));
                                    } else {
                                        group.AddItem(new GroupItemName(itemName, ResourceProvider.GetString(vdef.Label)));
                                    }
                                }
                            } else {
                                Log.Error(string.Format("SnapOnDevice->GetGroup: Group item {0} not found", itemName));
                            }
                        }
                    }
                }
            } catch (Exception e) {
                Log.Error(string.Format("SnapOnDevice->GetGroup: Exception occured, Group Name = {0}, {1}", groupName, e));
            }
            return group;
        }        
    }
}
