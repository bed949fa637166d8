/*
 * Two System.Timers timers drive the class: the trigger tick, every 5 seconds, and the memory
 * check, every 12 hours. The constructor wires both and starts them. Callers queue task
 * definitions through AddItem. Each tick, under a lock on _QueuedSnapOnTaskList, the trigger
 * handler clears a finished task, starts the first queued task when none is running and posts a
 * waiting status for every task still queued. The executer reports completion through the shared
 * _WorkCompleteEvent. The memory check only sets _ServiceMemoryExceeded, and later ticks read that
 * flag to decide on the launch-and-exit path.
 */
using SOLRELIO.DortaTro.WPFCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using NLog;
using System.Timers;
using Timer = System.Timers.Timer;
using System.IO;
using DPI.Util;
using System.Diagnostics;
using SOLRELIO.Network;
using System.Configuration;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Security.Principal;
using System.Security.Cryptography;

namespace SOLRELIO.DortaTro.Service
{
    /// <summary>
    /// Runs queued meter verification tasks one at a time on a polling timer, aborts a task after
    /// 58 minutes, and when memory was flagged high and the service is idle well before the next
    /// scheduled task, starts TeldaRix and exits the process.
    /// </summary>
    internal class MVTaskManager
    {
        //in milliseconds
        public int Interval
        {
            // The trigger timer copies this value only in Start, which the constructor already
            // runs, so a later set leaves the running timer unchanged.
            get
            {
                return _Interval;
            }
            set
            {
                _Interval = value;
            }
        }

        public MeterVerificationGroupTaskDefinition GroupTaskDefinition
        {
            get;
            set;
        }

        #region Members

        /// <summary>
        /// At most one executer runs at a time; null means the slot is free for the next queued
        /// task.
        /// </summary>
        MVTaskExecuter _CurrentTask;
        /// <summary>
        /// Doubles as the lock object for every queue access made through Monitor in this class.
        /// </summary>
        SnapOnTaskDefinitionList _QueuedSnapOnTaskList = new SnapOnTaskDefinitionList();
        /// <summary>
        /// Reset before each task starts and handed to the executer; the tick treats a signal on it
        /// as completion of the current task.
        /// </summary>
        public ManualResetEvent _WorkCompleteEvent = new ManualResetEvent(false);
        SchedulerService _SchedulerService;
        static readonly Logger Log = LogManager.GetLogger("TaskManager");
        private Timer _triggerTimer;
        private Timer _memoryTimer;
        private int _Interval = 5000;
        private int _MemoryInterval = 43200000; //12 hours
        TimeSpan serviceDuration;
        DateTime _NextTaskTime;
        SnapOnTaskDefinitionList _TotalList=new SnapOnTaskDefinitionList();
        List<DateTime> _NextTaskList = new List<DateTime>();
        string _TaskDuration;
        string _ServiceMemory;
        int _DurationLimit;
        bool _BufferLimitSucceeded = false;
        bool _ElapsedLimitSucceeded = false;
        /// <summary>
        /// Set by the memory check and read by the trigger tick; this class never clears it.
        /// </summary>
        bool _ServiceMemoryExceeded = false;

        #endregion

        #region Constructor(s)

        public MVTaskManager(ISchedulerService schedulerService)
        {

            _SchedulerService = schedulerService as SchedulerService;
            this._triggerTimer = new Timer();
            this._memoryTimer = new Timer();
            this._memoryTimer.Elapsed += new ElapsedEventHandler(_serviceMemoryTimer_Elapsed);
            this._triggerTimer.Elapsed += new ElapsedEventHandler(_taskManagerTimer_Elapsed);

            // Subscribes before Start, so status requests can already be answered by the time the
            // first tick runs.
            _SchedulerService.MVStatusRequested += new SchedulerService.MVStatusRequestEventHandler(OnMVStatusRequested);
            Start();
        }

        private void Start()
        {
            this._triggerTimer.Interval = _Interval;
            this._memoryTimer.Interval = _MemoryInterval;
             _triggerTimer.Start();
             _memoryTimer.Start();
        }

        private void Stop()
        {
             _triggerTimer.Stop();
             _memoryTimer.Stop();
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Queues the result of Clone instead of the caller's instance. A task whose Name is
        /// already queued is ignored, so the queue holds at most one entry per Name.
        /// </summary>
        public void AddItem(SnapOnTaskDefinition task)
        {
            Monitor.Enter(_QueuedSnapOnTaskList);
            SnapOnTaskDefinition clonedTask = null;
            clonedTask = (SnapOnTaskDefinition)(task as MeterVerificationTaskDefinition).Clone();
            SnapOnTaskDefinition lSnapOnTaskDefinition = _QueuedSnapOnTaskList.Where<SnapOnTaskDefinition>(I => I.Name == task.Name).FirstOrDefault();
            if (lSnapOnTaskDefinition == null)
            {
                _QueuedSnapOnTaskList.Add(clonedTask);
                Log.Debug(string.Format("MVTaskManager->AddItem: MV Task added to queue, AMSTag: {0}, Trigger Settings: {1}, Queue Count: {2}", clonedTask.Name, clonedTask.Trigger,_QueuedSnapOnTaskList.Count));
            }
            Monitor.Exit(_QueuedSnapOnTaskList);
        }

        /// <summary>
        /// Matches by list equality, so it reliably removes the instance that sits in the queue
        /// itself, as the tick does after starting a task.
        /// </summary>
        public void DeleteItem(SnapOnTaskDefinition task)
        {
            Monitor.Enter(_QueuedSnapOnTaskList);
            if (_QueuedSnapOnTaskList.Contains(task))
            {
                string otherAMSTag = task.Name;
                _QueuedSnapOnTaskList.Remove(task);
                Log.Debug(string.Format("MVTaskManager->DeleteItem: MV Task removed from queue, AMSTag: {0}, Queue Count = {1}", otherAMSTag, _QueuedSnapOnTaskList.Count));
            }
            Monitor.Exit(_QueuedSnapOnTaskList);
        }

        /// <summary>
        /// Removes only the first entry with this Name; it does nothing when no entry matches.
        /// </summary>
        public void DeleteItem(string amsTag)
        {
            Monitor.Enter(_QueuedSnapOnTaskList);
            SnapOnTaskDefinition lSnapOnTaskDefinition = _QueuedSnapOnTaskList.Where<SnapOnTaskDefinition>(I => I.Name == amsTag).FirstOrDefault();
            if (lSnapOnTaskDefinition != null)
            {
                _QueuedSnapOnTaskList.Remove(lSnapOnTaskDefinition);
            }
            Monitor.Exit(_QueuedSnapOnTaskList);
        }

        #endregion

        #region Event Handlers
        private void _taskManagerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first keeps ticks from overlapping while this body runs, which can take
            // several seconds inside IsSchedulerBeingUsed. The finally block restarts the timer.
            _triggerTimer.Stop();

            if (_CurrentTask != null)
            {
                // Waits at most one second for the completion signal. Without the signal, the task
                // stays current and the 58-minute check below applies.
                if (_WorkCompleteEvent.WaitOne(1000))
                {
                    _CurrentTask = null;
                }
            }

            Monitor.Enter(_QueuedSnapOnTaskList);

            try
            {
                // The launch-and-exit path runs only when nothing is queued or running and the
                // memory flag is set.
                if ((_QueuedSnapOnTaskList.Count == 0) && (_CurrentTask == null) && _ServiceMemoryExceeded)
                {
                    _TotalList = _SchedulerService.GetTasksList();
                    if (_TotalList.Count != 0)
                    {
                        foreach (SnapOnTaskDefinition c in _TotalList.OrderByDescending(c => c.Trigger.TriggerTime))
                        {
                            // Only trigger times still in the future are collected. If none are,
                            // _NextTaskTime keeps the value from the last loop iteration, which
                            // makes _TimeGap below negative.
                            _NextTaskTime = Convert.ToDateTime(c.Trigger.TriggerTime);
                            if (_NextTaskTime > DateTime.Now)
                            {
                                _NextTaskList.Add(_NextTaskTime);
                            }
                        }
                        // Sorting by date and then by time of day yields the earliest future
                        // trigger time.
                        _NextTaskTime = _NextTaskList.Count > 0 ? _NextTaskList.OrderBy(x => x.Date).ThenBy(x => x.TimeOfDay).FirstOrDefault() : _NextTaskTime;
                        Log.Info(string.Format("Task time at which device would run next: {0} ", _NextTaskTime));
                        TimeSpan _TimeGap = _NextTaskTime - DateTime.Now;
                        _NextTaskList.Clear();
                        _TaskDuration = !(string.IsNullOrWhiteSpace(ServerSettings.TaskDurationMinutes)) ? ServerSettings.TaskDurationMinutes : "15";
                        Log.Info(string.Format("Task Duration is set to : {0} ", _TaskDuration));
                        // A value that fails to parse leaves _DurationLimit at 0.
                        int.TryParse(_TaskDuration, out _DurationLimit);
                        Log.Info(string.Format("Total Minutes gap for next task to run: {0} minutes", _TimeGap.TotalMinutes));
                        // Requires the duration plus a five-minute margin to fit before the next
                        // task. With the default 15 minutes and a next task 30 minutes away, 15 <
                        // 25 gives true; with a task 18 minutes away, 15 < 13 gives false.
                        _BufferLimitSucceeded = _DurationLimit < _TimeGap.TotalMinutes - 5 ? true : false;
                        Log.Info(string.Format("Buffer Limit status set to {0}", _BufferLimitSucceeded));
                        _ElapsedLimitSucceeded = false;
                        if (_TimeGap.TotalMinutes < 0)
                        {
                            TimeSpan _Elapsed = DateTime.Now.Subtract(_NextTaskTime);
                            Log.Info(string.Format("Time Elapsed {0} minutes ", _Elapsed.TotalMinutes));
                            // With every trigger in the past, for example 20 minutes ago, 20 > 15
                            // gives true with the default duration.
                            if (_Elapsed.TotalMinutes > _DurationLimit)
                            {
                                // Both flags are set afresh on each check, so they hold only for
                                // the current tick.
                                _ElapsedLimitSucceeded = true;
                                Log.Info("_Elapsed Limit Succeeded");
                            }
                        }
                        Log.Info(string.Format("Task Duration between current time and the first task: {0} ", _TimeGap));
                        if (_BufferLimitSucceeded || _ElapsedLimitSucceeded)
                        {
                            // This call blocks about five seconds on the timer thread while the
                            // queue lock is held.
                            if (!IsSchedulerBeingUsed())
                            {
                                Process[] teldaRixProcess = Process.GetProcessesByName("TeldaRix");
                                Process[] snaponServiceProcess = Process.GetProcessesByName("LantaRo");
                                // The tool is launched only when no TeldaRix process is running
                                // and at least one LantaRo process exists.
                                if (teldaRixProcess.Length == 0 && snaponServiceProcess.Length != 0)
                                {
                                    Log.Info("Launching Utility");
                                    string teldaRix = SnapOnApplication.GetAbsoultePath(@"\" + "TeldaRix.exe");
                                    Log.Info(string.Format("Utility Path: {0}", teldaRix));
                                    ProcessStartInfo _ProcessStartInfo = new ProcessStartInfo();
                                    _ProcessStartInfo.FileName = teldaRix;
                                    // Passes the id of the last process named LantaRo as the
                                    // argument.
                                    _ProcessStartInfo.Arguments = snaponServiceProcess.Length > 0 ? snaponServiceProcess[snaponServiceProcess.Length - 1].Id.ToString() : "0";
                                    Process.Start(_ProcessStartInfo);
                                }
                                // The process exits whenever the scheduler looks idle, whether or
                                // not the tool was started.
                                Environment.Exit(0);
                            }
                        }
                    }
                }

                if (_CurrentTask == null)
                {
                    if (_QueuedSnapOnTaskList.Count > 0)
                    {
                        SnapOnTaskDefinition item = _QueuedSnapOnTaskList.First();
                        // Can be null when StartTask fails a configuration lookup; the item is
                        // still removed from the queue below.
                        _CurrentTask = StartTask(item) as MVTaskExecuter;
                        // This runs while the lock is already held; Monitor is reentrant on the
                        // same thread, so the nested Enter inside DeleteItem does not block.
                        DeleteItem(item);
                        //deleted the task after starting the processing task
                    }
                }
                else
                {
                    // Measured from TaskStartTime set in StartTask. A task started at 10:00 is
                    // aborted on the first tick at or after 10:58.
                    if ((DateTime.Now - _CurrentTask.TaskStartTime).TotalMinutes >= 58)//for 60 mintes task scheduling we should allow the previous task to run atleast for 58 minutes before aboring
                    {
                        Log.Error(string.Format("MVTaskManager->_taskManagerTimer_Elapsed: Previous task is not completed for {0} Minutes!!!. Aborting current task!!! AMS Tag: {1}", 58, ((SnapOnTaskDefinition)_CurrentTask.MVDefinition).Name));

                        _CurrentTask.FireThreadExitFlag();
                        // Clearing the slot here does not start the next task in this tick,
                        // because the start branch above has already been passed; the next queued
                        // task starts on the following tick.
                        _CurrentTask = null;
                        Log.Error(string.Format("MVTaskManager->_taskManagerTimer_Elapsed: Previous task is not completed, Starting another one!!! _QueuedSnapOnTaskList count: {0}", _QueuedSnapOnTaskList.Count));
                    }
                }

                if (_QueuedSnapOnTaskList.Count > 0)
                {
                    foreach (SnapOnTaskDefinition _Task in _QueuedSnapOnTaskList)
                    {
                        // Every tick re-sends a waiting status for each task still queued, so
                        // clients see queued tasks even without asking.
                        _SchedulerService.MVStatusUpdate(new CallbackMVStatusUpdate(_Task as MeterVerificationTaskDefinition, _SchedulerService.ResourceProvider.GetString("MVWaitingToStart"), -1, 0));
                    }
                }
            }
            finally
            {
                Monitor.Exit(_QueuedSnapOnTaskList);
                _triggerTimer.Start();
            }
        }

        private void _serviceMemoryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _memoryTimer.Stop();
            try
            {
                // Memory is sampled only while the service is idle; with a task queued or running,
                // this 12-hour period passes with no check.
                if ((_QueuedSnapOnTaskList.Count == 0) && (_CurrentTask == null))
                {
                    Process[] serviceProcess = Process.GetProcessesByName("LantaRo");
                    float _WorkingSetPrivateMemoryCounter = 0, _ServiceMemoryLimit = 0;
                    // The limit is in kilobytes and defaults to 400000 when the setting is blank.
                    _ServiceMemory = !(string.IsNullOrWhiteSpace(ServerSettings.ServiceMemory)) ? ServerSettings.ServiceMemory : "400000";
                    Log.Info(string.Format("Service Memory Check is set to {0} KB", _ServiceMemory));
                    if (serviceProcess != null)
                    {
                        foreach (Process p in serviceProcess)
                        {
                            DateTime _StartTime = p.StartTime;
                            serviceDuration = DateTime.Now - _StartTime;
                            try
                            {
                                PerformanceCounter _WorkingSetPrivateMemory = new PerformanceCounter("Process", "Working Set - Private", p.ProcessName);
                                // The counter reports bytes, so dividing by 1024 gives kilobytes.
                                // For example, 450000 KB exceeds the default 400000 and sets the
                                // flag.
                                _WorkingSetPrivateMemoryCounter = (_WorkingSetPrivateMemory.NextValue()) / 1024;
                                Log.Info(string.Format("MVTaskManager->Service is running from past: {0}", serviceDuration));
                                Log.Info(string.Format("MVTaskManager->_taskManagerTimer_Elapsed: WorkingSetPrivateMemoryCounter: {0}", _WorkingSetPrivateMemory.NextValue() / 1024));
                                // A limit that fails to parse becomes 0, so any nonzero usage then
                                // counts as exceeded.
                                float.TryParse(_ServiceMemory, out _ServiceMemoryLimit);
                                if (_WorkingSetPrivateMemoryCounter > _ServiceMemoryLimit)
                                {
                                    _ServiceMemoryExceeded = true;
                                    Log.Info("Private Memory Exceeded");
                                }
                                _WorkingSetPrivateMemory.Close();
                                _WorkingSetPrivateMemory.Dispose();
                            }
                            catch (Exception ex)
                            {
                                Log.Error(string.Format("Exception in Service_Memory_Exceeded {0}", ex.Message, ex));
                            }
                        }
                    }
                }
            }
            finally
            {
                _memoryTimer.Start();
            }
        }

        /// <summary>
        /// Looks up the executer type named by item.TaskExecuterName in the taskTypeSection
        /// configuration and creates it with Activator. When the section, the element or the
        /// created instance is missing, it logs and returns null.
        /// </summary>
        private IDortaTroTask StartTask(SnapOnTaskDefinition item)
        {
            if (item != null)
            {
                Log.Debug(string.Format("MVTaskManager->StartTask: Starting new MV task {0}", item.Name));
            }

            IDortaTroTask task = null;

            SOLRELIO.Configuration.Section taskTypeSection = Global.Configuration.GetSection("taskTypeSection");
            if (taskTypeSection == null)
            {
                Log.Debug("StartTask: taskTypeSection is NULL!!!");

            }
            else
            {
                SOLRELIO.Configuration.TypeDefinition taskDefinition = taskTypeSection.GetElement(item.TaskExecuterName) as SOLRELIO.Configuration.TypeDefinition;
                if (taskDefinition == null)
                {
                    Log.Debug("StartTask: taskDefinition is NULL!!!");
                }
                else
                {
                    task = Activator.CreateInstance(taskDefinition.ObjectType) as IDortaTroTask;
                    if (task == null)
                    {
                        Log.Debug("StartTask: IDortaTroTask is NULL!!!");
                    }
                    else
                    {
                        MVTaskExecuter taskExecuter = task as MVTaskExecuter;
                        // Assumes every configured executer type is an MVTaskExecuter; any other
                        // IDortaTroTask type makes this reference null.
                        taskExecuter.TaskDefinition = item;

                        taskExecuter.TaskStartTime = DateTime.Now;

                        // Resetting before Initialize keeps a signal left over from the previous
                        // task from reading as completion of this one.
                        this._WorkCompleteEvent.Reset();
                        taskExecuter.Initialize(this._SchedulerService, this._WorkCompleteEvent);
                        taskExecuter.Start();
                    }
                }
            }

            return task;

        }

        /// <summary>
        /// Averages five samples of MVScheduler's % Processor Time taken one second apart; any
        /// average above 0 counts as in use. The first NextValue of a rate counter returns 0, so
        /// only the later samples carry readings. Samples of 0, 2, 0, 0, 0 average 0.4, which
        /// counts as busy.
        /// </summary>
        public bool IsSchedulerBeingUsed()
        {
            PerformanceCounter _CpuCounter = new PerformanceCounter();
            _CpuCounter.CategoryName = "Process";
            _CpuCounter.CounterName = "% Processor Time";
            _CpuCounter.InstanceName = "MVScheduler";
            _CpuCounter.ReadOnly = true;
            Process[] proc = Process.GetProcessesByName("MVScheduler");
            if (proc.Length != 0)
            {
                float _SchedulerCpuCounter = 0;
                int i = 0;
                for (i = 0; i < 5; i++)
                {
                    _SchedulerCpuCounter += _CpuCounter.NextValue();
                    Thread.Sleep(1000);
                }
                _CpuCounter.Close();
                _CpuCounter.Dispose();
                float totalSchedulerCpuCount = _SchedulerCpuCounter / i;
                if (totalSchedulerCpuCount > 0)
                {
                    Log.Info("MvScheduler is not idle state");
                    return true;
                }
                else
                {
                    Log.Info("MvScheduler is idle state");
                    return false;
                }

            }
            else
            {
                Log.Info("MvScheduler is closed");
                return false;
            }

         }
        /// <summary>
        /// Answers with the running task's latest callback when its name matches. Otherwise, a
        /// queued task with that tag gets the waiting status. An unknown tag gets no reply.
        /// </summary>
        public void OnMVStatusRequested(string amsTag)
        {
            if (_CurrentTask != null)
            {
                if (_CurrentTask.MVDefinition != null && _CurrentTask.MVDefinition.Name == amsTag)
                {
                    _SchedulerService.MVStatusUpdate((_CurrentTask as MVTaskExecuter).CallBackMVStatus);
                    return;
                }
            }

            SnapOnTaskDefinition lSnapOnTaskDefinition = _QueuedSnapOnTaskList.Where<SnapOnTaskDefinition>(I => I.Name == amsTag).FirstOrDefault();
            if (lSnapOnTaskDefinition != null)
            {

                _SchedulerService.MVStatusUpdate( new CallbackMVStatusUpdate(lSnapOnTaskDefinition as MeterVerificationTaskDefinition, _SchedulerService.ResourceProvider.GetString("MVWaitingToStart"), -1, 0));
            }
        }
           #endregion

    }
}
