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
    /// Edit Task window. Opened from the main window for a scheduled task (EditTask(task, group); the
    /// main window refuses a running task), or with the task data of the Meter Verification program
    /// (EditTask(data, true): pipe message or /launchFromMV): that device's task is created, or its
    /// existing task edited, carrying the test and customer information of the program. The window
    /// edits copies; Save hands them to the service through ViewModel.UpdateORCreateTask.
    /// </summary>
    public partial class EditTask : Window
    {
        private readonly ViewModel _ViewModel;
        private readonly string _MsgBoxTitle;
        private readonly bool _FromMV;
        private MeterVerificationTaskDefinition _Task;
        private MeterVerificationGroupTaskDefinition _Group;
        /// <summary>Resource key of the reason the window closes at once (data or device not usable), or null.</summary>
        private string _RefuseKey;
        private bool _CloseConfirmed;

        private EditTask(bool fromMV)
        {
            InitializeComponent();
            _FromMV = fromMV;
            _MsgBoxTitle = Global.GetString("MVSchedulerTitle");
            _ViewModel = new ViewModel();
            _ViewModel.CloseAction = Close;
            DataContext = _ViewModel;
            ApplyLabels();
        }

        /// <summary>
        /// Edits a scheduled task. With a group, the schedule shown and saved is the group's and the
        /// task's information is kept within the group's device list.
        /// </summary>
        public EditTask(MeterVerificationTaskDefinition mvTaskDef, MeterVerificationGroupTaskDefinition mvGroupDef)
            : this(false)
        {
            if (mvTaskDef == null)
            {
                _RefuseKey = "SelectTask";
                return;
            }
            SetTask(ObjectCopier.Clone(mvTaskDef), mvGroupDef == null ? null : ObjectCopier.Clone(mvGroupDef));
        }

        /// <summary>
        /// Creates or edits the task of the device named in the Meter Verification program's task data
        /// (see TaskEditing.ParseMVTaskData). The device must be in the AMS device list, of a supported
        /// type and with firmware that supports online verification.
        /// </summary>
        public EditTask(string mvTaskData, bool launchedFromMV)
            : this(launchedFromMV)
        {
            if (launchedFromMV)
                Global.AddTaskWndFromMVIsOpen = true;

            string amsUserName;
            MeterVerificationTaskDefinition mvData = TaskEditing.ParseMVTaskData(mvTaskData, out amsUserName);
            if (mvData == null)
            {
                _RefuseKey = "InvalidTaskData";
                return;
            }
            if (!string.IsNullOrEmpty(amsUserName))
            {
                AMSComLaunch.AMSUserName = amsUserName;
                Global.SetAMSUserName(amsUserName);
            }

            _ViewModel.UpdateDeviceList();
            AMSDeviceInfo device = _ViewModel.GetAMSDeviceInfoByTag(mvData.Name);
            if (device == null || !_ViewModel.AMSDeviceListDisplay.Contains(device))
            {
                // Not in AMS, or filtered out (manufacturer, retired, unsupported type).
                _RefuseKey = device == null ? "DeviceNotAvailable" : "DeviceNotSupported";
                return;
            }
            string messageKey;
            if (!TaskEditing.IsDeviceSchedulable(device, out messageKey))
            {
                _RefuseKey = messageKey;
                return;
            }

            // An existing schedule of the device (alone or in a group) is edited; otherwise a new task.
            Global.TaskDefinitionList = Global.WCFConnection._ChannelProxy.GetTasksList();
            MeterVerificationTaskDefinition task = null;
            MeterVerificationGroupTaskDefinition group = null;
            foreach (SnapOnTaskDefinition definition in Global.TaskDefinitionList)
            {
                MeterVerificationGroupTaskDefinition g = definition as MeterVerificationGroupTaskDefinition;
                if (g != null)
                {
                    MeterVerificationTaskDefinition member = g.DeviceList.FirstOrDefault(d => d.Name == mvData.Name);
                    if (member != null)
                    {
                        group = ObjectCopier.Clone(g);
                        task = ObjectCopier.Clone(member);
                        break;
                    }
                }
                else if (definition is MeterVerificationTaskDefinition && definition.Name == mvData.Name)
                {
                    task = ObjectCopier.Clone((MeterVerificationTaskDefinition)definition);
                    break;
                }
            }
            if (task == null)
            {
                task = TaskEditing.NewTask(device);
                task.Trigger = TaskEditing.BuildTrigger(TaskEditing.Frequency.RunOnce, DateTime.Today, _ViewModel.HourDateTime, _ViewModel.MinDateTime, 1, null, null);
            }
            task.AMSDeviceInfo = device;
            task.MeterVerificationTestInfo = mvData.MeterVerificationTestInfo;
            task.MeterVerificationCustomerInfo = mvData.MeterVerificationCustomerInfo;
            SetTask(task, group);
            _ViewModel.IsDirty = true;
        }

        private void SetTask(MeterVerificationTaskDefinition task, MeterVerificationGroupTaskDefinition group)
        {
            _Task = task;
            _Group = group;
            if (_Group != null)
            {
                // The edited copy of the device replaces its entry in the group copy.
                MeterVerificationTaskDefinition old = _Group.DeviceList.FirstOrDefault(d => d.ID == _Task.ID);
                int index = old == null ? _Group.DeviceList.Count : _Group.DeviceList.IndexOf(old);
                if (old != null)
                    _Group.DeviceList.Remove(old);
                _Group.DeviceList.Insert(index, _Task);
            }
            TxtAMSTag.Text = _Task.Name;
            TxtGroup.Text = _Group == null ? string.Empty : _Group.Name;
            Editor.Load(_Task, _Group);
        }

        private void ApplyLabels()
        {
            EditTaskWindow.Title = Global.GetString("EditTask");
            tbAMSTag.Text = Global.GetString("AMSTag");
            tbGroup.Text = Global.GetString("Group");
            BtnDeviceInfo.Content = Global.GetString("DeviceInformation");
            BtnSave.Content = Global.GetString("Save");
            BtnCancel.Content = Global.GetString("res_Cancel");
        }

        /// <summary>
        /// True when the main window shows the device (or any device of the group) as running; such a
        /// task is not edited.
        /// </summary>
        public static bool IsRunning(MeterVerificationTaskDefinition task, MeterVerificationGroupTaskDefinition group)
        {
            MainWindow mainWindow = Global._MainWindow as MainWindow;
            if (mainWindow == null)
                return false;
            if (group != null)
                return group.DeviceList.Any(d => IsRunning(d, null));
            if (task == null)
                return false;
            CurrentTask current = mainWindow.GetCurrentTask(task.Name);
            return current != null && current.TaskInProgress;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_RefuseKey == null && IsRunning(_Task, _Group))
                _RefuseKey = "SchedulePropertiesEditWarning";
            if (_RefuseKey != null)
            {
                DPIMessageBox.Show(Global.GetString(_RefuseKey), _MsgBoxTitle, DPIMessageBoxButtons.OK, MessageBoxImage.Warning);
                _CloseConfirmed = true;
                Close();
            }
        }

        private void BtnDeviceInfo_Click(object sender, RoutedEventArgs e)
        {
            if (_Task != null)
                new DeviceInformation(_Task.AMSDeviceInfo) { Owner = this }.ShowDialog();
        }

        private bool Save()
        {
            string messageKey;
            if (!Editor.Apply(out messageKey))
            {
                DPIMessageBox.Show(Global.GetString(messageKey), _MsgBoxTitle, DPIMessageBoxButtons.OK, MessageBoxImage.Warning);
                return false;
            }
            ScheduledDeviceItem item = new ScheduledDeviceItem()
            {
                Header = _Group == null ? _Task.Name : _Group.Name,
                NodeType = _Group == null ? TreeItemType.Device : TreeItemType.Group,
                MVTaskDefinition = _Task,
                MVGroupDefinition = _Group,
                IsTaskEdited = true
            };
            try
            {
                Cursor = System.Windows.Input.Cursors.Wait;
                if (!_ViewModel.UpdateORCreateTask(item, false))
                {
                    DPIMessageBox.Show(Global.GetString("TaskNotSaved"), _MsgBoxTitle, DPIMessageBoxButtons.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in EditTask.Save", ex);
                return false;
            }
            finally
            {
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
                _ViewModel.CloseAction();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_CloseConfirmed || !_ViewModel.IsDirty)
                return;
            DPIMessageBoxResults result = DPIMessageBox.Show(Global.GetString("SaveChanges"), _MsgBoxTitle, DPIMessageBoxButtons.YesNoCancel, MessageBoxImage.Question);
            if (result == DPIMessageBoxResults.Cancel || result == DPIMessageBoxResults.None || (result == DPIMessageBoxResults.Yes && !Save()))
            {
                e.Cancel = true;
                return;
            }
            _CloseConfirmed = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (_FromMV)
                Global.AddTaskWndFromMVIsOpen = false;
        }
    }
}
