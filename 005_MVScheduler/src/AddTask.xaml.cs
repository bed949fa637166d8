using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DPI;
using DPI.Windows;
using SOLRELIO.Common;
using SOLRELIO.DortaTro.WPFCore;

namespace MVScheduler
{
    /// <summary>
    /// Add Task window (main window "Add Task", AMS "Add to schedule"): the available AMS devices
    /// (ViewModel.UpdateDeviceList: Micro Motion, not retired, supported type) and the schedule tree
    /// loaded from the service (ViewModel.UpdateSchedulerTree). A device joins the tree alone or in
    /// the selected group once its type is supported and its firmware supports online verification;
    /// Save sends the whole tree to the service (ViewModel.UpdateORCreateTaskList).
    /// </summary>
    public partial class AddTask : Window
    {
        /// <summary>
        /// Created per window, so each Add Task window works on its own copy of the device list and
        /// schedule tree.
        /// </summary>
        private readonly ViewModel _ViewModel;
        private readonly string _MsgBoxTitle;
        private ScheduledDeviceItem _SelectedNode;
        /// <summary>
        /// Set once a save or the close prompt has settled closing, so Window_Closing does not ask
        /// a second time.
        /// </summary>
        private bool _CloseConfirmed;

        public AddTask()
        {
            InitializeComponent();
            _MsgBoxTitle = Global.GetString("MVSchedulerTitle");
            _ViewModel = new ViewModel();
            // The view model closes the window through this; BtnSave_Click sets _CloseConfirmed
            // before calling it.
            _ViewModel.CloseAction = Close;
            DataContext = _ViewModel;

            _ViewModel.UpdateDeviceList();
            _ViewModel.UpdateSchedulerTree();
            // The editor stays empty until a tree node is selected.
            Editor.Load(null, null);
            // Reset after the lists are loaded, so only the user's own changes count as unsaved.
            _ViewModel.IsDirty = false;
            ApplyLabels();
        }

        private void ApplyLabels()
        {
            AddTaskWindow.Title = Global.GetString("AddTask");
            gbDevices.Header = Global.GetString("AvailableDevices");
            gbScheduled.Header = Global.GetString("ScheduledDevices");
            gbSchedule.Header = Global.GetString("ScheduleProperties");
            BtnDeviceInfo.Content = Global.GetString("DeviceInformation");
            BtnAddDevice.Content = Global.GetString("AddDevice");
            BtnRemove.Content = Global.GetString("Remove");
            tbGroupName.Text = Global.GetString("GroupName");
            BtnNewGroup.Content = Global.GetString("CreateGroup");
            BtnSave.Content = Global.GetString("Save");
            BtnClose.Content = Global.GetString("Close");
        }

        private ScheduledDeviceItem Root
        {
            // The tree has one root node whose children are the groups and the single device
            // tasks; null while the tree is empty.
            get { return _ViewModel.SchdldDeviceList.Count > 0 ? _ViewModel.SchdldDeviceList[0] : null; }
        }

        /// <summary>The group node a node belongs to: itself for a group, its parent for a grouped device.</summary>
        private ScheduledDeviceItem GetGroupNode(ScheduledDeviceItem node)
        {
            if (node == null || Root == null)
                return null;
            if (node.NodeType == TreeItemType.Group)
                return node;
            if (node.NodeType == TreeItemType.DeviceUnderGroup)
                return Root.SchdldDeviceList.FirstOrDefault(g => g.NodeType == TreeItemType.Group && g.SchdldDeviceList.Contains(node));
            return null;
        }

        private void ShowMessage(string key)
        {
            DPIMessageBox.Show(Global.GetString(key), _MsgBoxTitle, DPIMessageBoxButtons.OK, MessageBoxImage.Warning);
        }

        private void BtnDeviceInfo_Click(object sender, RoutedEventArgs e)
        {
            AMSDeviceInfo device = LstDevices.SelectedItem as AMSDeviceInfo;
            // When nothing is picked in the device list, the device of the selected tree node is
            // used instead.
            if (device == null && _SelectedNode != null && _SelectedNode.MVTaskDefinition != null)
                device = _SelectedNode.MVTaskDefinition.AMSDeviceInfo;
            if (device == null)
            {
                ShowMessage("SelectDevice");
                return;
            }
            new DeviceInformation(device) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Adds the selected devices: into the selected group (or the group of the selected grouped
        /// device), otherwise as single tasks. A device whose type or firmware does not qualify is
        /// refused with the reason.
        /// </summary>
        private void BtnAddDevice_Click(object sender, RoutedEventArgs e)
        {
            if (LstDevices.SelectedItems.Count == 0)
            {
                ShowMessage("SelectDevice");
                return;
            }
            // Resolved once before the loop, so every selected device goes into the same group.
            ScheduledDeviceItem groupNode = GetGroupNode(_SelectedNode);
            // ToList copies the selection first, so the loop does not run over SelectedItems while
            // tasks are being added.
            foreach (AMSDeviceInfo device in LstDevices.SelectedItems.Cast<AMSDeviceInfo>().ToList())
            {
                string messageKey;
                if (!TaskEditing.IsDeviceSchedulable(device, out messageKey))
                {
                    DPIMessageBox.Show(string.Format("{0}: {1}", device.AMSTag, Global.GetString(messageKey)), _MsgBoxTitle, DPIMessageBoxButtons.OK, MessageBoxImage.Warning);
                    // A refused device is skipped with its own message; the other selected devices
                    // are still added.
                    continue;
                }
                MeterVerificationTaskDefinition task = TaskEditing.NewTask(device);
                bool added;
                if (groupNode != null)
                {
                    // A grouped task takes its group's schedule and output type rather than its
                    // own defaults.
                    task.Trigger = groupNode.MVGroupDefinition.Trigger;
                    task.MVOutputType = groupNode.MVGroupDefinition.MVOutputType;
                    added = _ViewModel.CreateGroupTask(groupNode.Header, device.AMSTag, task, false);
                    // A failed add keeps whatever edited flag the group already had.
                    groupNode.IsTaskEdited = added || groupNode.IsTaskEdited;
                }
                else
                {
                    added = _ViewModel.CreateTask(device.AMSTag, task, false);
                }
                // Only a successful add marks the window dirty.
                if (added)
                    _ViewModel.IsDirty = true;
            }
        }

        /// <summary>Removes the selected node; its devices go back to the available list. Not while it runs.</summary>
        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            ScheduledDeviceItem node = _SelectedNode;
            if (node == null || node.NodeType == TreeItemType.Root)
            {
                ShowMessage("SelectTask");
                return;
            }
            // For a group every device in it is checked; for a single or grouped device only that
            // device's task.
            if (EditTask.IsRunning(node.MVTaskDefinition, node.NodeType == TreeItemType.Group ? node.MVGroupDefinition : null))
            {
                ShowMessage("SchedulePropertiesEditWarning");
                return;
            }
            switch (node.NodeType)
            {
                case TreeItemType.Device:
                    _ViewModel.RemoveTask(node.Header);
                    break;
                case TreeItemType.Group:
                    _ViewModel.RemoveGroup(node.Header);
                    break;
                case TreeItemType.DeviceUnderGroup:
                    _ViewModel.RemoveGroupUnderDevice(node.Header);
                    break;
            }
            // The removed node no longer exists, so the selection and the editor are cleared and
            // no later edit goes to it.
            _SelectedNode = null;
            Editor.Load(null, null);
            _ViewModel.IsDirty = true;
        }

        private void BtnNewGroup_Click(object sender, RoutedEventArgs e)
        {
            string groupName = TxtGroupName.Text.Trim();
            if (string.IsNullOrEmpty(groupName))
            {
                ShowMessage("EnterGroupName");
                return;
            }
            // Names are compared exactly with every header at the root, devices and groups alike.
            if (Root.SchdldDeviceList.Any(n => n.Header == groupName))
            {
                ShowMessage("GroupNameExists");
                return;
            }
            MeterVerificationGroupTaskDefinition group = TaskEditing.NewGroup(groupName);
            // A new group starts as a run-once schedule for today at the view model's hour and
            // minute.
            group.Trigger = TaskEditing.BuildTrigger(TaskEditing.Frequency.RunOnce, DateTime.Today, _ViewModel.HourDateTime, _ViewModel.MinDateTime, 1, null, null);
            _ViewModel.CreateGroup(groupName, group, false);
            _ViewModel.IsDirty = true;
            TxtGroupName.Text = string.Empty;
        }

        private void TreeSchedule_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Any other selected value, including null, leaves the editor empty.
            _SelectedNode = e.NewValue as ScheduledDeviceItem;
            if (_SelectedNode == null || _SelectedNode.NodeType == TreeItemType.Root)
                Editor.Load(null, null);
            else if (_SelectedNode.NodeType == TreeItemType.Group)
                Editor.Load(null, _SelectedNode.MVGroupDefinition);
            else
                Editor.Load(_SelectedNode.MVTaskDefinition, _SelectedNode.NodeType == TreeItemType.DeviceUnderGroup ? GetGroupNode(_SelectedNode).MVGroupDefinition : null);
        }

        /// <summary>
        /// Each valid change goes straight into the selected node's definition (for a grouped device,
        /// into its group), which is then marked edited. A running task is not changed.
        /// </summary>
        private void Editor_Changed(object sender, EventArgs e)
        {
            ScheduledDeviceItem node = _SelectedNode;
            if (node == null || node.NodeType == TreeItemType.Root)
                return;
            ScheduledDeviceItem groupNode = GetGroupNode(node);
            if (EditTask.IsRunning(node.MVTaskDefinition, groupNode == null ? null : groupNode.MVGroupDefinition))
            {
                ShowMessage("SchedulePropertiesEditWarning");
                // Reselecting the same node reloads the editor from the unchanged definition, so
                // the refused change is no longer shown.
                TreeSchedule_SelectedItemChanged(this, new RoutedPropertyChangedEventArgs<object>(null, node));
                return;
            }
            string messageKey;
            // An invalid entry is dropped here without a message; Save shows the reason.
            if (Editor.Apply(out messageKey))
            {
                node.IsTaskEdited = true;
                if (groupNode != null)
                    groupNode.IsTaskEdited = true;
                Root.IsTaskEdited = true;
            }
        }

        private bool Save()
        {
            string messageKey;
            // The editor's pending entry is applied first, so it is saved too; an invalid entry
            // stops the save with its message.
            if (_SelectedNode != null && !Editor.Apply(out messageKey))
            {
                ShowMessage(messageKey);
                return false;
            }
            // A group with no devices cannot be saved.
            if (Root.SchdldDeviceList.Any(n => n.NodeType == TreeItemType.Group && n.SchdldDeviceList.Count == 0))
            {
                ShowMessage("GroupWithoutDevices");
                return false;
            }
            try
            {
                Cursor = System.Windows.Input.Cursors.Wait;
                // A false result leaves the window open and still dirty.
                if (!_ViewModel.UpdateORCreateTaskList(true))
                    return false;
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in AddTask.Save", ex);
                ShowMessage("SchedulerServiceLost");
                return false;
            }
            finally
            {
                // Runs on every path, including the early return and the exception.
                Cursor = null;
            }
            _ViewModel.IsDirty = false;
            return true;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (Save())
            {
                _CloseConfirmed = true;
                // _CloseConfirmed is set first so Window_Closing lets this close through without
                // asking.
                _ViewModel.CloseAction();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>Unsaved changes are offered for saving; Cancel keeps the window open.</summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The prompt also appears when IsHotAvailable returns true while IsDirty is false.
            if (_CloseConfirmed || !(_ViewModel.IsDirty || _ViewModel.IsHotAvailable()))
                return;
            DPIMessageBoxResults result = DPIMessageBox.Show(Global.GetString("SaveChanges"), _MsgBoxTitle, DPIMessageBoxButtons.YesNoCancel, MessageBoxImage.Question);
            // None is handled like Cancel; Yes with a failed save also keeps the window open.
            if (result == DPIMessageBoxResults.Cancel || result == DPIMessageBoxResults.None || (result == DPIMessageBoxResults.Yes && !Save()))
            {
                e.Cancel = true;
                return;
            }
            // Set so that a repeated Closing event does not prompt again.
            _CloseConfirmed = true;
        }
    }
}
