/*
 * Turns device alert data into grouped, sorted alert lists for an alert widget. Initialize creates
 * three severity groups and builds one Alert per definition found under the configuration's
 * "AlertFailedWidget" alert group, keyed by its active item name. It also registers the data items
 * each alert reads. Each OnSubscribe reads the active, acknowledge and severity values, moves each
 * alert into the group for its severity, sorts the non-empty groups with SortAlerts and hands them
 * to the widget. ItemAckknowledged uses the acknowledge-item-to-group map that OnSubscribe fills,
 * so Initialize must run before either of them.
 */
using DPI;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SOLRELIO.Controls
{
    public class AlertDeviceWidget : WidgetController
    {
        /// <summary>
        /// Assigned in Initialize by casting the base Widget with as, so it is null when the widget
        /// is some other type.
        /// </summary>
        private AlertWidget _AlertWidget;

        public IDevice Context
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the three severity groups created in Initialize, looked up by GroupName;
        /// OnSubscribe adds and removes alerts in these groups in place.
        /// </summary>
        public AlertGroupCollection _AlertGroupCollection = new AlertGroupCollection();
        public AlertGroup _SortedAlertGroupCollection = new AlertGroup();
        /// <summary>
        /// Keyed by a definition's ActiveItemName, so a later definition with the same name
        /// replaces the earlier Alert.
        /// </summary>
        public Dictionary<string, Alert> _AlertDictionary = new Dictionary<string, Alert>();
        /// <summary>
        /// Shares its keys with _AlertDictionary; OnSubscribe walks this dictionary and indexes
        /// _AlertDictionary with each key, so both must always be filled together.
        /// </summary>
        public Dictionary<string, AlertDefinition> _AlertDefinitionDic = new Dictionary<string, AlertDefinition>();
        /// <summary>
        /// Maps a severity value to a group name: 0 is maintenance, 1 advisory, 2 failed.
        /// </summary>
        public Dictionary<int, string> _SeverityGroupDic;

        /// <summary>
        /// Maps an acknowledge item name to the group the alert was last added to; written in
        /// OnSubscribe and read in ItemAckknowledged, and entries are never removed.
        /// </summary>
        private Dictionary<string, string> _ItemToGroupDic = new Dictionary<string, string>();

        public AlertDeviceWidget(IDevice context) : base(context)
        {
            Context = context;
        }

        #region Properties

        /// <summary>
        /// AlertGroup contains collection of Alert Group
        /// </summary>
        public AlertGroupCollection AlertGroup
        {
            get { return _AlertGroupCollection; }
            set { _AlertGroupCollection = value; }
        }

        /// <summary>
        /// SortedAlertGroup contains Alert Group with acknowledged Alerts alone
        /// </summary>
        public AlertGroup SortedAlertGroup
        {
            get { return _SortedAlertGroupCollection; }
            set { _SortedAlertGroupCollection = value; }
        }

        /// <summary>
        /// Alert Widget handle to show alerts
        /// </summary>
        public AlertWidget AlertWidget
        {
            get { return _AlertWidget; }
            set { _AlertWidget = value; }
        }

        #endregion Properties

        /// <summary>
        /// This method initializes the default resources
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            _AlertWidget = Widget as AlertWidget;

            // The Contains check keeps a repeated Initialize from adding a group twice, which a
            // KeyedCollection would reject as a duplicate key.
            string[] _AlertGroupNames = { "AlertFailedWidget", "AlertMaintenanceWidget", "AlertAdvisoryWidget" };

            _SeverityGroupDic = new Dictionary<int, string>();
            _SeverityGroupDic.Add(0, "AlertMaintenanceWidget");
            _SeverityGroupDic.Add(1, "AlertAdvisoryWidget");
            _SeverityGroupDic.Add(2, "AlertFailedWidget");

            foreach (string alertGroupName in _AlertGroupNames)
            {
                if (!_AlertGroupCollection.Contains(alertGroupName))
                {
                    AlertGroup _AlertGroup = new AlertGroup();
                    _AlertGroup.GroupName = alertGroupName;
                    _AlertGroup.DisplayText = ResourceProvider.GetString(_AlertGroup.GroupName);

                    _AlertGroupCollection.Add(_AlertGroup);
                }
            }

            // Only AlertDefinition children are used; any other kind of child in the configuration
            // group is skipped.
            foreach (var record in (ReadOnlyCollection<IConfigurationElement>)((ConfigurationElement)Device.DeviceConfiguration.GetAlertGroup("AlertFailedWidget")).Children)
            {
                if (record is AlertDefinition)
                {
                    var item = record as AlertDefinition;
                    Alert _alert = new Alert(item, Context);

                    // Create Alert ActionButtons
                    _alert.AlertActionsDefinition = ((ReadOnlyCollection<IConfigurationElement>)item.Children).FirstOrDefault() as AlertActionsDefinition;

                    // The first child counts as the actions definition only if it is an
                    // AlertActionsDefinition; otherwise the as cast leaves it null and no button
                    // text is set.
                    if (_alert.AlertActionsDefinition != null && ((ReadOnlyCollection<IConfigurationElement>)_alert.AlertActionsDefinition.Children).Count > 0)
                    {
                        foreach (var subChild in ((ReadOnlyCollection<IConfigurationElement>)_alert.AlertActionsDefinition.Children))
                        {
                            // Each child of the actions definition is cast directly, so each one
                            // must be an AlertActionDefinition.
                            var alertAction = (AlertActionDefinition)subChild;
                            // Acknowledge buttons take their text from a resource keyed by the
                            // button type, and all other buttons from a resource keyed by the
                            // action name.
                            if (alertAction.ButtonType != string.Empty && alertAction.ButtonType == "Acknowledge")
                                alertAction.Text = ResourceProvider.GetString(alertAction.ButtonType);
                            else
                                alertAction.Text = ResourceProvider.GetString(alertAction.Name);
                        }
                    }
                    _AlertDictionary[item.ActiveItemName] = _alert;
                    _AlertDefinitionDic[item.ActiveItemName] = item;
                    // Registers the acknowledge, active and severity items so that their values
                    // can arrive in later subscription results.
                    GetORCreateDataItem(item);
                }
            }
        }

        /// <summary>
        /// This methid process the incoming alert messages
        /// </summary>
        /// <param name="eventArgs"></param>
        public override void OnSubscribe(SubscriptionEvent eventArgs)
        {
            base.OnSubscribe(eventArgs);
            // The cast of eventArgs to ResultValueItemsEventArgs sits inside this try, so any
            // other event type is logged and no alert is updated.
            try
            {
                // Set only when an unacknowledged alert is newly added to a group during this
                // call; an alert already present does not set it.
                bool hasAlertNotBeenAck = false;

                #region Process Alerts

                foreach (var itValue in _AlertDefinitionDic)
                {
                    AlertDefinition alertDefinition = itValue.Value;
                    Alert alert = _AlertDictionary[itValue.Key];

                    bool itemValue = false;
                    bool ackValue = false;
                    int severity = 0;

                    // An alert is processed only when both its active and acknowledge values are
                    // present and non-null. A missing active item is logged, while a missing or
                    // null acknowledge value skips the alert without a log entry.
                    if (((ResultValueItemsEventArgs)eventArgs).Response.ResultCollection.Contains(alertDefinition.ActiveItemName))
                    {
                        if (((ItemValue)((ResultValueItemsEventArgs)eventArgs).Response.ResultCollection[alertDefinition.ActiveItemName]).Value != null && ((ResultValueItemsEventArgs)eventArgs).Response.ResultCollection.Contains(alertDefinition.AcknowledgeItemName) && ((ItemValue)((ResultValueItemsEventArgs)eventArgs).Response.ResultCollection[alertDefinition.AcknowledgeItemName]).Value != null)
                        {
                            itemValue = Convert.ToBoolean(((ItemValue)((ResultValueItemsEventArgs)eventArgs).Response.ResultCollection[alertDefinition.ActiveItemName]).Value);
                            ackValue = Convert.ToBoolean(((ItemValue)((ResultValueItemsEventArgs)eventArgs).Response.ResultCollection[alertDefinition.AcknowledgeItemName]).Value);
                        }
                        else
                            continue;
                    }
                    else
                    {
                        Log.Error(string.Format("OnSubscribe: Alert Item {0} not available in result collection", alertDefinition.ActiveItemName));
                        continue;
                    }

                    // Get the Severity
                    if (!string.IsNullOrEmpty(alertDefinition.SeverityItemName) && ((ResultValueItemsEventArgs)eventArgs).Response.ResultCollection.Contains(alertDefinition.SeverityItemName) && ((ItemValue)((ResultValueItemsEventArgs)eventArgs).Response.ResultCollection[alertDefinition.SeverityItemName]).Value != null)
                    {
                        severity = Convert.ToInt16(((ItemValue)((ResultValueItemsEventArgs)eventArgs).Response.ResultCollection[alertDefinition.SeverityItemName]).Value);
                    }
                    else
                    {
                        Log.Error(string.Format("OnSubscribe: Alert Severity Item for  {0} not available", alertDefinition.ActiveItemName));
                    }
                    // Visible and Active both mirror the active value, so any later test of
                    // Visible is the same as a test of Active.
                    alert.Visible = itemValue;
                    alert.Acknowledged = ackValue;
                    alert.Active = itemValue;

                    // An alert stays listed while it is active or not yet acknowledged. For
                    // example, active false with ack false is kept as inactive-unacknowledged,
                    // while active false with ack true is removed from every group.
                    bool HasToAddAlert = alert.Visible || !alert.Acknowledged;

                    // The matching group gets the alert, and every other group loses it. When
                    // HasToAddAlert is false, the matching group loses it too, so an alert sits in
                    // at most one group, and a severity outside 0 to 2 removes it from all groups.
                    foreach (var alertSeverity in _SeverityGroupDic)
                    {
                        if (alertSeverity.Key == severity && HasToAddAlert)
                        {
                            // Add to corresponding serverity group
                            if ((string.IsNullOrEmpty(alertDefinition.IncludeIf) || Context.IsFeatureSetMatch(alertDefinition.IncludeIf)) && !_AlertGroupCollection[alertSeverity.Value].Alerts.Contains(alert.Name))
                            {
                                _AlertGroupCollection[alertSeverity.Value].Alerts.Add(alert);
                                _ItemToGroupDic[alertDefinition.AcknowledgeItemName] = alertSeverity.Value;
                                if (!alert.Acknowledged)
                                {
                                    hasAlertNotBeenAck = true;
                                }
                            }
                        }
                        else
                        {
                            // Remove from others
                            if (_AlertGroupCollection[alertSeverity.Value].Alerts.Contains(alert.Name))
                            {
                                _AlertGroupCollection[alertSeverity.Value].Alerts.Remove(alert);
                            }
                        }
                    }
                }

                #endregion Process Alerts

                //Here sort the Alert based on acknowledged or unacknowledged state
                AlertGroupCollection _alertGroupCollectionPresentInWidget = new AlertGroupCollection();
                // Only non-empty groups are sorted and sent; UpdateAlertCondition receives each
                // sorted list on its own before the full set is shown.
                foreach (var alertGroup in _AlertGroupCollection)
                {
                    if (alertGroup.Alerts != null && alertGroup.Alerts.Count > 0)
                    {
                        // Display text is read again from resources on every update rather than
                        // kept from Initialize.
                        alertGroup.DisplayText = ResourceProvider.GetString(alertGroup.GroupName);
                        //Sort the Alerts
                        AlertGroup _sortedAlertGroup = SortAlerts(alertGroup);
                        _AlertWidget.UpdateAlertCondition(_sortedAlertGroup.Alerts);
                        //Assign the sorted alerts to the right place.
                        _alertGroupCollectionPresentInWidget.Add(_sortedAlertGroup);
                    }
                }
                // The widget receives a new collection that holds only groups with alerts, so a
                // group that becomes empty drops out of the display.
                _AlertWidget.showAlert(_alertGroupCollectionPresentInWidget);

                // This path only clears the acknowledge-all check and never sets it back to true.
                if (hasAlertNotBeenAck)
                {
                    _AlertWidget.SetCheckAckAll(false);
                }

                // The event is forwarded to the widget after the groups have been pushed, so the
                // widget sees the updated lists first.
                _AlertWidget.OnSubscribe(eventArgs);
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
            }
        }

        /// <summary>
        /// Sort alerts sorted based on created and acknowledgement time
        /// </summary>
        /// <param name="alertGroup"></param>
        /// <returns></returns>
        internal AlertGroup SortAlerts(AlertGroup alertGroup)
        {
            // Builds a new group with the same name and text, and leaves the input group's list
            // unchanged.
            AlertGroup _sortedAlertGroup = new AlertGroup();
            _sortedAlertGroup.GroupName = alertGroup.GroupName;
            _sortedAlertGroup.DisplayText = alertGroup.DisplayText;
            try
            {
                List<Alert> activeAndUnack = new List<Alert>(),
                    activeAndAck = new List<Alert>(),
                    inactiveAndUnack = new List<Alert>();

                if (alertGroup != null)
                {
                    // The order is active-unacknowledged, then inactive-unacknowledged, then
                    // active-acknowledged, each sorted by Name. For example, A (active, acked), B
                    // (inactive, unacked) and C (active, unacked) come out as C, B, A. Inactive
                    // acknowledged alerts are left out, which matches OnSubscribe removing them.
                    activeAndUnack = alertGroup.Alerts.Where(AL => AL.Active == true && AL.Acknowledged == false).OrderBy(AL => AL.Name).ToList();
                    inactiveAndUnack = alertGroup.Alerts.Where(AL => AL.Active == false && AL.Acknowledged == false).OrderBy(AL => AL.Name).ToList();
                    activeAndAck = alertGroup.Alerts.Where(AL => AL.Active == true && AL.Acknowledged == true).OrderBy(AL => AL.Name).ToList();
                }

                try
                {
                    // The three filters are disjoint, so Union only joins the lists in order and
                    // drops nothing.
                    foreach (Alert item in activeAndUnack.Union(inactiveAndUnack).Union(activeAndAck).ToList())
                        _sortedAlertGroup.Alerts.Add(item);
                }
                catch (Exception ex)
                {
                    Log.Error("Exception while merging the lists:  SortAlerts()", ex);
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception: SortAlerts()", e);
            }
            return _sortedAlertGroup;
        }

        /// <summary>
        /// The acknowledge and active items are always registered, but the severity item only when
        /// it is named. Without one, OnSubscribe falls back to severity 0.
        /// </summary>
        public void GetORCreateDataItem(AlertDefinition alert)
        {
            //Retrieve data item corresponsing to the alert element

            //Acknowledge
            GetOrCreateBindableDataItem(alert.AcknowledgeItemName);

            GetOrCreateBindableDataItem(alert.ActiveItemName);
            if (!string.IsNullOrEmpty(alert.SeverityItemName))
                GetOrCreateBindableDataItem(alert.SeverityItemName);
            else
                Log.Error(string.Format("GetORCreateDataItem: Alert Severity Item for  {0} not available", alert.ActiveItemName));
        }

        /// <summary>
        /// This method is called when a alert is acknowledged
        /// </summary>
        /// <param name="itemName"></param>
        public void ItemAckknowledged(string itemName)
        {
            try
            {
                // An acknowledge item that OnSubscribe never placed in a group is ignored.
                if (!_ItemToGroupDic.ContainsKey(itemName))
                    return;
                string GroupName = _ItemToGroupDic[itemName];
                if (string.IsNullOrEmpty(GroupName))
                    return;
                if (_AlertGroupCollection.Contains(GroupName))
                {
                    AlertGroup group = _AlertGroupCollection[GroupName];
                    // Every alert in the group that shares the acknowledged item is marked, and
                    // AcknowledgedAll becomes true only once every alert in that group is
                    // acknowledged. The widget itself is not refreshed here.
                    foreach (Alert alert in group.Alerts.Where(a => a.Definition.AcknowledgeItemName == itemName))
                        alert.Acknowledged = true;
                    group.AcknowledgedAll = group.Alerts.All(a => a.Acknowledged);
                }
            }
            catch (Exception ex)
            {
                Log.Error("ItemAckknowledged: Exception occured", ex);
            }
        }
    }

    /// <summary>
    /// A named, displayable set of alerts that the widget logic treats as one severity group, with
    /// flags for acknowledging the whole group.
    /// </summary>
    public class AlertGroup : Core.DPIBase
    {
        private bool _acknowledgedAll;

        private bool _enableAcknowledgedAll = false;

        public string GroupName { get; set; }

        public bool AcknowledgedAll
        {
            get { return _acknowledgedAll; }
            set
            {
                _acknowledgedAll = value;
            }
        }

        public bool EnableAcknowledgedAll
        {
            get { return _enableAcknowledgedAll; }
            set
            {
                _enableAcknowledgedAll = value;
            }
        }

        public string DisplayText { get; set; }

        public string ImageSource { get; set; }

        public AlertCollection Alerts { get; set; }

        /// <summary>
        /// Starts each group with an empty alert list, so Alerts is not null unless it is
        /// reassigned.
        /// </summary>
        public AlertGroup()
        {
            Alerts = new AlertCollection();
        }
    }

    /// <summary>
    /// Declares an collection of AlertGroup class
    /// </summary>
    public class AlertGroupCollection : KeyedCollection<string, AlertGroup>
    {
        /// <summary>
        /// Groups are keyed by GroupName, so GroupName must be set before Add and must be unique
        /// within the collection.
        /// </summary>
        protected override string GetKeyForItem(AlertGroup item)
        {
            return item.GroupName;
        }
    }
}
