using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MVScheduler
{
    /// <summary>
    /// A reference count of users that need the system awake. While it is above zero, idle sleep is
    /// blocked.
    /// </summary>
    public class ThreadExecutionState
    {
        /// <summary>
        /// The number of ThreadExecutionStart calls not yet matched by ThreadExecutionStop, shared
        /// across all callers.
        /// </summary>
        public static int ThreadExecutionStateCount;
       
        /// <summary>
        //Sets thread Execution
        /// Please note that Windows XP and Vista do not support the ES_AWAYMODE_REQUIRED flag.
        /// </summary>
        [FlagsAttribute]
        public enum EXECUTION_STATE : uint
        {
            ES_AWAYMODE_REQUIRED = 0x00000040,
            /// <summary>
            /// With ES_CONTINUOUS the requested state stays in force until the next call that
            /// passes ES_CONTINUOUS. Without it, the call would only reset the idle timer once.
            /// </summary>
            ES_CONTINUOUS = 0x80000000,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_SYSTEM_REQUIRED = 0x00000001
        }

        /// <summary>
        /// This function enables an application to inform the system that it is in use,
        /// thereby preventing the system from entering sleep or turning off the display
        /// 
        /// Note:Despite its name, the SetThreadExecutionState function indicates requirements associated with the calling thread.
        /// In the case of single-threaded and multi-threaded applications, it indicates the requirements of the entire application.
        /// However, certain services function in their own threads and in that context SetThreadExecutionState indicates the
        /// requirements of that service only.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern  EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

        /// <summary>
        /// Handling when window is Suspended or Resumed
        /// </summary>

        void ThreadExcutionState()
        {
            // Removing before adding keeps repeated calls from attaching the handler more than
            // once.
            SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
        }
        static void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (ThreadExecutionStateCount > 0)
            {
                // The system-required state is asserted again on each power mode change while any
                // user is still counted.
                SetThreadExecutionState(EXECUTION_STATE.ES_SYSTEM_REQUIRED | EXECUTION_STATE.ES_CONTINUOUS);
            }
        }

        /// <summary>
        /// Method to prevent system Sleep MV Scheduler Service or Seach Job is started
        /// </summary>
        public static void ThreadExecutionStart()
        {
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            ThreadExecutionStateCount++;
            if (ThreadExecutionStateCount > 0)
            {
                SetThreadExecutionState(EXECUTION_STATE.ES_SYSTEM_REQUIRED | EXECUTION_STATE.ES_CONTINUOUS);
            }
        }

        /// <summary>
        /// Method to allow System Sleep when MV Scheduler Service or Seach Job is stopped.
        /// </summary>

        public static void ThreadExecutionStop()
        {
            ThreadExecutionStateCount--;
            // The reset happens only when the count lands exactly on zero. ES_CONTINUOUS alone
            // clears the system-required flag so the machine may sleep again.
            if (ThreadExecutionStateCount == 0)
            {
                SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
                SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS);
            }
        }

    }
}
