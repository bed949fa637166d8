/*
 * Acts as the main window's view model: it builds a list of scheduled meter-verification tasks
 * from task definitions and two history lists from the stored reports and scheduler runs. The
 * constructor loads the definitions through the WCF channel proxy into Global.TaskDefinitionList
 * and then calls UpdateCurrentTasksList. That method drops rows that no longer have a definition,
 * then adds or refreshes rows through AddOrUpdateGroupTask and AddOrUpdateTask. A row is found by
 * its AMSTag, and group rows also by group name. UpdateHistoryWindow and
 * UpdateSchedulerHistoryWindow clear their lists and refill them newest first, turning abort codes
 * into localized messages. Exceptions are logged through DPI.Log and not rethrown.
 */
using SOLRELIO.DortaTro.WPFCore;
using DalraLor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
namespace MVScheduler
{
    /// <summary>
    /// Bound view model: each property setter raises PropertyChanged with its own name through
    /// NotifiyPropertyChanged, so a binding refreshes when a whole value or collection is replaced.
    /// </summary>
    class MainWindowViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Gates Global.RequestMVStatus: when a row is newly created in either add method, its
        /// status is requested only while this is true.
        /// </summary>
        private bool _InitialUpdate = true;
        /// <summary>
        /// The constructor assigns this field directly and does not go through the setter, so no
        /// notification is raised for the first collection.
        /// </summary>
        private ObservableCollection<CurrentTask> _CurrentTasksList;
        public ObservableCollection<CurrentTask> CurrentTasksList
        {
            get { return _CurrentTasksList; }
            set
            {
                _CurrentTasksList = value;
                NotifiyPropertyChanged("CurrentTasksList");
            }
        }

        /// <summary>
        /// The tab and scheduler visibility properties all start Collapsed, so nothing shows until
        /// something sets them. The values are held as int (a Visibility field would stop this class
        /// from loading where WPF is absent, Mono).
        /// </summary>
        private int _IsCurrentTab = (int)Visibility.Collapsed;
        public Visibility IsCurrentTab
        {
            get { return (Visibility)_IsCurrentTab; }
            set
            {
                _IsCurrentTab = (int)value;
                NotifiyPropertyChanged("IsCurrentTab");
            }
        }

        /// <summary>
        /// Uses the same int-backed pattern as IsCurrentTab. The getter casts the stored int back
        /// to Visibility, and the setter stores the int and raises the notification.
        /// </summary>
        private int _IsHistoryTab = (int)Visibility.Collapsed;
        public Visibility IsHistoryTab
        {
            get { return (Visibility)_IsHistoryTab; }
            set
            {
                _IsHistoryTab = (int)value;
                NotifiyPropertyChanged("IsHistoryTab");
            }
        }
        private int _IsSchedulerHistoryTab = (int)Visibility.Collapsed;
        public Visibility IsSchedulerHistoryTab
        {
            get { return (Visibility)_IsSchedulerHistoryTab; }
            set
            {
                _IsSchedulerHistoryTab = (int)value;
                NotifiyPropertyChanged("IsSchedulerHistoryTab");
            }
        }

        /// <summary>
        /// This is exposed as a Visibility rather than a bool, so a view can bind it straight to an
        /// element's Visibility.
        /// </summary>
        private int _EnableScheduler = (int)Visibility.Collapsed;
        public Visibility EnableScheduler
        {
            get { return (Visibility)_EnableScheduler; }
            set
            {
                _EnableScheduler = (int)value;
                NotifiyPropertyChanged("EnableScheduler");
            }
        }

        /// <summary>
        /// Created when the object is initialized. UpdateHistoryWindow clears and refills this same
        /// instance instead of replacing it, so a bound view keeps the same collection.
        /// </summary>
        private ObservableCollection<History> _HistoryList = new ObservableCollection<History>();
        public ObservableCollection<History> HistoryList
        {
            get { return _HistoryList; }
            set
            {
                _HistoryList = value;
                NotifiyPropertyChanged("HistoryList");
            }
        }

        private ObservableCollection<SchedulerHistory> _SchedulerHistoryList;
        public ObservableCollection<SchedulerHistory> SchedulerHistoryList
        {
            get { return _SchedulerHistoryList; }
            set
            {
                _SchedulerHistoryList = value;
                NotifiyPropertyChanged("SchedulerHistoryList");
            }
        }

        /// <summary>
        /// Order matters here. The collections exist before UpdateCurrentTasksList enumerates
        /// CurrentTasksList, and the definitions are fetched before that update reads them. If the
        /// fetch throws, the update is skipped and the task list stays empty.
        /// </summary>
        public MainWindowViewModel()
        {
            try
            {
                _CurrentTasksList = new ObservableCollection<CurrentTask>();
                SchedulerHistoryList = new ObservableCollection<SchedulerHistory>();
                // This replaces the shared static list, which UpdateCurrentTasksList and
                // RemoveTask read later.
                Global.TaskDefinitionList = Global.WCFConnection._ChannelProxy.GetTasksList();
                UpdateCurrentTasksList();
            }
            catch (Exception ex)
            {
                DPI.Log.Error("Exception Captured in MainWindowViewModel ", ex);
            }
        }

        /// <summary>
        /// Works in two phases: first it prunes rows with no backing definition, then it adds or
        /// refreshes a row for every definition. Example: the rows are A (standalone) and B (in
        /// group G), and the definitions now hold only G with devices B and C. A is removed, B is
        /// refreshed at its position and C is appended.
        /// </summary>
        public void UpdateCurrentTasksList()
        {
            try
            {
                // Removals are collected first, because removing items from an
                // ObservableCollection while a foreach enumerates it throws
                // InvalidOperationException.
                List<CurrentTask> FinalTaskRemoveList = new List<CurrentTask>();
                foreach (CurrentTask crntTask in CurrentTasksList)
                {
                    if (crntTask.MVGroupDefinition != null)
                    {
                        // The as cast gives null when the definition with the group's name is not
                        // a group definition. Such a row is then dropped the same way as when no
                        // definition exists.
                        var mvGroupTaskDef = Global.TaskDefinitionList.Where(I => I.Name == crntTask.MVGroupDefinition.Name).FirstOrDefault() as MeterVerificationGroupTaskDefinition;
                        if (mvGroupTaskDef == null || mvGroupTaskDef.DeviceList == null || mvGroupTaskDef.DeviceList.Count <= 0)
                        {
                            FinalTaskRemoveList.Add(crntTask);
                        }
                        else if (mvGroupTaskDef.DeviceList.Where(I => I.Name == crntTask.AMSTag).FirstOrDefault() == null)
                        {
                            FinalTaskRemoveList.Add(crntTask);
                        }
                    }
                    else
                    {
                        // A standalone row survives if any definition, of any type, has a Name
                        // equal to its AMSTag.
                        if (Global.TaskDefinitionList.Where(I => I.Name == crntTask.AMSTag).FirstOrDefault() == null)
                        {
                            FinalTaskRemoveList.Add(crntTask);
                        }
                    }
                }
                foreach (CurrentTask crntTask in FinalTaskRemoveList)
                {
                    if (CurrentTasksList.Contains(crntTask))
                    {
                        CurrentTasksList.Remove(crntTask);
                    }

                }
                // Only the two meter-verification definition types produce rows. Definitions of
                // any other type are passed over.
                foreach (SnapOnTaskDefinition task in Global.TaskDefinitionList)
                {
                    if (task is MeterVerificationGroupTaskDefinition)
                    {
                        AddOrUpdateGroupTask(task as MeterVerificationGroupTaskDefinition);
                    }
                    else if (task is MeterVerificationTaskDefinition)
                    {
                        AddOrUpdateTask(task as MeterVerificationTaskDefinition);
                    }
                }
                // CurrentTasksList still refers to the same instance, so this notification is
                // raised for the unchanged reference after the items were edited.
                NotifiyPropertyChanged("CurrentTasksList");
            }
            catch (Exception ex)
            {
                DPI.Log.Error("Exception Captured in UpdateCurrentTasksList ", ex);
            }
        }

        /// <summary>
        /// Gives each device in the group its own row, keyed by AMSTag plus group name, so a device
        /// listed in two groups gets two rows. Each device has its own try block, so a failure is
        /// logged and the remaining devices are still processed. An empty DeviceList returns at
        /// once.
        /// </summary>
        private void AddOrUpdateGroupTask(MeterVerificationGroupTaskDefinition mvGrpTasksDefintion)
        {
            if (mvGrpTasksDefintion.DeviceList.Count <= 0)
                return;
            foreach (MeterVerificationTaskDefinition mvTaskDef in mvGrpTasksDefintion.DeviceList)
            {
                try
                {
                    int index = -1;
                    CurrentTask existingTask = CurrentTasksList.Where(I => I.AMSTag == mvTaskDef.Name && I.Group == mvGrpTasksDefintion.Name).FirstOrDefault();
                    if (existingTask != null)
                    {
                        // The row is removed and then inserted back at its old index, which raises
                        // Remove and Add collection notifications and keeps its place. Example: a
                        // row at index 3 that gets refreshed ends up at index 3 again.
                        index = CurrentTasksList.IndexOf(existingTask);
                        CurrentTasksList.Remove(existingTask);
                        existingTask.Frequency = GetFrequencyType(mvGrpTasksDefintion.Trigger);
                        // This is the display text: weekday, month name, day, year and 24-hour
                        // time in the current culture. CurrentTaskTime keeps the raw DateTime.
                        existingTask.NextTime = mvGrpTasksDefintion.Trigger.TriggerTime.ToString("dddd, MMMM d, yyyy HH:mm", CultureInfo.CurrentCulture);
                        existingTask.CurrentTaskTime = mvGrpTasksDefintion.Trigger.TriggerTime;
                        existingTask.Group = mvGrpTasksDefintion.Name;
                        existingTask.MVGroupDefinition = mvGrpTasksDefintion;
                        existingTask.MVTaskDefinition = mvTaskDef;
                        // These assignments write the group's trigger and name into the device
                        // definition object itself, which is the same object held in the group's
                        // DeviceList.
                        existingTask.MVTaskDefinition.Trigger = mvGrpTasksDefintion.Trigger;
                        existingTask.MVTaskDefinition.GroupName = mvGrpTasksDefintion.Name;
                        CurrentTasksList.Insert(index, existingTask);
                    }
                    else
                    {
                        existingTask = new CurrentTask();
                        existingTask.AMSTag = mvTaskDef.Name;
                        existingTask.TaskType = Global.GetString("MVTaskType");
                        existingTask.Frequency = GetFrequencyType(mvGrpTasksDefintion.Trigger);
                        existingTask.NextTime = mvGrpTasksDefintion.Trigger.TriggerTime.ToString("dddd, MMMM d, yyyy HH:mm", CultureInfo.CurrentCulture);
                        existingTask.CurrentTaskTime = mvGrpTasksDefintion.Trigger.TriggerTime;
                        existingTask.Group = mvGrpTasksDefintion.Name;
                        existingTask.MVGroupDefinition = mvGrpTasksDefintion;
                        existingTask.MVTaskDefinition = mvTaskDef;
                        existingTask.MVTaskDefinition.Trigger = mvGrpTasksDefintion.Trigger;
                        existingTask.MVTaskDefinition.GroupName = mvGrpTasksDefintion.Name;
                        CurrentTasksList.Add(existingTask);
                        // The status request is made only for rows created here, never for rows
                        // that are refreshed.
                        if (_InitialUpdate)
                            Global.RequestMVStatus(existingTask.AMSTag);
                    }
                }
                catch (Exception ex)
                {
                    DPI.Log.Error("Exception Captured in AddOrUpdateGroupTask ", ex);
                }
            }
        }

        /// <summary>
        /// Handles a standalone definition. The lookup matches the first row with the definition's
        /// name as AMSTag, whatever that row's Group is.
        /// </summary>
        private void AddOrUpdateTask(MeterVerificationTaskDefinition mvTaskDef)
        {
            try
            {
                CurrentTask existingTask = CurrentTasksList.Where(I => I.AMSTag == mvTaskDef.Name).FirstOrDefault();
                if (existingTask != null)
                {
                    int index = CurrentTasksList.IndexOf(existingTask);
                    CurrentTasksList.Remove(existingTask);
                    existingTask.Frequency = GetFrequencyType(mvTaskDef.Trigger);
                    existingTask.NextTime = mvTaskDef.Trigger.TriggerTime.ToString("dddd, MMMM d, yyyy HH:mm", CultureInfo.CurrentCulture);
                    existingTask.CurrentTaskTime = mvTaskDef.Trigger.TriggerTime;
                    // An empty Group is what marks a row as standalone, both here and in the grid.
                    existingTask.Group = "";
                    existingTask.MVTaskDefinition = mvTaskDef;
                    CurrentTasksList.Insert(index, existingTask);
                }
                else
                {
                    existingTask = new CurrentTask();
                    existingTask.AMSTag = mvTaskDef.Name;
                    existingTask.TaskType = Global.GetString("MVTaskType");
                    existingTask.Frequency = GetFrequencyType(mvTaskDef.Trigger);
                    existingTask.NextTime = mvTaskDef.Trigger.TriggerTime.ToString("dddd, MMMM d, yyyy HH:mm", CultureInfo.CurrentCulture);
                    existingTask.CurrentTaskTime = mvTaskDef.Trigger.TriggerTime;
                    existingTask.Group = "";
                    existingTask.MVTaskDefinition = mvTaskDef;
                    CurrentTasksList.Add(existingTask);
                    if (_InitialUpdate)
                        Global.RequestMVStatus(existingTask.AMSTag);
                }
            }
            catch (Exception ex)
            {
                DPI.Log.Error(String.Format("Exception Captured in AddOrUpdateTask {0}", ex));
            }
        }

        /// <summary>
        /// Returns the first row whose AMSTag matches, or null when there is none.
        /// </summary>
        public CurrentTask GetTask(string amsTag)
        {
            return CurrentTasksList.Where(I => I.AMSTag == amsTag).FirstOrDefault();
        }

        /// <summary>
        /// Uses the same lookup as GetTask, reduced to whether a match exists.
        /// </summary>
        private bool IsTaskExists(string amsTag)
        {
            if (CurrentTasksList.Where(I => I.AMSTag == amsTag).FirstOrDefault() != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A standalone row's definition is passed to Global.RemoveTask. For a group row, the
        /// device is removed from the group definition's DeviceList directly. Either way the row is
        /// then removed, even if no definition matched, unless an exception is thrown first.
        /// </summary>
        public void RemoveTask(CurrentTask currentTask)
        {
            SnapOnTaskDefinition taskDef = null;
            try
            {
                if (currentTask.MVGroupDefinition == null)
                {
                    taskDef = Global.TaskDefinitionList.Where(I => I.Name == currentTask.AMSTag).FirstOrDefault();
                    if (taskDef != null)
                    {
                        Global.RemoveTask(taskDef);
                    }
                }
                else
                {
                    string mvGrpTaskName = currentTask.MVGroupDefinition.Name;
                    taskDef = Global.TaskDefinitionList.Where(I => I.Name == mvGrpTaskName).FirstOrDefault();

                    if (taskDef != null)
                    {
                        MeterVerificationGroupTaskDefinition mvGrpTaskDef = taskDef as MeterVerificationGroupTaskDefinition;
                        MeterVerificationTaskDefinition mvTaskToRemove = mvGrpTaskDef.DeviceList.Where(I => I.Name == currentTask.AMSTag).FirstOrDefault();
                        if (mvTaskToRemove != null)
                        {
                            mvGrpTaskDef.DeviceList.Remove(mvTaskToRemove);
                        }
                    }
                }
                CurrentTasksList.Remove(currentTask);
            }
            catch (Exception ex)
            {
                DPI.Log.Error(String.Format("Exception Captured in RemoveTask {0}", ex));
            }
        }

        /// <summary>
        /// Maps the trigger's runtime type to a localized frequency label. A daily trigger with
        /// Interval -1 is shown as RunOnce, and any other Interval, such as 1, as Daily. A null or
        /// unmatched trigger falls through to RunOnce, because is returns false for null.
        /// </summary>
        private string GetFrequencyType(TriggerSettings triggerSettings)
        {
            if (triggerSettings is TriggerSettingsDaily)
            {
                if (((TriggerSettingsDaily)triggerSettings).Interval != -1)
                {
                    return Global.GetString("Daily");
                }
                else
                {
                    return Global.GetString("RunOnce");
                }
            }
            else if (triggerSettings is TriggerSettingsWeekly)
            {
                return Global.GetString("Weekly");
            }
            else if (triggerSettings is TriggerSettingsHourly)
            {
                return Global.GetString("EveryHours");
            }
            else if (triggerSettings is TriggerSettingsMonthly)
            {
                return Global.GetString("Monthly");
            }
            else
                return Global.GetString("RunOnce");
        }

        /// <summary>
        /// Rebuilds HistoryList from the stored reports, newest DateTime first. A report appears
        /// only if it has an AbortCode data entry, because abortCode otherwise stays -1 and the
        /// report is skipped. If the report query returns null, the list stays empty.
        /// </summary>
        public void UpdateHistoryWindow()
        {
            if (HistoryList != null && HistoryList.Count > 0)
            {
                HistoryList.Clear();
            }
            try
            {
                List<MVReport> mvReports = Global.MeterVerificationContext.GetAllMVReports();
                if (mvReports == null)
                    return;
                // The device info and AbortCode data are queried once, before the loop, and
                // matched to each report by ReportID.
                List<MVDeviceInfo> deviceInfoList = Global.MeterVerificationContext.GetMVDeviceInfoList();
                List<MVData> dataList = Global.MeterVerificationContext.GetMVDataListForName("AbortCode");
                foreach (MVReport mvReport in mvReports.OrderByDescending(x => x.DateTime))
                {
                    MVData mvData = null;

                    Int16 abortCode = -1;
                    if (dataList != null && dataList.Count > 0)
                    {
                        mvData = dataList.Where(I => I.ReportID == mvReport.ID).FirstOrDefault();
                        if (mvData != null)
                        {
                            // A Value that is not numeric, or does not fit in Int16, throws. The
                            // catch below then ends the rebuild, leaving the rows added so far.
                            abortCode = Convert.ToInt16(mvData.Value);
                        }
                    }
                    if (abortCode != -1)
                    {
                        History history = new History();
                        history.AMSTag = mvReport.AMSTag;
                        history.TaskType = Global.GetString("MVTaskType");
                        history.Group = mvReport.TaskGroupName == null ? "" : mvReport.TaskGroupName;
                        DateTime historyTime = mvReport.DateTime.Value;
                        history.TimeStamp = mvReport.DateTime.Value.ToString("dddd, MMMM d, yyyy HH:mm", CultureInfo.CurrentCulture);
                        history.HistoryTime = Convert.ToDateTime(mvReport.DateTime);
                        string strStatus = "";
                        // Code 0 means the run finished, and Result decides between Passed and
                        // Failed: anything but true shows Failed. Any other code, such as 3,
                        // builds an abort message instead.
                        if (abortCode == 0)
                        {
                            strStatus = (mvReport.Result == true) ? Global.GetString("MV_Completed_Passed") : Global.GetString("MV_Completed_Failed");
                        }
                        else
                        {
                            var ams = Global.GetAMSInfoByTag(history.AMSTag);
                            string abortReason, abortRecommendation;
                            // Without a device info row for the report the model is null.
                            string transmitterModel = deviceInfoList.Where(r => r.ReportID == mvReport.ID).FirstOrDefault()?.TransmitterModel;
                            // A transmitter model containing "4200" selects the 4200 message
                            // tables. Otherwise, or when the model is missing, the general tables
                            // are used. In both cases the code is looked up by its decimal string.
                            if (!string.IsNullOrWhiteSpace(transmitterModel) && transmitterModel.Contains("4200"))
                            {
                                abortReason = Global.GetEnumStringForCode("4200AbortCodeMessages", abortCode.ToString());
                                abortRecommendation = Global.GetEnumStringForCode("4200AbortCodeCorrectionMessages", abortCode.ToString());
                            }
                            else
                            {
                                abortReason = Global.GetEnumStringForCode("AbortCodeMessage", abortCode.ToString());
                                abortRecommendation = Global.GetEnumStringForCode("AbortCodeCorrectionMessage", abortCode.ToString());
                            }
                            // The format string gets five arguments in this order: abort text,
                            // reason label, reason, recommendation label and recommendation.
                            strStatus = string.Format(Global.ResourceProvider.GetString("Scheduler_Aborted_Msg"), Global.ResourceProvider.GetString("Abort_Text"), Global.ResourceProvider.GetString("Reason"), abortReason, Global.ResourceProvider.GetString("Recommendation_Label"), abortRecommendation);
                        }
                        history.Status = strStatus;
                        HistoryList.Add(history);
                    }
                }
            }
            catch(Exception ex)
            {
                DPI.Log.Error(string.Format("Exception Captured in UpdateHistoryWindow {0}", ex));
            }
        }

        /// <summary>
        /// Rebuilds SchedulerHistoryList from every scheduler run, newest TaskRunTime first, one
        /// row per run. RunResult starts as the localized label that TaskResultCodes gives for the
        /// status code.
        /// </summary>
        public void UpdateSchedulerHistoryWindow()
        {
            if (SchedulerHistoryList != null && SchedulerHistoryList.Count > 0)
            {
                SchedulerHistoryList.Clear();
            }
            try
            {
                List<MVSchedulerHistory> schedulerHistories = Global.MeterVerificationContext.GetAllMVSchedulerHistory();
                if (schedulerHistories == null)
                    return;
                List<MVDeviceInfo> deviceInfoList = Global.MeterVerificationContext.GetMVDeviceInfoList();
                List<MVReport> mvreports = Global.MeterVerificationContext.GetAllMVReports();
                foreach (MVSchedulerHistory mvSchedulerHistory in schedulerHistories.OrderByDescending(x => x.TaskRunTime))
                {
                    SchedulerHistory schedulerHistory = new SchedulerHistory();
                    schedulerHistory.AMSTag = mvSchedulerHistory.AMSTag;
                    schedulerHistory.TaskType = Global.GetString("MVTaskType");
                    schedulerHistory.Group = mvSchedulerHistory.TaskGroupName;
                    DateTime runTime = mvSchedulerHistory.TaskRunTime.Value;
                    schedulerHistory.RunTime = Convert.ToString(mvSchedulerHistory.TaskRunTime.Value.ToString("dddd, MMMM d, yyyy HH:mm", CultureInfo.CurrentCulture));
                    schedulerHistory.schedulerHistoryTime = Convert.ToDateTime(mvSchedulerHistory.TaskRunTime);
                    schedulerHistory.RunResult = Global.GetString(TaskResultCodes.GetResult(mvSchedulerHistory.TaskStatusCode.Value));
                    // Only runs with status code 4 and a positive ReasonCode get the detailed
                    // abort message. All other runs keep the mapped result label.
                    if (mvSchedulerHistory.TaskStatusCode == 4 && mvSchedulerHistory.ReasonCode > 0 && mvSchedulerHistory.ReasonCode != -1)
                    {
                        string abortReason, abortRecommendation;
                        // The model comes from the report stored by this run, which has the run's
                        // tag and time. Without a report or device info row the model is null.
                        string currentRecordsMVReportID = mvreports?.Where(r => r.AMSTag == mvSchedulerHistory.AMSTag && r.DateTime == mvSchedulerHistory.TaskRunTime).FirstOrDefault()?.ID;
                        // When no matching report was found, the ID is null. A device row is
                        // matched only if its ReportID equals null, and otherwise the general
                        // tables apply.
                        string transmitterModel = deviceInfoList.Where(r => r.ReportID == currentRecordsMVReportID).FirstOrDefault()?.TransmitterModel;
                        if (!string.IsNullOrWhiteSpace(transmitterModel) && transmitterModel.Contains("4200"))
                        {
                            abortReason = Global.GetEnumStringForCode("4200AbortCodeMessages", mvSchedulerHistory.ReasonCode.ToString());
                            abortRecommendation = Global.GetEnumStringForCode("4200AbortCodeCorrectionMessages", mvSchedulerHistory.ReasonCode.ToString());
                        }
                        else
                        {
                            abortReason = Global.GetEnumStringForCode("AbortCodeMessage", mvSchedulerHistory.ReasonCode.ToString());
                            abortRecommendation = Global.GetEnumStringForCode("AbortCodeCorrectionMessage", mvSchedulerHistory.ReasonCode.ToString());
                        }
                        schedulerHistory.RunResult = string.Format(Global.ResourceProvider.GetString("Scheduler_Aborted_Msg"), Global.ResourceProvider.GetString("Abort_Text"), Global.ResourceProvider.GetString("Reason"), abortReason, Global.ResourceProvider.GetString("Recommendation_Label"), abortRecommendation);
                    }
                    SchedulerHistoryList.Add(schedulerHistory);
                }
            }
            catch (Exception ex)
            {
                DPI.Log.Error(String.Format("Exception Captured in UpdateSchedulerHistoryWindow {0}", ex));
            }
        }

        /// <summary>
        /// Public, so code outside this class can raise a notification for any property name. It
        /// does nothing when there are no subscribers.
        /// </summary>
        public void NotifiyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
