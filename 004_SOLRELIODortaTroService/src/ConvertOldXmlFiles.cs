/*
 * Moves scheduled tasks and their customer and email details out of the older XML files in the
 * common app-data folder and into the scheduler service. Each file it reads is renamed with a v2.4
 * suffix, and those names are among the files whose presence makes a later run do nothing.
 * Initialize first reads the customer and email files into dictionaries keyed by tag, group name
 * or Guid. It then walks the group and device entries of the schedule file, building each task
 * through GetMVTaskDefintion and GetTriggerSettings and attaching matching records by name.
 * Entries stored under one fixed key become global settings instead of task data.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using SOLRELIO.DortaTro.WPFCore;

namespace SOLRELIO.DortaTro.Service
{
    class ConvertOldXmlFiles
    {
        /// <summary>
        /// Devices known to the scheduler. It is filled only while the schedule file is processed,
        /// matched against each entry's AMSTag, and dropped at the end of Initialize.
        /// </summary>
        private AMSDeviceInfoList _AMSDeviceInfoList;
        /// <summary>
        /// Customer records from the older customer file, keyed by the last present of the AMSTag,
        /// GroupName and Guid attributes. It is null when the file is absent, has no root, or fails
        /// to load.
        /// </summary>
        private Dictionary<string, MeterVerificationCustomerInfo> CustomerInfoList;
        /// <summary>
        /// Email account records from the older email file, keyed and nulled on the same rules as
        /// CustomerInfoList.
        /// </summary>
        private Dictionary<string, MeterVerificationEmailAccountInfo> EmailAccountInfoList;
        /// <summary>
        /// Receives the migrated tasks and global settings. Initialize needs this concrete type,
        /// not just the interface it is given.
        /// </summary>
        private SchedulerService _SchedulerService;

        /// <summary>
        /// Does no work; all state is set by Initialize.
        /// </summary>
        public ConvertOldXmlFiles()
        {
        }

        //Get Data from old xml files and load the task
        public void Initialize(ISchedulerService schedulerService)
        {
            // Any one of the four files checked next turns the whole method into a no-op. Three of
            // them are the names the older files are renamed to below, so a finished migration
            // does not run again.
            DPI.Log.Debug("ConvertOldXMLFile() entered");

            //Ignore old Task definition if any new xml files are present
            if (File.Exists(Global.GetCommonAppDataPath("TaskDefinitions.xml")) ||
                File.Exists(Global.GetCommonAppDataPath("ScheduleDeviceTaskInformation_V2.4.xml")) ||
                File.Exists(Global.GetCommonAppDataPath("customerinformation_v2.4.xml")) ||
                File.Exists(Global.GetCommonAppDataPath("emailinformation_v2.4.xml")))
                return;

            //Fetch customer and email information
            CustomerInfoList = GetMVCustomerInfoList();
            // Both lists are loaded, and their files renamed, before the scheduler type check
            // below. Those two files are therefore consumed even when that check returns early.
            EmailAccountInfoList = GetEmailInfoList();

            //Fecth device list
            _SchedulerService = schedulerService as SchedulerService;
            // The cast gives null for any other ISchedulerService implementation, and the method
            // then ends without adding tasks or settings.
            if (_SchedulerService == null)
            {
                DPI.Log.Debug("ConvertOldXmlFiles : Scheduler Service is null");
                return;
            }
            XmlDocument xmlDoc = new XmlDocument();

            //Load Task Definition schedule device/group
            try
            {
                // Any failure from here to the rename, such as a bad number or unreadable XML,
                // lands in the catch below. Tasks already added stay added, and the schedule file
                // keeps its old name.
                if (File.Exists(Global.GetCommonAppDataPath("ScheduleDeviceTaskInformation.xml")))
                {
                    DPI.Log.Debug("ScheduleDeviceTaskInformation.xml exists");
                    // Must be filled before GetMVTaskDefintion runs, which queries this list without a
                    // null check; only migrated tasks need it.
                    _AMSDeviceInfoList = _SchedulerService.GetAvailableDeviceList();
                    xmlDoc.Load(Global.GetCommonAppDataPath("ScheduleDeviceTaskInformation.xml"));

                    // Each child of Groups becomes one group task, and that child's own children
                    // are read as its member devices.
                    XmlNode groupNodes = xmlDoc.SelectSingleNode("/ScheduledInformation/Groups");
                    if (groupNodes != null)
                    {
                        foreach (XmlNode groupNode in groupNodes)   //Load Group informations
                        {
                            MeterVerificationGroupTaskDefinition groupTask = new MeterVerificationGroupTaskDefinition();
                            // IDs are not carried over from the file; each migrated task gets a
                            // new Guid.
                            groupTask.ID = Guid.NewGuid().ToString();

                            //Attributes

                            XmlNode attribute = groupNode.Attributes.GetNamedItem("Name");
                            if (attribute != null)
                            {
                                groupTask.Name = attribute.Value;
                            }

                            attribute = groupNode.Attributes.GetNamedItem("DeviceOutput");
                            if (attribute != null)
                            {
                                // Convert.ToInt16 throws on non-numeric text or on values outside
                                // -32768 to 32767, which stops the rest of the schedule-file pass.
                                groupTask.MVOutputType = (int)Convert.ToInt16(attribute.Value);
                            }

                            // -1 marks a missing FrequencyValue. A trigger is built only when both
                            // the frequency and the time text are present; otherwise Trigger keeps
                            // its default.
                            int frequencyValue = -1;
                            string scheduledTime = "";

                            attribute = groupNode.Attributes.GetNamedItem("FrequencyValue");
                            if (attribute != null)
                            {
                                frequencyValue = Convert.ToInt16(attribute.Value);
                            }
                            attribute = groupNode.Attributes.GetNamedItem("ScheduledTime");
                            if (attribute != null)
                            {
                                scheduledTime = attribute.Value; //Format : Hour:Mins,DateTime
                            }

                            if (frequencyValue != -1 && !string.IsNullOrEmpty(scheduledTime))
                            {
                                groupTask.Trigger = GetTriggerSettings(frequencyValue, scheduledTime);
                            }

                            //Sub-Attributes
                            MeterVerificationTestInfo testInfo = new MeterVerificationTestInfo();

                            attribute = groupNode.Attributes.GetNamedItem("TestName");
                            if (attribute != null)
                            {
                                testInfo.TestName = attribute.Value;
                            }

                            attribute = groupNode.Attributes.GetNamedItem("Note");
                            if (attribute != null)
                            {
                                testInfo.TestNote = attribute.Value;
                            }

                            attribute = groupNode.Attributes.GetNamedItem("AutoGenerateReportStatus");
                            if (attribute != null)
                            {
                                // Only the exact text "1" turns report generation on; "true", "0"
                                // or anything else gives false.
                                testInfo.GenerateReport = attribute.Value == "1" ? true : false;
                                DPI.Log.Info(string.Format("ConvertOldXMLFile->>Setting Generate Report state to : {0} in Initialize", testInfo.GenerateReport));
                            }
                            groupTask.MeterVerificationTestInfo = testInfo;

                            // Customer and email details are matched by the group's Name against
                            // the keys built from the older customer and email files.
                            if (CustomerInfoList != null && CustomerInfoList.ContainsKey(groupTask.Name))
                            {
                                groupTask.MeterVerificationCustomerInfo = CustomerInfoList[groupTask.Name];
                            }

                            if (EmailAccountInfoList != null && EmailAccountInfoList.ContainsKey(groupTask.Name))
                            {
                                groupTask.MeterVerificationEmailAccountInfo = EmailAccountInfoList[groupTask.Name];
                            }

                            //Add device info
                            foreach (XmlNode deviceNode in groupNode.ChildNodes)
                            {
                                // Every child node of the group, whatever its element name, is
                                // read as a device entry.
                                MeterVerificationTaskDefinition deviceTask = GetMVTaskDefintion(deviceNode);
                                groupTask.DeviceList.Add(deviceTask);
                            }

                            //Add the group task
                            _SchedulerService.AddTask(groupTask);
                        }
                    }

                    // Standalone devices are added as separate tasks, after all group tasks.
                    XmlNode deviceNodes = xmlDoc.SelectSingleNode("/ScheduledInformation/Devices");
                    if (deviceNodes != null)
                    {
                        //Load Device Information from file
                        foreach (XmlNode deviceNode in deviceNodes.ChildNodes)
                        {
                            MeterVerificationTaskDefinition deviceTask = GetMVTaskDefintion(deviceNode);

                            //Add the device task
                            _SchedulerService.AddTask(deviceTask);
                        }
                    }
                    // The rename happens only after both sections finish without an exception, and
                    // the new name is one of those checked at the start of Initialize.
                    string oldFilename = Global.GetCommonAppDataPath("ScheduleDeviceTaskInformation.xml");
                    File.Move(oldFilename, Global.GetCommonAppDataPath("ScheduleDeviceTaskInformation_V2.4.xml"));
                }
                else
                {
                    DPI.Log.Error(string.Format("2.4 xml files not exists"));
                }
            }
            catch (Exception exception)
            {
                DPI.Log.Error(string.Format("Failed to load 2.4 task definition file {0}", exception.Message, exception));
            }

            //Update Global Settings information
            try
            {
                // Entries stored under the fixed key below go to global settings rather than to a
                // task. UpdateGlobalSettings is called after each part, so when both exist the
                // second call carries the customer and email data together.
                GlobalSettingsDefinition globalDef = new GlobalSettingsDefinition();
                if (CustomerInfoList != null && CustomerInfoList.ContainsKey("C5F4BB51-BCF8-478f-A72A-FD46B1F725F7"))
                {
                    globalDef.MeterVerificationCustomerInfo = CustomerInfoList["C5F4BB51-BCF8-478f-A72A-FD46B1F725F7"];
                    _SchedulerService.UpdateGlobalSettings(globalDef);
                }

                if (EmailAccountInfoList != null && EmailAccountInfoList.ContainsKey("C5F4BB51-BCF8-478f-A72A-FD46B1F725F7"))
                {
                    globalDef.MeterVerificationEmailAccountInfo = EmailAccountInfoList["C5F4BB51-BCF8-478f-A72A-FD46B1F725F7"];
                    _SchedulerService.UpdateGlobalSettings(globalDef);
                }
            }
            catch (Exception exception)
            {
                DPI.Log.Error(string.Format("Failed to update 2.4 Global settings data {0}", exception.Message, exception));
            }

            // The device list is filled only when the schedule file existed; clearing it here ends
            // its use for this run.
            if (_AMSDeviceInfoList != null && _AMSDeviceInfoList.Count > 0)
            {
                _AMSDeviceInfoList.Clear();
                _AMSDeviceInfoList = null;
            }
        }

        /// <summary>
        /// Builds one device task from an entry node, using the AMSTag attribute as the task name.
        /// That name is also the lookup key for the scheduler's device list and for the customer
        /// and email dictionaries. Attribute parsing matches the group branch of Initialize. A
        /// Convert failure is not caught here, so it reaches Initialize's catch.
        /// </summary>
        private MeterVerificationTaskDefinition GetMVTaskDefintion(XmlNode devNode)
        {
            MeterVerificationTaskDefinition mvTaskDef = new MeterVerificationTaskDefinition();
            mvTaskDef.ID = Guid.NewGuid().ToString();

            XmlNode attribute = null;

            attribute = devNode.Attributes.GetNamedItem("AMSTag");
            if (attribute != null)
            {
                mvTaskDef.Name = attribute.Value;
            }

            attribute = devNode.Attributes.GetNamedItem("DeviceOutput");
            if (attribute != null)
            {
                mvTaskDef.MVOutputType = (int)Convert.ToInt16(attribute.Value);
            }

            int frequencyValue = -1;
            string scheduledTime = "";

            attribute = devNode.Attributes.GetNamedItem("FrequencyValue");
            if (attribute != null)
            {
                frequencyValue = Convert.ToInt16(attribute.Value);
            }
            attribute = devNode.Attributes.GetNamedItem("ScheduledTime");
            if (attribute != null)
            {
                scheduledTime = attribute.Value; //Format : Hour:Mins,DateTime
            }

            if (frequencyValue != -1 && !string.IsNullOrEmpty(scheduledTime))
            {
                mvTaskDef.Trigger = GetTriggerSettings(frequencyValue, scheduledTime);
            }

            MeterVerificationTestInfo testInfo = new MeterVerificationTestInfo();

            attribute = devNode.Attributes.GetNamedItem("TestName");
            if (attribute != null)
            {
                testInfo.TestName = attribute.Value;
            }

            attribute = devNode.Attributes.GetNamedItem("Note");
            if (attribute != null)
            {
                testInfo.TestNote = attribute.Value;
            }

            attribute = devNode.Attributes.GetNamedItem("AutoGenerateReportStatus");
            if (attribute != null)
            {
                testInfo.GenerateReport = attribute.Value == "1" ? true : false;
                DPI.Log.Info(string.Format("ConvertOldXMLFile->>Setting Generate Report state to : {0} in MVTaskDefinition", testInfo.GenerateReport));
            }

            mvTaskDef.MeterVerificationTestInfo = testInfo;

            // The first device whose AMSTag equals the task name is attached. With no match,
            // AMSDeviceInfo keeps its default.
            var device = _AMSDeviceInfoList.Where(I => I.AMSTag == mvTaskDef.Name).FirstOrDefault();
            if (device != null && device.AMSTag != null)
            {
                mvTaskDef.AMSDeviceInfo = device;
            }

            if (CustomerInfoList != null && CustomerInfoList.ContainsKey(mvTaskDef.Name))
            {
                mvTaskDef.MeterVerificationCustomerInfo = CustomerInfoList[mvTaskDef.Name];
            }
            if (EmailAccountInfoList != null && EmailAccountInfoList.ContainsKey(mvTaskDef.Name))
            {
                mvTaskDef.MeterVerificationEmailAccountInfo = EmailAccountInfoList[mvTaskDef.Name];
            }

            return mvTaskDef;
        }

        //Get customer info list
        private Dictionary<string, MeterVerificationCustomerInfo> GetMVCustomerInfoList()
        {
            // Returns null when the file is missing, the root element is absent or the load
            // throws. An exception after parsing has started returns the partly filled dictionary
            // and leaves the file unrenamed.
            Dictionary<string, MeterVerificationCustomerInfo> temp = null;
            try
            {
                if (!File.Exists(Global.GetCommonAppDataPath("customerinformation.xml")))
                {
                    DPI.Log.Error(string.Format("customerinformation.xml files not exists"));
                    return temp;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(Global.GetCommonAppDataPath("customerinformation.xml"));
                temp = new Dictionary<string, MeterVerificationCustomerInfo>();

                XmlNode root = xmlDoc.SelectSingleNode("/CustomerInformation");
                if (root == null)
                {
                    // A missing root returns null without renaming the file.
                    return null;
                }

                foreach (XmlNode node in root.ChildNodes)
                {
                    // Attributes are read in the order AMSTag, GroupName, Guid, and each one
                    // present overwrites the key, so Guid beats GroupName and GroupName beats
                    // AMSTag. For example, an entry with AMSTag "PT-1" and GroupName "Line A" is
                    // stored under "Line A". An entry with none of the three is stored under the
                    // empty string.
                    string key = "";
                    MeterVerificationCustomerInfo CustomerInfo = new MeterVerificationCustomerInfo();

                    XmlNode attribute = node.Attributes.GetNamedItem("AMSTag");
                    if (attribute != null)
                    {
                        key = attribute.Value;
                    }

                    attribute = node.Attributes.GetNamedItem("GroupName");
                    if (attribute != null)
                    {
                        key = attribute.Value;
                    }

                    attribute = node.Attributes.GetNamedItem("Guid");
                    if (attribute != null)
                    {
                        key = attribute.Value;
                    }

                    foreach (XmlNode subnode in node.ChildNodes)
                    {
                        // Only the first child's value is taken, which for plain element content
                        // is its text node. An empty element has no child and leaves the field
                        // unset.
                        if (subnode.Name == "ContactName" && subnode.FirstChild != null)
                        {
                            CustomerInfo.ContactName = subnode.FirstChild.Value;
                        }
                        if (subnode.Name == "TelephoneNo" && subnode.FirstChild != null)
                        {
                            CustomerInfo.ContactNumber = subnode.FirstChild.Value;
                        }
                        if (subnode.Name == "InstrumentOwner" && subnode.FirstChild != null)
                        {
                            CustomerInfo.InstrumentOwner = subnode.FirstChild.Value;
                        }
                        if (subnode.Name == "CompanyName" && subnode.FirstChild != null)
                        {
                            CustomerInfo.CompanyName = subnode.FirstChild.Value;
                        }

                    }
                    // The indexer overwrites, so a later entry with the same key replaces an
                    // earlier one.
                    temp[key] = CustomerInfo;
                }

                //Rename file
                string oldFilename = Global.GetCommonAppDataPath("customerinformation.xml");
                // The rename runs only after every entry has parsed. A File.Move failure, for
                // example when the target name already exists, is caught and logged, and the
                // dictionary is still returned.
                File.Move(oldFilename, Global.GetCommonAppDataPath("customerinformation_v2.4.xml"));
            }
            catch (Exception exception)
            {
                DPI.Log.Error("Exception occurred in DortaTroService:GetMVCustomerInfoList ", exception);
            }
            return temp;
        }

        //Get Email info list
        private Dictionary<string, MeterVerificationEmailAccountInfo> GetEmailInfoList()
        {
            // Follows the same key order, null rules and partial-result rules as
            // GetMVCustomerInfoList, except that a missing file is not logged.
            Dictionary<string, MeterVerificationEmailAccountInfo> temp = null;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();

                if (!File.Exists(Global.GetCommonAppDataPath("emailinformation.xml")))
                {
                    return temp;
                }
                temp = new Dictionary<string, MeterVerificationEmailAccountInfo>();
                xmlDoc.Load(Global.GetCommonAppDataPath("emailinformation.xml"));

                XmlNode root = xmlDoc.SelectSingleNode("/MailSettings");
                if (root == null)
                {
                    return null;
                }

                foreach (XmlNode node in root.ChildNodes)
                {
                    string key = "";
                    MeterVerificationEmailAccountInfo EmailInfo = new MeterVerificationEmailAccountInfo();

                    XmlNode attribute = node.Attributes.GetNamedItem("AMSTag");
                    if (attribute != null)
                    {
                        // The key comes from the attribute's first child, the text node holding
                        // its value. An attribute with an empty value has no text child, and that
                        // ends parsing in the catch below.
                        key = attribute.FirstChild.Value;
                    }
                    attribute = node.Attributes.GetNamedItem("GroupName");
                    if (attribute != null)
                    {
                        key = attribute.FirstChild.Value;
                    }
                    attribute = node.Attributes.GetNamedItem("Guid");
                    if (attribute != null)
                    {
                        key = attribute.FirstChild.Value;
                    }

                    foreach (XmlNode subnode in node.ChildNodes)
                    {
                        if (subnode.Name == "Server" && subnode.FirstChild != null)
                        {
                            EmailInfo.SMTPServerName = subnode.FirstChild.Value;
                        }
                        if (subnode.Name == "Password" && subnode.FirstChild != null)
                        {
                            EmailInfo.Password = subnode.FirstChild.Value;
                        }
                        if (subnode.Name == "AccountName" && subnode.FirstChild != null)
                        {
                            EmailInfo.AccountName = subnode.FirstChild.Value;
                        }
                        if (subnode.Name == "Email" && subnode.FirstChild != null)
                        {
                            EmailInfo.EmailAddress = subnode.FirstChild.Value;
                        }
                        if (subnode.Name == "To" && subnode.FirstChild != null)
                        {
                            EmailInfo.ToList = subnode.FirstChild.Value;
                        }
                        if (subnode.Name == "Cc" && subnode.FirstChild != null)
                        {
                            EmailInfo.CcList = subnode.FirstChild.Value;
                        }
                        if (subnode.Name == "Port" && subnode.FirstChild != null)
                        {
                            // Port and NotificationType must parse as 16-bit integers. Anything
                            // else throws and stops the loop, leaving the dictionary partly filled
                            // and the file unrenamed.
                            EmailInfo.PortNumber = (int)Convert.ToInt16(subnode.FirstChild.Value);
                        }
                        if (subnode.Name == "NotificationType" && subnode.FirstChild != null)
                        {
                            EmailInfo.NotificationType = (int)Convert.ToInt16(subnode.FirstChild.Value);
                        }
                    }
                    temp[key] = EmailInfo;
                }

                //Rename Files
                string oldFilename = Global.GetCommonAppDataPath("emailinformation.xml");
                File.Move(oldFilename, Global.GetCommonAppDataPath("emailinformation_v2.4.xml"));
            }
            catch (Exception exception)
            {
                DPI.Log.Error("Exception occurred in DortaTroService:GetEmailInfoList", exception);
            }

            return temp;
        }

        //Returns TriggerSettings for older formats
        private TriggerSettings GetTriggerSettings(int frequency, string dateTime)
        {
            // Parses text of the form hour:minutes, then a comma, then an optional date, then for
            // weekly entries a comma and a day mask. The trigger time is that date with the hour
            // and minutes replaced and seconds zero. The text needs at least one comma.
            // Frequencies outside 0 to 4 return null.
            TriggerSettings settings = null;

            string[] strData = dateTime.Split(',');
            string[] strTime = strData[0].Split(':');

            DateTime tempTime = DateTime.Now;
            // An empty date part, as in "14:05,", keeps today's date, giving today at 14:05:00.
            if (!string.IsNullOrEmpty(strData[1]))
                tempTime = Convert.ToDateTime(strData[1]);

            int hour = Convert.ToInt16(strTime[0]);
            int mins = Convert.ToInt16(strTime[1]);
            DateTime timeStamp = new DateTime(tempTime.Year, tempTime.Month, tempTime.Day, hour, mins, 0);

            if (frequency == 0 || frequency == 4) //At 6AM or At 9PM
            {
                TriggerSettingsDaily daily = new TriggerSettingsDaily();
                daily.TriggerTime = timeStamp;
                // Frequencies 0 and 4 both become daily triggers at the parsed time and differ
                // only in Interval: 1 for frequency 0, -1 for frequency 4.
                daily.Interval = (frequency == 0) ? 1 : -1;
                daily.Enabled = true;

                settings = daily;
            }
            else if (frequency == 1) //Every Sunday, Every Wednesday, Every Friday
            {
                TriggerSettingsWeekly week = new TriggerSettingsWeekly();
                // The third comma-separated field is a bit mask, with bit 0 setting DaysOfWeek[0]
                // through bit 6 setting DaysOfWeek[6]. For example, 5 (binary 101) sets indexes 0
                // and 2; bits above 6 are ignored.
                int days = Convert.ToInt16(strData[2]);

                week.DaysOfWeek[0] = ((days & 0x01) == 0x01) ? true : false;
                week.DaysOfWeek[1] = ((days & 0x02) == 0x02) ? true : false;
                week.DaysOfWeek[2] = ((days & 0x04) == 0x04) ? true : false;
                week.DaysOfWeek[3] = ((days & 0x08) == 0x08) ? true : false;
                week.DaysOfWeek[4] = ((days & 0x10) == 0x10) ? true : false;
                week.DaysOfWeek[5] = ((days & 0x20) == 0x20) ? true : false;
                week.DaysOfWeek[6] = ((days & 0x40) == 0x40) ? true : false;

                week.TriggerTime = timeStamp;
                week.Enabled = true;

                settings = week;
            }
            else if (frequency == 2 || frequency == 3) //15th of every month or On 1st, 15th every month
            {
                TriggerSettingsMonthly month = new TriggerSettingsMonthly();

                // Frequency 3 always fires on days 1 and 15, whatever the date. Frequency 2 uses
                // the day of the parsed date, so a date on the 20th gives day 20 and an empty date
                // part gives today's day.
                if (frequency == 3)
                {
                    month.DaysOfMonth[1] = true;
                    month.DaysOfMonth[15] = true;
                }
                else
                {
                    month.DaysOfMonth[timeStamp.Day] = true;
                }
                month.TriggerTime = timeStamp;
                month.Enabled = true;

                settings = month;
            }
            return settings;
        }
    }
}
