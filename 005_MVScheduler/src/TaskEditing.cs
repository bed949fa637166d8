using System;
using System.Xml.Linq;
using SOLRELIO.DortaTro;
using SOLRELIO.DortaTro.WPFCore;

namespace MVScheduler
{
    /// <summary>
    /// The non-UI steps of the Add Task and Edit Task windows: the device gates, new task and group
    /// definitions, the trigger built from the schedule fields, and the task data the Meter
    /// Verification program sends (pipe or /launchFromMV).
    /// </summary>
    public static class TaskEditing
    {
        /// <summary>Frequencies in the order of the windows' frequency list.</summary>
        public enum Frequency { RunOnce = 0, Hourly, Daily, Weekly, Monthly }

        /// <summary>
        /// A device may get a schedule only when its type is supported and its firmware supports an
        /// online verification (the AMS device revision is the transmitter software revision, as the
        /// service reads it). Otherwise the resource key of the reason is returned in messageKey.
        /// </summary>
        public static bool IsDeviceSchedulable(AMSDeviceInfo device, out string messageKey)
        {
            messageKey = null;
            if (device == null)
            {
                messageKey = "DeviceNotAvailable";
                return false;
            }
            int deviceTypeCode = Global.ParseAndGetDeviceTypeCode(device.AMSId, device.Protocol);
            if (!Global.IsDeviceSupported(deviceTypeCode))
            {
                messageKey = "DeviceNotSupported";
                return false;
            }
            int softwareRevision;
            if (!int.TryParse(device.DevRev, out softwareRevision) || !Global.IsOnlineDevice(deviceTypeCode, softwareRevision))
            {
                messageKey = "DeviceFirmwareNotSupported";
                return false;
            }
            return true;
        }

        /// <summary>
        /// A new device task: the AMS tag is its name (the tree, the task list and the service match
        /// tasks by it), a fresh GUID its ID.
        /// </summary>
        public static MeterVerificationTaskDefinition NewTask(AMSDeviceInfo device)
        {
            MeterVerificationTaskDefinition task = new MeterVerificationTaskDefinition();
            task.ID = Guid.NewGuid().ToString();
            task.Name = device.AMSTag;
            task.Type = AppConstants.TaskType.Device;
            task.Enabled = true;
            task.AMSDeviceInfo = device;
            return task;
        }

        public static MeterVerificationGroupTaskDefinition NewGroup(string groupName)
        {
            MeterVerificationGroupTaskDefinition group = new MeterVerificationGroupTaskDefinition();
            group.ID = Guid.NewGuid().ToString();
            group.Name = groupName;
            group.Type = AppConstants.TaskType.Group;
            group.Enabled = true;
            return group;
        }

        /// <summary>
        /// Builds the trigger of the schedule fields: the first run at date + hour:minute, then every
        /// interval hours (Hourly) or days (Daily), on the checked week days (Weekly, index 0 = Sunday)
        /// or days of the month (Monthly, index = day 1..31). Returns null when a field is invalid.
        /// </summary>
        public static TriggerSettings BuildTrigger(Frequency frequency, DateTime date, string hour, string minute, int interval, bool[] daysOfWeek, bool[] daysOfMonth)
        {
            int h, m;
            if (!int.TryParse(hour, out h) || !int.TryParse(minute, out m) || h < 0 || h > 23 || m < 0 || m > 59)
                return null;
            DateTime start = new DateTime(date.Year, date.Month, date.Day, h, m, 0);

            TriggerSettings trigger;
            switch (frequency)
            {
                case Frequency.Hourly:
                    if (interval < 1)
                        return null;
                    trigger = new TriggerSettingsHourly() { Interval = interval };
                    break;
                case Frequency.Daily:
                    if (interval < 1)
                        return null;
                    trigger = new TriggerSettingsDaily() { Interval = interval };
                    break;
                case Frequency.Weekly:
                    if (daysOfWeek == null || daysOfWeek.Length != 7 || Array.IndexOf(daysOfWeek, true) < 0)
                        return null;
                    trigger = new TriggerSettingsWeekly() { DaysOfWeek = (bool[])daysOfWeek.Clone() };
                    break;
                case Frequency.Monthly:
                    if (daysOfMonth == null || daysOfMonth.Length != 32 || Array.IndexOf(daysOfMonth, true) < 0)
                        return null;
                    trigger = new TriggerSettingsMonthly() { DaysOfMonth = (bool[])daysOfMonth.Clone() };
                    break;
                default:
                    // Interval -1 is the run-once trigger.
                    trigger = new TriggerSettingsDaily() { Interval = -1 };
                    break;
            }
            trigger.TriggerTime = start;
            trigger.Enabled = true;
            return trigger;
        }

        /// <summary>The frequency a stored trigger shows in the windows.</summary>
        public static Frequency GetFrequency(TriggerSettings trigger)
        {
            if (trigger is TriggerSettingsHourly)
                return Frequency.Hourly;
            if (trigger is TriggerSettingsWeekly)
                return Frequency.Weekly;
            if (trigger is TriggerSettingsMonthly)
                return Frequency.Monthly;
            if (trigger is TriggerSettingsDaily && ((TriggerSettingsDaily)trigger).Interval != -1)
                return Frequency.Daily;
            return Frequency.RunOnce;
        }

        /// <summary>
        /// Reads the task data of the Meter Verification program ("Add this test to the scheduler"):
        /// an AddTask document (AmsTag, AmsUsername, Protocol, TestName, TestNote, Owner, CompanyName,
        /// ContactName, Telephone, Location, ApplicationService) wrapped in double quotes. The result is
        /// a task named after the AMS tag carrying the test and customer information, without device
        /// info and ID; null when the text is not such a document.
        /// </summary>
        public static MeterVerificationTaskDefinition ParseMVTaskData(string data, out string amsUserName)
        {
            amsUserName = null;
            if (string.IsNullOrEmpty(data))
                return null;
            string xml = data.Trim('\0', ' ', '\t', '\r', '\n');
            if (xml.Length >= 2 && xml[0] == '"' && xml[xml.Length - 1] == '"')
                xml = xml.Substring(1, xml.Length - 2);

            XElement root;
            try
            {
                root = XDocument.Parse(xml).Root;
            }
            catch (Exception ex)
            {
                DPI.Log.Error("TaskEditing.ParseMVTaskData: not a task document", ex);
                return null;
            }
            if (root == null || root.Name.LocalName != "AddTask" || string.IsNullOrEmpty((string)root.Element("AmsTag")))
                return null;

            amsUserName = (string)root.Element("AmsUsername");
            MeterVerificationTaskDefinition task = new MeterVerificationTaskDefinition();
            task.Name = (string)root.Element("AmsTag");
            task.Enabled = true;
            task.MeterVerificationTestInfo = new MeterVerificationTestInfo()
            {
                TestName = (string)root.Element("TestName") ?? string.Empty,
                TestNote = (string)root.Element("TestNote") ?? string.Empty,
                GenerateReport = true
            };
            task.MeterVerificationCustomerInfo = new MeterVerificationCustomerInfo()
            {
                InstrumentOwner = (string)root.Element("Owner") ?? string.Empty,
                CompanyName = (string)root.Element("CompanyName") ?? string.Empty,
                ContactName = (string)root.Element("ContactName") ?? string.Empty,
                ContactNumber = (string)root.Element("Telephone") ?? string.Empty,
                Location = (string)root.Element("Location") ?? string.Empty,
                ApplicationService = (string)root.Element("ApplicationService") ?? string.Empty
            };
            return task;
        }
    }
}
