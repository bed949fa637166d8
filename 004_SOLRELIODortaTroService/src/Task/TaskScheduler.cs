/*
 * Keeps a list of scheduled task definitions, saves it as XML, and uses a polling timer to hand
 * due tasks to an MVTaskManager. On each tick the handler locks the list, checks every enabled
 * trigger against the current time and queues what is due; group tasks are expanded into their
 * devices first. Add, remove and update calls change the same list under the same lock and then
 * rewrite TaskDefinitions.xml in the common application data folder. Call Initialize before the
 * timer can run; FromXMLFile restores a saved instance, and the serializer's extra types come from
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.Configuration;
using System.Timers;
using DPI;

namespace SOLRELIO.DortaTro.Service.Task
{
    /// <summary>
    /// Serialized as a whole, so its public read/write properties Interval, Enabled and
    /// TriggerItems are what ends up in the XML.
    /// </summary>
    public class TaskScheduler
    {
        /// <summary>
        /// Created in Initialize; every queue and delete call goes through it, so the add, remove,
        /// update and timer paths need Initialize to have run.
        /// </summary>
        private MVTaskManager _MVTaskManager;
        [XmlIgnore]
        private TaskCollection _taskItems;
        private static readonly NLog.Logger _Log = NLog.LogManager.GetLogger("TaskScheduler");
        private bool _Enabled;
        private System.Timers.Timer _triggerTimer;
        /// <summary>
        /// Lets triggers whose due time is already past fire only on the first tick after startup;
        /// later ticks skip them.
        /// </summary>
        private bool _IsInitialTriggerCheck = true;
        /// <summary>
        /// Timer period in milliseconds, read only when Start runs.
        /// </summary>
        private int _Interval = 500;

        public TaskScheduler()
        {
            _taskItems = new TaskCollection();
        }

        /// <summary>
        /// Builds the timer only here, so setting Enabled to true earlier, for example during
        /// deserialization, only stores the flag and the timer starts at this point.
        /// </summary>
        public void Initialize(ISchedulerService schedulerService)
        {
            _MVTaskManager = new MVTaskManager(schedulerService);
            _triggerTimer = new Timer();
            _triggerTimer.Elapsed += new ElapsedEventHandler(_triggerTimer_Elapsed);
            if (_Enabled == true)
            {
                Start();
            }
        }

        void _triggerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped while the list is scanned and restarted in finally, so a slow
            // pass cannot overlap the next tick.
            _triggerTimer.Stop();

            System.Threading.Monitor.Enter(_taskItems);
            try
            {
                foreach (SnapOnTaskDefinition taskItem in _taskItems)
                {
                    if (taskItem.Trigger.Enabled == true && taskItem.Trigger.RunCheck(DateTime.Now) == true)
                    {
                        // A trigger that is due but flagged IsDueInPast is queued only on the
                        // first pass, for example a task missed while the service was down.
                        if ((taskItem.Trigger.IsDueInPast == false) || (_IsInitialTriggerCheck == true))
                        {
                            if (taskItem is MeterVerificationGroupTaskDefinition)
                            {
                                MeterVerificationGroupTaskDefinition taskItemMV = taskItem as MeterVerificationGroupTaskDefinition;

                                foreach (MeterVerificationTaskDefinition deviceItem in taskItemMV.DeviceList)
                                {
                                    // Each device inherits the group's trigger and takes the
                                    // group's name as its GroupName before it is queued
                                    // individually.
                                    deviceItem.Trigger = taskItemMV.Trigger;
                                    deviceItem.GroupName = taskItemMV.Name;
                                    _MVTaskManager.AddItem(deviceItem);

                                }
                            }
                            else
                            {
                                _MVTaskManager.AddItem(taskItem);
                            }
                            // The file is rewritten after each task is queued, inside the lock;
                            // Monitor is reentrant, so taking the lock again in SaveTasksToFile
                            // does not block.
                            SaveTasksToFile(Global.GetCommonAppDataPath("TaskDefinitions.xml"));
                        }
                    }
                } 
            }
            finally
            {
                System.Threading.Monitor.Exit(_taskItems);
                
                _triggerTimer.Start();
            }

            // Cleared only after the first complete pass, so any later tick treats past-due
            // triggers as already handled.
            _IsInitialTriggerCheck = false;
        }

        /// <summary>
        /// Changing this while the timer is running has no effect until Start runs again.
        /// </summary>
        public int Interval
        {
            get { return _Interval; }
            set { _Interval = value; }
        }

        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                // Setting this before Initialize has run only stores the flag, whether it is set
                // to true or to false.
                _Enabled = value;
                if (_Enabled)
                {
                    Start();
                }
                else
                {
                    Stop();
                }
            }
        }

       /// <summary>
       /// Looks up the executer type registered under item.TaskExecuterName in the taskTypeSection
       /// configuration, creates it with its parameterless constructor, and starts it. A missing
       /// section, missing entry or a type that is not IDortaTroTask only logs and returns.
       /// </summary>
       private void StartTask(SnapOnTaskDefinition item)
       {
            Section taskTypeSection = (Section)(Global.Configuration.GetSection("taskTypeSection"));
            if (taskTypeSection == null)
            {
                _Log.Debug(string.Format("StartTask: taskTypeSection is NULL!!!"));
                return;
            }

            TypeDefinition taskDefinition = ((taskTypeSection.GetElement(item.TaskExecuterName)) as TypeDefinition);
            if (taskDefinition == null)
            {
                _Log.Debug(string.Format("StartTask: taskDefinition is NULL!!!"));
                return;
            }

            IDortaTroTask task = (Activator.CreateInstance(taskDefinition.ObjectType)) as IDortaTroTask;
            if (task == null)
            {
                _Log.Debug(string.Format("StartTask: IDortaTroTask is NULL!!!"));
                return;
            }

            task.TaskDefinition = (IDortaTroTaskDefinition)item;
            task.Start();
        }

       /// <summary>
       /// Returns the index of the new entry, or -1 when a task with the same ID is already listed
       /// or an exception was logged. The file is saved in both cases.
       /// </summary>
       public int AddTrigger(SnapOnTaskDefinition item)
        {
            System.Threading.Monitor.Enter(_taskItems);
            
             int ret = -1;
             bool alreadyFound = false;
            try
            {

                // IDs are unique in the list; this linear scan is the only place that enforces it.
                foreach (SnapOnTaskDefinition taskItem in _taskItems)
                {
                    if (taskItem.ID == item.ID)
                    {
                        alreadyFound = true;
                        break;
                    }
                }
                if (alreadyFound == false)
                {
                    ret = _taskItems.Add(item);
                }
                else
                {
                    _Log.Error(string.Format("StartTask: Task ID {0} already there in the Task List!!!", item.ID));
                }

                SaveTasksToFile(Global.GetCommonAppDataPath("TaskDefinitions.xml"));
            }
            catch (Exception ex)
            {
                          
                _Log.Error(string.Format("Exception at AddTrigger {0}", ex));
            }
            finally
            {
                System.Threading.Monitor.Exit(_taskItems);
            }

            return ret;
        }

        public bool RemoveTrigger(SnapOnTaskDefinition item)
        {
            return RemoveTrigger(item.ID);
        }

        /// <summary>
        /// Returns true only when an entry with this ID was found and removed from the list.
        /// </summary>
        public bool RemoveTrigger(string itemID)
        {
            System.Threading.Monitor.Enter(_taskItems);
            SnapOnTaskDefinition taskItemToDelete = null;
            bool ret = false;

            try
            {
                foreach (SnapOnTaskDefinition taskItem in _taskItems)
                {
                    if (taskItem.ID == itemID)
                    {
                        taskItemToDelete = taskItem;
                        break;
                    }
                }

                if (taskItemToDelete != null)
                {
                    _taskItems.Remove(taskItemToDelete);
                    ret = true;
                }
                // For a group, each device was queued under its own name by the timer handler, so
                // each device is deleted by name; a single task is deleted under its own name.
                if (taskItemToDelete is MeterVerificationGroupTaskDefinition)
                {
                    MeterVerificationGroupTaskDefinition taskItemMV = taskItemToDelete as MeterVerificationGroupTaskDefinition;
                    if (taskItemMV.DeviceList != null)
                    {
                        foreach (MeterVerificationTaskDefinition deviceItem in taskItemMV.DeviceList)
                        {
                            _MVTaskManager.DeleteItem(deviceItem.Name);
                            _Log.Debug(string.Format("TaskScheduler->RemoveTrigger: Remove AMSTag = {0} with GroupName = {1}", deviceItem.Name, taskItemMV.GroupName));
                        }
                    }
                }
                else
                {
                    _MVTaskManager.DeleteItem(taskItemToDelete.Name);
                    _Log.Debug(string.Format("TaskScheduler->RemoveTrigger: Remove AMSTag = {0}", taskItemToDelete.Name));
                }
                SaveTasksToFile(Global.GetCommonAppDataPath("TaskDefinitions.xml"));
            }
            catch (Exception ex)
            {
                _Log.Error(string.Format("TaskScheduler->RemoveTrigger: Exception at RemoveTrigger {0}", ex));
            }
            finally
            {
                System.Threading.Monitor.Exit(_taskItems);
            }

            return ret;
        }

        /// <summary>
        /// Returns the new index of the replaced entry, or -1 when no entry has item's ID, in which
        /// case nothing is added.
        /// </summary>
        public int UpdateTrigger(SnapOnTaskDefinition item)
        {
            SnapOnTaskDefinition taskItemToUpdate = null;
            SnapOnTaskDefinition ret = null;

            // Anything that is not a MeterVerificationTaskDefinition is assumed to be a group. Any
            // other type gives a null reference here, and that happens before the lock is taken.
            if (item is MeterVerificationTaskDefinition)
            {
                // The list stores the result of Clone() and not the caller's object.
                ret = (SnapOnTaskDefinition)(item as MeterVerificationTaskDefinition).Clone();
            }
            else //group task
            {
                ret = (SnapOnTaskDefinition)(item as MeterVerificationGroupTaskDefinition).Clone();
            }

            int index = -1;

            System.Threading.Monitor.Enter(_taskItems);
            try
            {
                foreach (SnapOnTaskDefinition taskItem in _taskItems) //find item updated
                {
                    if (taskItem.ID == item.ID)
                    {
                        taskItemToUpdate = taskItem;
                        break;
                    }
                }
                if (taskItemToUpdate != null)
                {
                    // Remove then Add moves the entry to the end of the list, so its index usually
                    // changes.
                    _taskItems.Remove(taskItemToUpdate);  //remove old one
                    index = _taskItems.Add(ret); //and add new one
                    SaveTasksToFile(Global.GetCommonAppDataPath("TaskDefinitions.xml"));

                    if (taskItemToUpdate is MeterVerificationGroupTaskDefinition)
                    {
                        MeterVerificationGroupTaskDefinition taskGroupToUpdate = taskItemToUpdate as MeterVerificationGroupTaskDefinition;
                        MeterVerificationGroupTaskDefinition updatedTask = ret as MeterVerificationGroupTaskDefinition;
                        // Devices in the old group that are absent from the new one by Name are
                        // deleted from the manager. Example: old A, B, C and new A, C delete only
                        // B. New devices are not queued here; the timer handler queues them when
                        // the trigger fires.
                        if (taskGroupToUpdate.DeviceList != null && taskGroupToUpdate.DeviceList.Count > 0)
                        {
                            if (updatedTask != null && updatedTask.DeviceList != null && updatedTask.DeviceList.Count > 0)
                            {
                                foreach (MeterVerificationTaskDefinition deviceItem in taskGroupToUpdate.DeviceList)
                                {
                                    MeterVerificationTaskDefinition deviceItemFound = updatedTask.DeviceList.Where(I => I.Name == deviceItem.Name).FirstOrDefault();
                                    if (deviceItemFound == null)
                                    {
                                        _MVTaskManager.DeleteItem(deviceItem.Name);
                                    }
                                }
                            }
                            else
                            {
                                // The new group has no devices, so every device of the old group
                                // is deleted.
                                MeterVerificationGroupTaskDefinition taskItemMV = taskItemToUpdate as MeterVerificationGroupTaskDefinition;
                                if (taskItemMV.DeviceList != null)
                                {
                                    foreach (MeterVerificationTaskDefinition deviceItem in taskItemMV.DeviceList)
                                    {
                                        _MVTaskManager.DeleteItem(deviceItem.Name);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error(string.Format("Exception at UpdateTrigger {0}", ex));
            }
            finally
            {
                System.Threading.Monitor.Exit(_taskItems);
            }

            return index;
        }

        /// <summary>
        /// Copies the references into a new list so callers can enumerate it without holding the
        /// lock; the definitions themselves are still shared with the scheduler.
        /// </summary>
        public SnapOnTaskDefinitionList GetTasksList()
        {
            SnapOnTaskDefinitionList newList = new SnapOnTaskDefinitionList();
            System.Threading.Monitor.Enter(_taskItems);

            try
            {
                foreach (SnapOnTaskDefinition taskItem in _taskItems)
                {
                    newList.Add(taskItem);
                }
            }
            catch (Exception ex)
            {
                _Log.Error(string.Format("Exception at GetTasksList {0}", ex));
            }
            finally
            {
                System.Threading.Monitor.Exit(_taskItems);
            }

            return newList;
        }

        /// <summary>
        /// Returns the first entry whose ID matches, or null.
        /// </summary>
        public SnapOnTaskDefinition GetTask(string taskID)
        {
            SnapOnTaskDefinition taskRet = null;

            System.Threading.Monitor.Enter(_taskItems);
            try
            {
                foreach (SnapOnTaskDefinition taskItem in _taskItems)
                {
                    if (taskItem.ID == taskID)
                    {
                        taskRet = taskItem;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error(string.Format("Exception at GetTask {0}", ex));
            }
            finally
            {
                System.Threading.Monitor.Exit(_taskItems);
            }

            return taskRet;
        }

        /// <summary>
        /// Returns null when the section is missing; otherwise one type per child, in configuration
        /// order, each child read as a TypeDefinition.
        /// </summary>
        private static System.Type[] GetTaskDefinitionTypes()
        {
            Section taskTypeSection = (Section)(Global.Configuration.GetSection("taskDefinitionTypeSection"));
            System.Type[] retVal = null;
            if (taskTypeSection == null)
            {
                _Log.Error("GetTaskDefinitionTypes: taskDefinitionTypeSection is null!!!");
                return retVal;
            }

            retVal = new System.Type[taskTypeSection.Children.Count];
            int iCount = 0;
            foreach (ElementDefinition definition in taskTypeSection.Children)
            {
                TypeDefinition objectDefinition = definition as TypeDefinition;
                retVal[iCount] = objectDefinition.ObjectType;
                iCount++;
            }

            return retVal;
        }

        private static readonly object _serializerLock = new object();
        private static XmlSerializer _serializer;

        /// <summary>
        /// The serializer is built once, on the first call; types passed on any later call are
        /// ignored, so the configured types must not change while the process runs.
        /// </summary>
        private static XmlSerializer GetSerializer(System.Type[] types)
        {
            lock (_serializerLock)
            {
                if (_serializer == null)
                {
                    _serializer = new XmlSerializer(typeof(TaskScheduler), types);
                }
                return _serializer;
            }
        }

        /// <summary>
        /// Reads the configuration section on every call even though only the first call's types
        /// are used.
        /// </summary>
        public string ToXML()
        {
            System.Type[] types = GetTaskDefinitionTypes();
            XmlSerializer serializer = GetSerializer(types);
            System.IO.TextWriter writer = new StringWriter();
            serializer.Serialize(writer, this);
            writer.Close();
            return writer.ToString();
        }

        /// <summary>
        /// Takes the list lock, so callers that already hold it re-enter it. Write or serialization
        /// failures are logged and not thrown.
        /// </summary>
        public void SaveTasksToFile(string fileName)
        {
            System.Threading.Monitor.Enter(_taskItems);
            try
            {
                System.IO.File.WriteAllText(fileName, ToXML());
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Exception at SaveTasksToFile {0} exception - {1}", fileName, e));
            }
            finally
            {
                System.Threading.Monitor.Exit(_taskItems);
            }
        }

        /// <summary>
        /// On any failure, such as a missing or unreadable file, it returns an empty scheduler with
        /// Enabled set to true. Because the timer does not exist yet, the instance still needs
        /// Initialize before anything runs.
        /// </summary>
        public static TaskScheduler FromXMLFile(string xmlFileName)
        {
            System.Type[] types = GetTaskDefinitionTypes();
            TaskScheduler newVal = null;
            try
            {
                XmlSerializer serializer = GetSerializer(types);
                System.IO.TextReader reader = new StringReader(System.IO.File.ReadAllText(xmlFileName));
                newVal = (TaskScheduler)serializer.Deserialize(reader);
                reader.Close();
            }
            catch (Exception e)
            {
                newVal = new TaskScheduler();
                newVal.Enabled = true;
                _Log.Error(string.Format("Exception at FromXMLFile {0}", e));
            }
            return newVal;
        }

        /// <summary>
        /// This collection object is also the lock used by every method above.
        /// </summary>
        public TaskCollection TriggerItems
        {
            get { return _taskItems; }
            set { _taskItems = value; }
        }

        /// <summary>
        /// Copies _Interval into the timer each time it starts; it does nothing before Initialize
        /// has created the timer.
        /// </summary>
        private void Start()
        {
            if (_triggerTimer != null)
            {
                _triggerTimer.Interval = _Interval;
                _triggerTimer.Start();
            }
        }

        private void Stop()
        {
            if (_triggerTimer != null)
            {
                _triggerTimer.Stop();
            }
        }


        /// <summary>
        /// Always returns null.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// Typed wrapper over CollectionBase that holds only SnapOnTaskDefinition entries.
        /// </summary>
        public class TaskCollection : System.Collections.CollectionBase
        {
            private static readonly NLog.Logger _Log = NLog.LogManager.GetLogger("TaskCollection");

            public SOLRELIO.DortaTro.WPFCore.SnapOnTaskDefinition this[int index]
            {
                get { return ((SOLRELIO.DortaTro.WPFCore.SnapOnTaskDefinition)List[index]); }
                set { List[index] = value; }
            }

            /// <summary>
            /// Logs value.Trigger.ToString() before adding, so value and its Trigger must be
            /// non-null. Returns the new item's index.
            /// </summary>
            public int Add(SOLRELIO.DortaTro.WPFCore.SnapOnTaskDefinition value)
            {
                DPI.Log.Debug(string.Format("TaskScheduler: Adding Task to list, Name: {0}, Task Executer Name: {1}, Trigger Time: {2}", value.Name, value.TaskExecuterName, value.Trigger.ToString()));
                return (List.Add(value));
            }

            public int IndexOf(SOLRELIO.DortaTro.WPFCore.SnapOnTaskDefinition value)
            {
                return (List.IndexOf(value));
            }

            public void Insert(int index, SOLRELIO.DortaTro.WPFCore.SnapOnTaskDefinition value)
            {
                List.Insert(index, value);
            }

            public void Remove(SOLRELIO.DortaTro.WPFCore.SnapOnTaskDefinition value)
            {
                List.Remove(value);
            }

            public bool Contains(SOLRELIO.DortaTro.WPFCore.SnapOnTaskDefinition value)
            {
                return (List.Contains(value));
            }

            protected override void OnInsert(int index, object value)
            {
            }

            protected override void OnRemove(int index, object value)
            {
            }

            protected override void OnSet(int index, object oldValue, object newValue)
            {
            }

            /// <summary>
            /// CollectionBase calls this before inserts and sets, so any other type is rejected
            /// with an ArgumentException.
            /// </summary>
            protected override void OnValidate(object value)
            {
                if (!(value is SOLRELIO.DortaTro.WPFCore.SnapOnTaskDefinition))
                    throw new ArgumentException("Exception occurred during TaskScheduler:OnValidate", "value");
            }
        }
    }
}
