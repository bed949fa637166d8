namespace SOLRELIO.DortaTro.Service
{
    using NLog;
    using System;
    using System.Threading;
    using SOLRELIO.DortaTro.WPFCore;
    using SOLRELIO.Configuration;

    /// <summary>
    /// Runs the meter-verification task of each device in the group in list order on one background
    /// thread, so only one device of the group is verified at a time.
    /// </summary>
    class GroupMVExecuter
    {
        private Thread _TaskThread;
        private static readonly Logger Log = LogManager.GetLogger("GroupMVExecuter");
        public MeterVerificationGroupTaskDefinition GroupTaskDefinition { get; set; }

        public bool Start()
        {
            this._TaskThread = new Thread(this.Run);
            // Apartment state must be set before Start; it cannot be changed once the thread is
            // running.
            this._TaskThread.SetApartmentState(ApartmentState.STA);
            this._TaskThread.Start();
            return true;
        }

        public bool Stop()
        {
            return true;
        }

        public bool Pause()
        {
            return true;
        }

        public bool Resume()
        {
            return true;
        }

        public void Run()
        {
            SchedulerService schedulerService = Global.Container.Resolve<SchedulerService>();
            
            // The group definition is updated before any per-device status is posted.
            schedulerService.UpdateTask (GroupTaskDefinition);
            foreach (MeterVerificationTaskDefinition taskDef1 in GroupTaskDefinition.DeviceList)
            { 
                if (taskDef1 != null)
                {
                    // First pass posts a waiting status for every device before any of them
                    // starts; null entries are skipped here and in the second pass.
                    schedulerService.MVStatusUpdate(new CallbackMVStatusUpdate(taskDef1, "Waiting to start Meter Verification...", -1, 0));
                }
            }
            foreach (MeterVerificationTaskDefinition taskDef in GroupTaskDefinition.DeviceList)
            {
                try
                {
                    if (taskDef != null)
                    {
                        Section section = Global.Configuration.GetSection("taskTypeSection");
                        if (section != null)
                        {
                            TypeDefinition definition = ((ConfigurationElement)section).GetElement(((SnapOnTaskDefinition)taskDef).TaskExecuterName) as TypeDefinition;
                            if (definition == null)
                            {
                                Log.Debug ("StartTask: taskDefinition is NULL!!!");
                            }
                            else
                            {
                                IDortaTroTask snapOnTask = Activator.CreateInstance(definition.ObjectType) as IDortaTroTask;
                                if (snapOnTask == null)
                                {
                                    Log.Debug ("StartTask: IDortaTroTask is NULL!!!");
                                }
                                else
                                {
                                    snapOnTask.TaskDefinition = (IDortaTroTaskDefinition)taskDef;
                                    // Each device task takes the group's trigger, replacing the
                                    // trigger it had.
                                    snapOnTask.TaskDefinition.Trigger = ((SnapOnTaskDefinition)GroupTaskDefinition).Trigger;
                                    snapOnTask.Start();
                                    
                                    MVTaskExecuter mv = snapOnTask as MVTaskExecuter;
                                    if (mv != null)
                                    {
                                        // Waits at most 900000 ms (15 minutes). On timeout the
                                        // loop still moves on to the next device. Tasks that are
                                        // not MVTaskExecuter are not waited for at all.
                                        if (mv.WorkCompleteEvent.WaitOne(900000))
                                        {
                                            Log.Debug("Run: MV worker thread terminated itself");
                                        }
                                        else
                                        {
                                            Log.Error("Run: MV wait time up, MV worker thread not terminated by itself");
                                        }
                                    }
                                }
                            }
                         }
                         else
                         {
                            Log.Debug ("StartTask: taskTypeSection is NULL!!!");
                         }
                     } 
                   }
                  catch (Exception e)
                  {
                      // A failure on one device is only logged, and the loop goes on with the
                      // remaining devices.
                      Log.Debug("Exception at StartTask :", e);
                  }
            }
      }
   }
}
