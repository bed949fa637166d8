/*
 * Holds the window that is set as owner of the Add Task dialog.
 */
using System.Windows;

namespace MVScheduler
{
    public static class MeterVerificationSchedulerWindowOwner
    {
        public static Window WindowOwner { get; set; }
    }
}
