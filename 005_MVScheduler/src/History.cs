/*
 * Plain record of one task run: its tag, group, task type, status and times, with no logic.
 */
using System;

namespace MVScheduler
{
    public class History
    {
        public string AMSTag { get; set; }
        public string Group { get; set; }
        public DateTime HistoryTime { get; set; }
        public string Status { get; set; }
        public string TaskType { get; set; }
        public string TimeStamp { get; set; }
    }
}
