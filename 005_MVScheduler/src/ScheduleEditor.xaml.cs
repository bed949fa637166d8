using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.DortaTro.WPFCore;

namespace MVScheduler
{
    /// <summary>
    /// Edits the schedule (frequency, first run, interval, week or month days), the output behaviour
    /// and, through the existing dialogs, the test, customer and e-mail information of one task
    /// definition: a device task, or a group (whose schedule its devices follow). Used by AddTask and
    /// EditTask; the DataContext is their ViewModel (HourDateTime, MinDateTime, EnableFrequency,
    /// EnableButtons, IsDirty).
    /// </summary>
    public partial class ScheduleEditor : UserControl
    {
        private MeterVerificationTaskDefinition _Task;
        private MeterVerificationGroupTaskDefinition _Group;
        private bool _Loading;
        private readonly CheckBox[] _WeekDays = new CheckBox[7];

        /// <summary>Raised when the user changes a field or a dialog changed the task.</summary>
        public event EventHandler Changed;

        public ScheduleEditor()
        {
            InitializeComponent();
            _Loading = true;
            foreach (string key in new[] { "RunOnce", "EveryHours", "Daily", "Weekly", "Monthly" })
                CmbFrequency.Items.Add(Global.GetString(key));
            for (int output = 0; output <= 2; output++)
                CmbOutput.Items.Add(Global.GetOutputType(output));
            string[] dayNames = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
            for (int day = 0; day < 7; day++)
            {
                _WeekDays[day] = new CheckBox() { Content = dayNames[day], Margin = new Thickness(0, 0, 6, 2) };
                _WeekDays[day].Click += Field_Changed;
                PnlWeekDays.Children.Add(_WeekDays[day]);
            }
            ApplyLabels();
            _Loading = false;
        }

        private ViewModel Model { get { return DataContext as ViewModel; } }

        private void ApplyLabels()
        {
            tbFrequency.Text = Global.GetString("Frequency");
            tbStartDate.Text = Global.GetString("StartDate");
            tbTime.Text = Global.GetString("StartTime");
            tbInterval.Text = Global.GetString("Interval");
            tbDays.Text = Global.GetString("ScheduleDays");
            tbOutput.Text = Global.GetString("OutputBehavior");
            BtnTestInfo.Content = Global.GetString("TaskOrTestInformation");
            BtnCustomerInfo.Content = Global.GetString("CustomerInfo");
            BtnEmail.Content = Global.GetString("EmailNotification");
        }

        /// <summary>
        /// Shows the definition to edit: task alone (single device), group alone (group node), or a
        /// device of a group (task and its group; the schedule shown is the group's). Null clears.
        /// </summary>
        public void Load(MeterVerificationTaskDefinition task, MeterVerificationGroupTaskDefinition group)
        {
            _Task = task;
            _Group = group;
            MeterVerificationTaskDefinition scheduleOwner = ScheduleOwner;
            if (Model != null)
                Model.EnableButtons = scheduleOwner != null;
            if (scheduleOwner == null)
                return;

            _Loading = true;
            TriggerSettings trigger = scheduleOwner.Trigger;
            DateTime start = (trigger != null && trigger.TriggerTime != DateTime.MaxValue) ? trigger.TriggerTime : DateTime.Now;
            CmbFrequency.SelectedIndex = (int)TaskEditing.GetFrequency(trigger);
            DpStartDate.SelectedDate = start.Date;
            if (Model != null)
            {
                Model.HourDateTime = start.Hour.ToString("D2");
                Model.MinDateTime = start.Minute.ToString("D2");
            }
            TxtInterval.Text = trigger is TriggerSettingsHourly ? ((TriggerSettingsHourly)trigger).Interval.ToString()
                : (trigger is TriggerSettingsDaily && ((TriggerSettingsDaily)trigger).Interval > 0) ? ((TriggerSettingsDaily)trigger).Interval.ToString() : "1";
            bool[] weekDays = trigger is TriggerSettingsWeekly ? ((TriggerSettingsWeekly)trigger).DaysOfWeek : new bool[7];
            for (int day = 0; day < 7; day++)
                _WeekDays[day].IsChecked = weekDays != null && day < weekDays.Length && weekDays[day];
            bool[] monthDays = trigger is TriggerSettingsMonthly ? ((TriggerSettingsMonthly)trigger).DaysOfMonth : null;
            TxtMonthDays.Text = monthDays == null ? string.Empty : string.Join(",", Enumerable.Range(1, 31).Where(d => d < monthDays.Length && monthDays[d]));
            CmbOutput.SelectedIndex = Math.Max(0, Math.Min(2, scheduleOwner.MVOutputType));
            UpdateFieldStates();
            _Loading = false;
        }

        /// <summary>The definition whose schedule is edited: the group for a group or a grouped device.</summary>
        private MeterVerificationTaskDefinition ScheduleOwner
        {
            get { return _Group != null ? _Group : _Task; }
        }

        /// <summary>
        /// Writes the schedule fields into the definition. False (with the message key of the faulty
        /// field) leaves the definition unchanged.
        /// </summary>
        public bool Apply(out string messageKey)
        {
            messageKey = null;
            MeterVerificationTaskDefinition scheduleOwner = ScheduleOwner;
            if (scheduleOwner == null)
                return true;

            int interval;
            if (!int.TryParse(TxtInterval.Text, out interval))
                interval = 0;
            bool[] weekDays = _WeekDays.Select(c => c.IsChecked == true).ToArray();
            bool[] monthDays = new bool[32];
            foreach (string part in TxtMonthDays.Text.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int day;
                if (!int.TryParse(part, out day) || day < 1 || day > 31)
                {
                    messageKey = "InvalidScheduleDays";
                    return false;
                }
                monthDays[day] = true;
            }

            TriggerSettings trigger = TaskEditing.BuildTrigger((TaskEditing.Frequency)Math.Max(0, CmbFrequency.SelectedIndex),
                DpStartDate.SelectedDate ?? DateTime.Today, TxtHour.Text, TxtMinute.Text, interval, weekDays, monthDays);
            if (trigger == null)
            {
                messageKey = "InvalidSchedule";
                return false;
            }
            scheduleOwner.Trigger = trigger;
            scheduleOwner.MVOutputType = Math.Max(0, CmbOutput.SelectedIndex);
            if (_Group != null)
            {
                // The devices of a group run on the group's schedule.
                foreach (MeterVerificationTaskDefinition device in _Group.DeviceList)
                {
                    device.Trigger = trigger;
                    device.MVOutputType = _Group.MVOutputType;
                }
            }
            return true;
        }

        private void UpdateFieldStates()
        {
            TaskEditing.Frequency frequency = (TaskEditing.Frequency)Math.Max(0, CmbFrequency.SelectedIndex);
            if (Model != null)
                Model.EnableFrequency = frequency == TaskEditing.Frequency.Hourly || frequency == TaskEditing.Frequency.Daily;
            PnlWeekDays.IsEnabled = frequency == TaskEditing.Frequency.Weekly;
            TxtMonthDays.IsEnabled = frequency == TaskEditing.Frequency.Monthly;
        }

        private void OnChanged()
        {
            if (_Loading)
                return;
            if (Model != null)
                Model.IsDirty = true;
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        private void CmbFrequency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateFieldStates();
            OnChanged();
        }

        private void Field_Changed(object sender, RoutedEventArgs e)
        {
            OnChanged();
        }

        /// <summary>
        /// The dialogs write into the definition they get: a grouped device without its own
        /// information is shown the group's and keeps what is saved as its own.
        /// </summary>
        private void BtnTestInfo_Click(object sender, RoutedEventArgs e)
        {
            MeterVerificationTaskDefinition target = _Task ?? _Group;
            if (target == null)
                return;
            TaskOrTestInfo dialog = (_Task != null && _Group != null && _Task.MeterVerificationTestInfo == null)
                ? new TaskOrTestInfo(_Group, ref target) : new TaskOrTestInfo(ref target);
            ShowInfoDialog(dialog);
        }

        private void BtnCustomerInfo_Click(object sender, RoutedEventArgs e)
        {
            MeterVerificationTaskDefinition target = _Task ?? _Group;
            if (target == null)
                return;
            CustomInformation dialog = (_Task != null && _Group != null && _Task.MeterVerificationCustomerInfo == null)
                ? new CustomInformation(_Group, ref target) : new CustomInformation(ref target);
            ShowInfoDialog(dialog);
        }

        private void BtnEmail_Click(object sender, RoutedEventArgs e)
        {
            MeterVerificationTaskDefinition target = _Task ?? _Group;
            if (target == null)
                return;
            ShowInfoDialog(new EmailNotification(ref target));
        }

        private void ShowInfoDialog(Window dialog)
        {
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
            OnChanged();
        }
    }
}
