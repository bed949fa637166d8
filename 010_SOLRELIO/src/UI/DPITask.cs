using System;
using SOLRELIO.Common;

namespace SOLRELIO.UI
{
    /// <summary>
    /// A long-running job of a data source (created by type name from the device configuration with
    /// (name, data source) and looked up by ID). The base runs nothing: Start and Stop only move
    /// the status; derived tasks do the work.
    /// </summary>
    public class DPITask
    {
        private string _Name = string.Empty;
        private string _ID = Guid.NewGuid().ToString();
        private int _Priority = 4;

        public DPITask(string name)
        {
            _Name = name;
            Status = DPITaskStatus.Pending;
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Unique ID, a new Guid string per task unless set.
        /// </summary>
        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public int Priority
        {
            get { return _Priority; }
            set { _Priority = value; }
        }

        public int Address { get; set; }

        public DPITaskStatus Status { get; set; }

        public virtual bool Start()
        {
            Status = DPITaskStatus.InProgress;
            return true;
        }

        public virtual bool Stop()
        {
            Status = DPITaskStatus.Stoped;
            return true;
        }

        /// <summary>
        /// The task's result data; none for the base.
        /// </summary>
        public virtual object GetData()
        {
            return null;
        }

        public virtual DPITaskStatus GetTaskStatus()
        {
            return Status;
        }
    }
}
