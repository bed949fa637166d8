/*
 * Holds one scheduler history entry as plain settable properties, keeping the run time both as a
 * string and as a DateTime.
 */
namespace MVScheduler
{
    public class SchedulerHistory
    {
        public string AMSTag { get; set; }
        public string Group { get; set; }
        public string RunResult { get; set; }
        public string RunTime { get; set; }
        public System.DateTime schedulerHistoryTime { get; set; }
        public string TaskType { get; set; }
    }
}
