/*
 * Backs a meter-verification scheduling screen with two bound collections: a flat list of devices
 * that can still be scheduled, and a tree whose single root node sits at SchdldDeviceList[0], with
 * device and group nodes under it and device-under-group nodes inside groups. UpdateDeviceList
 * should run before UpdateSchedulerTree, because CreateTask and CreateGroupTask accept a tag only
 * while it is in AMSDeviceListDisplay and then take it out; the Remove methods put devices back
 * from the unfiltered _AMSDevicesInfoList. UpdateSchedulerTree also stores the service's task list
 * in Global.TaskDefinitionList, and IsTaskExist and IsTaskExistfromMainList compare tree nodes
 * against that list. IsHotAvailable reads the service list again to decide whether the tree still
 * holds unsaved changes. The save methods send definitions back through Global and ask before
 * overwriting existing tasks.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using DPI;
using SOLRELIO.Common;
using SOLRELIO.DortaTro.WPFCore;
using DPI.Windows;

namespace MVScheduler
{
    public class ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Caption for every message box shown here; the constructor reads it once from the
        /// resource key "MVSchedulerTitle".
        /// </summary>
        string _MsgBoxTitle;
        /// <summary>
        /// Devices the user may still schedule. It starts as an empty collection so
        /// UpdateDeviceList can check and clear it on its first call. Scheduling a device removes
        /// it from here, and removing a schedule adds it back.
        /// </summary>
        ObservableCollection<AMSDeviceInfo> _AMSDeviceListDisplay = new ObservableCollection<AMSDeviceInfo>();
        ObservableCollection<ScheduledDeviceItem> _SchdldDeviceList;
        bool _EnableButtons;
        bool _EnableFrequency;
        bool _IsDirty;
        /// <summary>
        /// Two-digit strings taken from the clock when the object is built, e.g. 9:05 gives "05"
        /// here and "09" below. Only the setters change them later.
        /// </summary>
        string _MinDateTime = DateTime.Now.Minute.ToString("D2");
        string _HourDateTime = DateTime.Now.Hour.ToString("D2");
        /// <summary>
        /// The full device list from Global.GetAvailableDeviceList, before any filtering. It is
        /// null until UpdateDeviceList gets past that call, and the Remove methods and
        /// GetAMSDeviceInfoByTag look up devices here.
        /// </summary>
        AMSDeviceInfoList _AMSDevicesInfoList;


        /// <summary>
        /// Tree source. Most methods below index [0] and expect it to be the root node that
        /// UpdateSchedulerTree adds; the constructor leaves it empty.
        /// </summary>
        public ObservableCollection<ScheduledDeviceItem> SchdldDeviceList
        {
            get { return _SchdldDeviceList; }
            set
            {
                _SchdldDeviceList = value;
                NotifiyPropertyChanged("SchdldDeviceList");
            }
        }

        public Action CloseAction { get; set; }

        public bool EnableButtons
        {
            get { return _EnableButtons; }
            set
            {
                _EnableButtons = value;
                NotifiyPropertyChanged("EnableButtons");
            }
        }

        public bool EnableFrequency
        {
            get { return _EnableFrequency; }
            set
            {
                _EnableFrequency = value;
                NotifiyPropertyChanged("EnableFrequency");
            }
        }

        public bool IsDirty
        {
            get { return _IsDirty; }
            set
            {
                _IsDirty = value;
                NotifiyPropertyChanged("IsDirty");
            }
        }

        public string MinDateTime
        {
            get
            { return _MinDateTime; }
            set
            {
                _MinDateTime = value;
                NotifiyPropertyChanged("MinDateTime");
            }
        }

        public string HourDateTime
        {
            get
            { return _HourDateTime; }
            set
            {
                _HourDateTime = value;
                NotifiyPropertyChanged("HourDateTime");
            }
        }

        /// <summary>
        /// Raises PropertyChanged so WPF bindings refresh. With no subscribers the null check makes
        /// this a no-op.
        /// </summary>
        void NotifiyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<AMSDeviceInfo> AMSDeviceListDisplay
        {
            get { return _AMSDeviceListDisplay; }
            set
            {
                _AMSDeviceListDisplay = value;
                NotifiyPropertyChanged("AMSDeviceListDisplay");
            }

        }

        /// <summary>
        /// Setting the tree through its property raises a change notification even during
        /// construction.
        /// </summary>
        public ViewModel()
        {
            SchdldDeviceList = new ObservableCollection<ScheduledDeviceItem>();
            _MsgBoxTitle = Global.GetString("MVSchedulerTitle");
        }

        public void UpdateDeviceList()
        {
            // The old collection is emptied in place, so anything still bound to it sees no
            // devices. If the code below throws, that cleared collection stays as the display
            // list.
            Log.Debug("UpdateDeviceList : Begin");
            if (_AMSDeviceListDisplay.Count() > 0)
            {
                _AMSDeviceListDisplay.Clear();
            }
            // The filtered result is built in a separate collection and assigned once at the end.
            // Bindings therefore get a single property change instead of one notification per
            // added device.
            ObservableCollection<AMSDeviceInfo> AMSDeviceListDisplayTemp = new ObservableCollection<AMSDeviceInfo>();
            try
            {
                _AMSDevicesInfoList = Global.GetAvailableDeviceList();
                foreach (AMSDeviceInfo DevInfo in _AMSDevicesInfoList)
                {
                    //assign enum to device type
                    int deviceType = Global.ParseAndGetDeviceTypeCode(DevInfo.AMSId, DevInfo.Protocol);

                    // A device is offered only if all three tests pass: its Manufacturer equals
                    // one of two fixed strings, its Status2 is not "Retired", and Global reports
                    // its type code as supported.
                    if (DevInfo.Manufacturer == "Micro Motion" || DevInfo.Manufacturer == "Micro Motion, Inc.")
                    {
                        if (DevInfo.Status2 != "Retired" && Global.IsDeviceSupported(deviceType))
                        {
                            AMSDeviceListDisplayTemp.Add(DevInfo);
                        }
                    }

                }
                // Goes through the property setter so the view rebinds to the new collection.
                AMSDeviceListDisplay = AMSDeviceListDisplayTemp;
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Exception Captured in UpdateDeviceList {0}", ex));
            }
            Log.Debug("UpdateDeviceList : End");
        }

        public void UpdateSchedulerTree()
        {
            Log.Debug("UpdateSchedulerTree : Begin");

            // Rebuilds the tree from scratch with a single root. Its Header "Scheduled Devices" is
            // a fixed key, while DisplayHeader is the localized text the user sees.
            SchdldDeviceList = new ObservableCollection<ScheduledDeviceItem>();
            SchdldDeviceList.Add(new ScheduledDeviceItem() { Header = "Scheduled Devices", DisplayHeader = Global.GetString("ScheduledDevices"), NodeType = TreeItemType.Root });

            try
            {
                // Calls the service and stores the result globally. This stored list is the saved
                // state that IsTaskExist and IsTaskExistfromMainList compare tree nodes against.
                Global.TaskDefinitionList = Global.WCFConnection._ChannelProxy.GetTasksList();

                foreach (var TaskDefinition in Global.TaskDefinitionList)
                {
                    if (TaskDefinition is MeterVerificationGroupTaskDefinition)
                    {
                        MeterVerificationGroupTaskDefinition mvGroupTask = TaskDefinition as MeterVerificationGroupTaskDefinition;
                        // Onload is true on every call made while loading, so nothing starts
                        // flagged as edited. Each group node is created before its members,
                        // because CreateGroupTask looks the group up by name.
                        CreateGroup(mvGroupTask.Name, mvGroupTask, true);
                        if (mvGroupTask.DeviceList != null)
                        {
                            for (int i = 0; i < mvGroupTask.DeviceList.Count; i++)
                            {
                                MeterVerificationTaskDefinition mvTask = mvGroupTask.DeviceList[i];
                                // The task's Name is passed as the AMS tag. A member whose name
                                // does not match a tag still in AMSDeviceListDisplay is skipped,
                                // because CreateGroupTask returns false.
                                CreateGroupTask(mvGroupTask.Name, mvTask.Name, mvTask, true);
                            }
                        }
                    }
                    else if (TaskDefinition is MeterVerificationTaskDefinition)
                    {
                        MeterVerificationTaskDefinition mvtask = TaskDefinition as MeterVerificationTaskDefinition;
                        // A stand-alone task appears in the tree only if its Name matches a tag
                        // still in AMSDeviceListDisplay. Otherwise CreateTask returns false and
                        // the task is dropped without a message.
                        CreateTask(mvtask.Name, mvtask, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the tree keeps the root and whatever nodes were added before the
                // exception.
                Log.Error(String.Format("Exception Captured in UpdateSchedulerTree {0}", ex));
            }
            Log.Debug("UpdateSchedulerTree : End");
        }

        /// <summary>
        /// Searches the full device list, not the display list, so it also finds devices that are
        /// already scheduled. It returns null when the list is not loaded or has no match, and the
        /// first match if tags repeat.
        /// </summary>
        public AMSDeviceInfo GetAMSDeviceInfoByTag(string amsTag)
        {
            AMSDeviceInfo Dev = null;
            if (_AMSDevicesInfoList != null && _AMSDevicesInfoList.Count > 0)
            {
                Dev = _AMSDevicesInfoList.Where(i => i.AMSTag == amsTag).FirstOrDefault();
            }
            return Dev;
        }

        /// <summary>
        /// Adds a top-level device node. It returns false when the tag is empty or not in
        /// AMSDeviceListDisplay, for example when the device is already scheduled. It returns true
        /// even when the device is retired and no node is added.
        /// </summary>
        public bool CreateTask(string amsTag, MeterVerificationTaskDefinition taskDefintion, bool Onload)
        {
            AMSDeviceInfo amsdevinfo = null;
            if (!string.IsNullOrEmpty(amsTag))
            {
                amsdevinfo = AMSDeviceListDisplay.Where(I => I.AMSTag == amsTag.ToString()).FirstOrDefault();
            }

            // If device is null, not possible to put an AMS MV schedule on this device
            if (amsdevinfo == null)
                return false;

            ScheduledDeviceItem singleSchedule = new ScheduledDeviceItem();

            singleSchedule.Header = amsTag;
            singleSchedule.NodeType = TreeItemType.Device;
            singleSchedule.MVTaskDefinition = taskDefintion;
            // A change made by the user (Onload false) flags both the new node and the root as
            // edited. IsHotAvailable and IsTaskExist read these flags.
            if (!Onload)
            {
                singleSchedule.IsTaskEdited = true;
                SchdldDeviceList[0].IsTaskEdited = true;
            }
            if (taskDefintion != null)
            {
                singleSchedule.DisplayHeader = string.Format("{0} -- {1}", taskDefintion.AMSDeviceInfo.Protocol, taskDefintion.AMSDeviceInfo.AMSTag);
            }
            // The retired test reads the task definition's own AMSDeviceInfo, not the display-list
            // entry found above.
            if (singleSchedule.MVTaskDefinition.AMSDeviceInfo.Status2 != "Retired")
            {
                // Keeps device nodes above group nodes by inserting before the first group.
                // Example: children [DevA, Grp1, Grp2] plus DevB gives [DevA, DevB, Grp1, Grp2].
                // With no groups the node is appended.
                var OpeEngMetric = SchdldDeviceList[0].SchdldDeviceList.Where(lst => lst.NodeType == TreeItemType.Group).FirstOrDefault();
                if (OpeEngMetric != null)
                {
                    int index = SchdldDeviceList[0].SchdldDeviceList.IndexOf(OpeEngMetric);
                    SchdldDeviceList[0].SchdldDeviceList.Insert(index, singleSchedule);
                }
                else
                {
                    SchdldDeviceList[0].SchdldDeviceList.Add(singleSchedule);
                }
                // Taking the device off the display list prevents the same device from being
                // scheduled twice.
                AMSDeviceListDisplay.Remove(amsdevinfo);
            }
            return true;
        }

        /// <summary>
        /// Adds a group node at the end of the root's children. Group names are not checked for
        /// duplicates, and it always returns true.
        /// </summary>
        public bool CreateGroup(string groupName, MeterVerificationGroupTaskDefinition taskDefintion, bool Onload)
        {
            ScheduledDeviceItem singleSchedule = new ScheduledDeviceItem();

            singleSchedule.Header = groupName;
            singleSchedule.DisplayHeader = groupName;
            singleSchedule.NodeType = TreeItemType.Group;
            singleSchedule.MVGroupDefinition = taskDefintion;
            if (!Onload)
            {
                singleSchedule.IsTaskEdited = true;
                SchdldDeviceList[0].IsTaskEdited = true;
            }


            //Insert Group at the end of the list
            SchdldDeviceList[0].SchdldDeviceList.Add(singleSchedule);

            return true;
        }

        /// <summary>
        /// Saves one node. The user is asked to confirm only when the task ID already exists in the
        /// saved list, the node is flagged edited and differs from the saved copy, and
        /// DisplayOverwriteMessage is true. Answering No or Cancel returns false without saving.
        /// </summary>
        public bool UpdateORCreateTask(ScheduledDeviceItem updatedTask, bool DisplayOverwriteMessage)
        {
            bool isSuccess = false;
            bool isUpdatedTaskIsExisted = true;
            // If Task is prexisting ask if you want to overwrite 

            if (IsTaskExist(updatedTask, out isUpdatedTaskIsExisted) && DisplayOverwriteMessage)
            {
                if (isUpdatedTaskIsExisted)
                {
                    DPIMessageBoxResults Results = DPIMessageBox.Show(Global.GetString("OverWriteExistingTask"), _MsgBoxTitle, DPIMessageBoxButtons.YesNo, System.Windows.MessageBoxImage.Question);
                    if (Results == DPIMessageBoxResults.No || Results == DPIMessageBoxResults.Cancel)
                    {
                        return isSuccess;
                    }
                }
            }

            // Device nodes save their own task definition. Group and device-under-group nodes save
            // the group definition, so saving a device inside a group saves the whole group.
            SnapOnTaskDefinition MVTask = (updatedTask.NodeType == TreeItemType.Device) ? updatedTask.MVTaskDefinition : updatedTask.MVGroupDefinition;


            // Reassing MVLIb global setting to Metervarification taskDefinition
            if (updatedTask.NodeType == TreeItemType.Group)
            {
                MeterVerificationGroupTaskDefinition mvgrpTask = (MeterVerificationGroupTaskDefinition)updatedTask.MVGroupDefinition;
                foreach (MeterVerificationTaskDefinition subtask in mvgrpTask.DeviceList)
                {
                    if (subtask.MeterVerificationCustomerInfo == null && mvgrpTask.MeterVerificationCustomerInfo != null)
                    {
                        subtask.MeterVerificationCustomerInfo = mvgrpTask.MeterVerificationCustomerInfo;
                    }
                    if (subtask.MeterVerificationEmailAccountInfo == null && mvgrpTask.MeterVerificationEmailAccountInfo != null)
                    {
                        subtask.MeterVerificationEmailAccountInfo = mvgrpTask.MeterVerificationEmailAccountInfo;
                    }
                    if (subtask.MeterVerificationTestInfo == null && mvgrpTask.MeterVerificationTestInfo != null)
                    {
                        subtask.MeterVerificationTestInfo = mvgrpTask.MeterVerificationTestInfo;
                    }
                }
            }

            if (MVTask == null)
            {
                isSuccess = false;
                return isSuccess;
            }

            // Returns whatever Global.UpdateOrCreateTask reports.
            isSuccess = Global.UpdateOrCreateTask(MVTask);

            return isSuccess;
        }

        /// <summary>
        /// Saves all top-level nodes in one batch. The overwrite prompt is shown at most once:
        /// after Yes, DisplayOverwriteMessage is set to false and later edited tasks are saved
        /// without asking. No or Cancel stops the whole batch before anything is sent.
        /// </summary>
        public bool UpdateORCreateTaskList(bool DisplayOverwriteMessage)
        {
            List<SnapOnTaskDefinition> MVTaskList = new List<SnapOnTaskDefinition>();

            // Check if another MVTask exist with the Same Name
            foreach (ScheduledDeviceItem updatedTask in SchdldDeviceList[0].SchdldDeviceList)
            {
                SnapOnTaskDefinition MVTask = (updatedTask.NodeType == TreeItemType.Device) ? updatedTask.MVTaskDefinition : updatedTask.MVGroupDefinition;
                bool isUpdatedTaskIsExisted = false;

                // If Task is prexisting ask if you want to overwrite 
                if (IsTaskExist(updatedTask, out isUpdatedTaskIsExisted) && DisplayOverwriteMessage)
                {
                    if (isUpdatedTaskIsExisted)
                    {
                        DPIMessageBoxResults Results = DPIMessageBox.Show(Global.GetString("OverWriteExistingTask"), _MsgBoxTitle, DPIMessageBoxButtons.YesNo, System.Windows.MessageBoxImage.Question);
                        if (Results == DPIMessageBoxResults.No || Results == DPIMessageBoxResults.Cancel)
                        {
                            return false;
                        }
                        else
                        {
                            DisplayOverwriteMessage = false;
                        }
                    }
                }

                // Initialize Trigger
                if (MVTask.Trigger == null)
                {
                    TriggerSettingsDaily setting = new TriggerSettingsDaily();
                    setting.Interval = -1;
                    setting.Enabled = true;
                    setting.TriggerTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, 0);
                    MVTask.Trigger = setting;
                }

                // Reassing MVLIb global setting to Metervarification taskDefinition
                if (updatedTask.NodeType == TreeItemType.Group)
                {
                    MeterVerificationGroupTaskDefinition mvgrpTask = (MeterVerificationGroupTaskDefinition)updatedTask.MVGroupDefinition;
                    foreach (MeterVerificationTaskDefinition subtask in mvgrpTask.DeviceList)
                    {
                        if (subtask.MeterVerificationCustomerInfo == null && mvgrpTask.MeterVerificationCustomerInfo != null)
                        {
                            subtask.MeterVerificationCustomerInfo = mvgrpTask.MeterVerificationCustomerInfo;
                        }
                        if (subtask.MeterVerificationEmailAccountInfo == null && mvgrpTask.MeterVerificationEmailAccountInfo != null)
                        {
                            subtask.MeterVerificationEmailAccountInfo = mvgrpTask.MeterVerificationEmailAccountInfo;
                        }
                        if (subtask.MeterVerificationTestInfo == null && mvgrpTask.MeterVerificationTestInfo != null)
                        {
                            subtask.MeterVerificationTestInfo = mvgrpTask.MeterVerificationTestInfo;
                        }
                    }
                }

                MVTaskList.Add(MVTask);
            }

            // A single call sends every definition. The method returns true without checking the
            // result of this call.
            Global.UpdateOrCreateTaskList(MVTaskList);
            return true;
        }

        /// <summary>
        /// Returns the group definition of the first top-level node that has a child whose Header
        /// equals the task's Name. It returns null when no node matches.
        /// </summary>
        public MeterVerificationGroupTaskDefinition GetMVGroupDefinition(MeterVerificationTaskDefinition mvTaskDef)
        {
            foreach (ScheduledDeviceItem grp in SchdldDeviceList[0].SchdldDeviceList)
            {
                ScheduledDeviceItem dev = grp.SchdldDeviceList.Where(i => i.Header == mvTaskDef.Name).FirstOrDefault();
                if (dev != null)
                {
                    return grp.MVGroupDefinition;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a device under an existing group. It returns false if no top-level node has that
        /// Header, or if the tag is not in AMSDeviceListDisplay. It returns true without adding a
        /// node when the device is retired.
        /// </summary>
        public bool CreateGroupTask(string groupName, string amsTag, MeterVerificationTaskDefinition taskDefintion, bool Onload)
        {
            ScheduledDeviceItem grpItem = null;
            // The lookup matches on Header alone, not on NodeType, so the first top-level node
            // with that name is used.
            foreach (ScheduledDeviceItem grp in SchdldDeviceList[0].SchdldDeviceList)
            {
                if (grp.Header == groupName)
                {
                    grpItem = grp;
                    break;
                }
            }

            if (grpItem == null)
                return false;

            AMSDeviceInfo amsdevinfo = null;
            if (!string.IsNullOrEmpty(amsTag))
            {
                amsdevinfo = AMSDeviceListDisplay.Where(I => I.AMSTag == amsTag.ToString()).FirstOrDefault();
            }

            // If device is null, not possible to put an AMS MV schedule on this device
            if (amsdevinfo == null)
                return false;

            ScheduledDeviceItem singleSchedule = new ScheduledDeviceItem();

            singleSchedule.Header = amsTag;
            if (taskDefintion != null)
            {
                singleSchedule.DisplayHeader = string.Format("{0} -- {1}", taskDefintion.AMSDeviceInfo.Protocol, taskDefintion.AMSDeviceInfo.AMSTag);
            }
            if (!Onload)
            {
                singleSchedule.IsTaskEdited = true;
                SchdldDeviceList[0].IsTaskEdited = true;
            }
            singleSchedule.NodeType = TreeItemType.DeviceUnderGroup;
            singleSchedule.MVTaskDefinition = taskDefintion;
            // The group name is written into the task definition, so the definition records which
            // group holds it.
            singleSchedule.MVTaskDefinition.GroupName = groupName;
            if (singleSchedule.MVTaskDefinition.AMSDeviceInfo.Status2 != "Retired")
            {

                grpItem.SchdldDeviceList.Add(singleSchedule);
                // During UpdateSchedulerTree the definition already comes from this group's
                // DeviceList, and that loop runs by index over the list's Count. The Contains
                // check stops the definition being added a second time, which would duplicate it
                // and grow the list being looped over.
                if (!grpItem.MVGroupDefinition.DeviceList.Contains(taskDefintion))
                {
                    grpItem.MVGroupDefinition.DeviceList.Add(taskDefintion);
                }
                AMSDeviceListDisplay.Remove(amsdevinfo);

            }
            return true;
        }

        /// <summary>
        /// Removes a top-level node whose Header equals the tag and returns the device to the
        /// available list. Devices inside groups are not searched here; RemoveGroupUnderDevice
        /// handles them.
        /// </summary>
        public bool RemoveTask(string amsTag)
        {
            AMSDeviceInfo selectedAMSInfo = null;

            // Find selected AMS task to delete
            ScheduledDeviceItem taskToDelete = null;
            foreach (ScheduledDeviceItem item in SchdldDeviceList[0].SchdldDeviceList)
            {
                if (item.Header == amsTag)
                {
                    taskToDelete = item;
                    break;
                }
            }

            if (taskToDelete == null)
                return false;


            // If the node exists in the saved list, removing it is a real change, so the root is
            // flagged. Otherwise the node was added in this session, so removing it may undo every
            // change; IsHotAvailable works that out, and the flag is cleared when nothing else
            // differs.
            if (IsTaskExistfromMainList(taskToDelete))
            {
                SchdldDeviceList[0].SchdldDeviceList.Remove(taskToDelete);
                SchdldDeviceList[0].IsTaskEdited = true;
            }
            else
            {
                SchdldDeviceList[0].SchdldDeviceList.Remove(taskToDelete);
                if (IsHotAvailable() == false)
                {
                    SchdldDeviceList[0].IsTaskEdited = false;
                }

            }


            // Find its matching AMSInfo and place back in available devices 
            foreach (AMSDeviceInfo dev in _AMSDevicesInfoList)
            {
                if (dev.AMSTag == amsTag)
                {
                    selectedAMSInfo = dev;
                    break;
                }
            }

            // The node is already removed at this point. False here only means the tag was not in
            // the full device list, so nothing was returned to the display list.
            if (selectedAMSInfo == null)
                return false;

            AMSDeviceListDisplay.Add(selectedAMSInfo);

            return true;
        }

        /// <summary>
        /// Removes a top-level group by name and NodeType, using the same edited-flag logic as
        /// RemoveTask. Each member's device is then returned to the available list.
        /// </summary>
        public bool RemoveGroup(string groupName)
        {

            // Find selected group  to delete
            ScheduledDeviceItem GroupToDelete = null;
            foreach (ScheduledDeviceItem item in SchdldDeviceList[0].SchdldDeviceList)
            {
                if (item.Header == groupName && item.NodeType == TreeItemType.Group)
                {
                    GroupToDelete = item;
                    break;
                }
            }

            if (GroupToDelete == null)
                return false;

            if (IsTaskExistfromMainList(GroupToDelete))
            {
                SchdldDeviceList[0].SchdldDeviceList.Remove(GroupToDelete);
                SchdldDeviceList[0].IsTaskEdited = true;
            }
            else
            {
                SchdldDeviceList[0].SchdldDeviceList.Remove(GroupToDelete);
                if (IsHotAvailable() == false)
                {
                    SchdldDeviceList[0].IsTaskEdited = false;
                }

            }

            // Find its matching AMSInfo and place back in available devices 
            foreach (ScheduledDeviceItem groupTask in GroupToDelete.SchdldDeviceList)
            {
                // The inner loop does not stop at the first match, so every device in the full
                // list with that tag is added back.
                foreach (AMSDeviceInfo dev in _AMSDevicesInfoList)
                {
                    if (dev.AMSTag == groupTask.Header)
                    {
                        AMSDeviceListDisplay.Add(dev);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Removes the device with this tag from every group that holds it, and also takes its
        /// definition out of that group's DeviceList so a later save does not include it.
        /// </summary>
        public void RemoveGroupUnderDevice(string amsTag)
        {
            foreach (ScheduledDeviceItem task in SchdldDeviceList[0].SchdldDeviceList)
            {
                ScheduledDeviceItem singleSchedule = task.SchdldDeviceList.FirstOrDefault(i => i.Header == amsTag);
                if (singleSchedule != null)
                {

                    // For a device under a group, the saved-list check matches the device tag in
                    // any saved group, not only in this group. When it matches, the group node is
                    // flagged edited as well as the root.
                    if (IsTaskExistfromMainList(singleSchedule))
                    {
                        task.SchdldDeviceList.Remove(singleSchedule);
                        task.MVGroupDefinition.DeviceList.Remove(singleSchedule.MVTaskDefinition);
                        SchdldDeviceList[0].IsTaskEdited = true;
                        task.IsTaskEdited = true;
                    }
                    else
                    {
                        task.SchdldDeviceList.Remove(singleSchedule);
                        task.MVGroupDefinition.DeviceList.Remove(singleSchedule.MVTaskDefinition);
                        if (IsHotAvailable() == false)
                        {
                            SchdldDeviceList[0].IsTaskEdited = false;
                        }
                    }

                }

            }         
            // The device is returned to the available list once, even if no group held it.
            foreach (var dev in _AMSDevicesInfoList)
            {
                if (dev.AMSTag == amsTag)
                {
                    AMSDeviceListDisplay.Add(dev);
                    break;
                }
            }
        }

        /// <summary>
        /// Reports whether the tree differs from what is saved on the service. The first pass
        /// returns true as soon as any top-level node, or any device inside a group, is flagged
        /// edited; the root's own flag is not read. The second pass asks the service for its
        /// current list and returns true if any saved task or group ID is missing from the tree, or
        /// if a saved group has a device tag missing from the tree's group of the same ID. Example:
        /// saved G1 {D1, D2} and tree G1 {D1} gives true. Exceptions are logged and give false.
        /// </summary>
        public bool IsHotAvailable()
        {
            try
            {
                List<SnapOnTaskDefinition> MVTaskList = new List<SnapOnTaskDefinition>();
                //Check edited devide in tree view panel
                foreach (ScheduledDeviceItem schdldDevice in SchdldDeviceList[0].SchdldDeviceList)
                {
                    // Collects the definition of each top-level node as in the save methods, so
                    // the ID checks below compare against the tree's current contents.
                    SnapOnTaskDefinition MVTask = (schdldDevice.NodeType == TreeItemType.Device) ? schdldDevice.MVTaskDefinition : schdldDevice.MVGroupDefinition;
                    MVTaskList.Add(MVTask);
                    if (schdldDevice.IsTaskEdited)
                    {
                        return true;
                    }
                    //Check edited device under group
                    if (schdldDevice.NodeType == TreeItemType.Group)
                    {
                        foreach (ScheduledDeviceItem dev in schdldDevice.SchdldDeviceList)
                        {
                            if (dev.IsTaskEdited)
                            {
                                return true;
                            }
                        }
                    }
                }

                //Delete Devices
                foreach (var TaskDefinition in Global.WCFConnection._ChannelProxy.GetTasksList())
                {
                    if (TaskDefinition is MeterVerificationTaskDefinition)
                    {
                        if (MVTaskList.Where(i => i.ID == TaskDefinition.ID).FirstOrDefault() == null)
                        {
                            return true;
                        }

                    }
                    if (TaskDefinition is MeterVerificationGroupTaskDefinition)
                    {
                        if (MVTaskList.Where(i => i.ID == TaskDefinition.ID).FirstOrDefault() == null)
                        {
                            return true;
                        }
                        MeterVerificationGroupTaskDefinition oldGrp = MVTaskList.Where(i => i.ID == TaskDefinition.ID).FirstOrDefault() as MeterVerificationGroupTaskDefinition;
                        foreach (MeterVerificationTaskDefinition GroupDef in (TaskDefinition as MeterVerificationGroupTaskDefinition).DeviceList)
                        {
                            if (oldGrp != null)
                            {
                                if (oldGrp.DeviceList.Where(i => i.AMSDeviceInfo.AMSTag == GroupDef.AMSDeviceInfo.AMSTag).FirstOrDefault() == null)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Exception Captured in IsHotAvailable {0}", ex));
            }
            return false;
        }

        /// <summary>
        /// Returns true when the node's ID is in the saved list. The out flag is set only when a
        /// deep comparison, ignoring members named AMSDeviceInfo, finds a difference and the node
        /// is flagged edited. For groups, an edited child also sets the flag. Device-under-group
        /// nodes are looked up through their group definition. When there is no saved list the
        /// result is false.
        /// </summary>
        bool IsTaskExist(ScheduledDeviceItem task, out bool IsTaskUpdated)
        {
            IsTaskUpdated = false;
            if (Global.TaskDefinitionList != null)
            {
                SnapOnTaskDefinition mvTask = null;
                if (task.NodeType == TreeItemType.Device)
                {
                    mvTask = Global.TaskDefinitionList.FirstOrDefault<SnapOnTaskDefinition>(i => i.ID == task.MVTaskDefinition.ID);
                    if (mvTask != null)
                    {
                        KellermanSoftware.CompareNetObjects.CompareLogic comparelogic = new KellermanSoftware.CompareNetObjects.CompareLogic();
                        comparelogic.Config.MembersToIgnore = new List<string> { "AMSDeviceInfo" };
                        if (!comparelogic.Compare(mvTask, task.MVTaskDefinition).AreEqual)
                        {
                            if (task.IsTaskEdited)
                                IsTaskUpdated = true;
                        }
                        return true;
                    }
                }
                else if (task.NodeType == TreeItemType.Group || task.NodeType == TreeItemType.DeviceUnderGroup)
                {
                    mvTask = Global.TaskDefinitionList.FirstOrDefault<SnapOnTaskDefinition>(i => i.ID == task.MVGroupDefinition.ID);
                    if (mvTask != null)
                    {
                        KellermanSoftware.CompareNetObjects.CompareLogic comparelogic = new KellermanSoftware.CompareNetObjects.CompareLogic();
                        comparelogic.Config.MembersToIgnore = new List<string> { "AMSDeviceInfo" };
                        if (!comparelogic.Compare(mvTask, task.MVGroupDefinition).AreEqual)
                        {
                            if (task.IsTaskEdited)
                                IsTaskUpdated = true;
                        }

                        // Children are checked only when the group itself did not already set the
                        // flag.
                        if (IsTaskUpdated == false && task.SchdldDeviceList.Count > 0)
                        {
                            foreach (ScheduledDeviceItem dev in task.SchdldDeviceList)
                            {
                                if (dev.IsTaskEdited)
                                    IsTaskUpdated = true;
                            }
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks only whether the node exists in the saved list, with no content comparison.
        /// Device and group nodes match by ID; a device under a group matches if its AMS tag
        /// appears in any saved group. Any other node type, or a null saved list, gives false.
        /// </summary>
        bool IsTaskExistfromMainList(ScheduledDeviceItem task)
        {
            SnapOnTaskDefinitionList oldList = Global.TaskDefinitionList;
            if (oldList != null)
            {
                if (task.NodeType == TreeItemType.Device)
                {
                    if (oldList.FirstOrDefault<SnapOnTaskDefinition>(i => i.ID == task.MVTaskDefinition.ID) != null)
                    {
                        return true;
                    }
                }
                else if (task.NodeType == TreeItemType.Group)
                {
                    if (oldList.FirstOrDefault<SnapOnTaskDefinition>(i => i.ID == task.MVGroupDefinition.ID) != null)
                    {
                        return true;
                    }
                }
                else if (task.NodeType == TreeItemType.DeviceUnderGroup)
                {
                    foreach (var TaskDefinition in oldList)
                    {
                        if (TaskDefinition is MeterVerificationGroupTaskDefinition)
                        {
                            foreach (MeterVerificationTaskDefinition GroupDef in (TaskDefinition as MeterVerificationGroupTaskDefinition).DeviceList)
                            {
                                if (task.MVTaskDefinition.AMSDeviceInfo.AMSTag == GroupDef.AMSDeviceInfo.AMSTag)
                                {
                                    return true;
                                }

                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
