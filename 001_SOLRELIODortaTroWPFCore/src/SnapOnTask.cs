/*
 * Abstract base for runnable tasks. Subclasses supply Start, Stop, Pause and Resume, each
 * returning success as a Boolean, and they set the protected status field that TaskStatus exposes
 * read-only.
 */
using System;
using System.Threading.Tasks;
using SOLRELIO.Common;

namespace SOLRELIO.DortaTro.WPFCore
{
    public abstract class SnapOnTask : IDortaTroTask
    {
        protected DPITaskStatus _TaskStatus;

        public abstract Boolean Start();
        public abstract Boolean Stop();
        public abstract Boolean Pause();
        public abstract Boolean Resume();

        public IDortaTroTaskDefinition TaskDefinition { get; set; }
        public DPITaskStatus TaskStatus { get { return _TaskStatus; } }

        public Boolean Inprogress { get; set; }
        public String Name { get; set; }
        public String ID { get; set; }
        public Int32 ErrorCode { get; set; }
        public Boolean Enabled { get; set; }
        public TriggerItem Trigger { get; set; }
        /// <summary>
        /// Reads through Trigger, so it throws when Trigger or its inner Trigger is null.
        /// </summary>
        public DateTime TriggerTime { get { return Trigger.Trigger.TriggerTime; } }
    }
}
