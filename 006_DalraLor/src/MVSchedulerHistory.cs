/*
 * Maps one row of the MVSchedulerHistory table for LINQ to SQL and reports every change to its
 * column values. Each property setter compares the new value with the stored one. Only when they
 * differ does it raise PropertyChanging, write the backing field named in its Column attribute,
 * and then raise PropertyChanged with the property name. Setting the same value again raises no
 * events. The two protected Send methods are the single place the events are fired, so subclasses
 * can override them.
 */
namespace DalraLor
{
    using System;
    using System.ComponentModel;
    using System.Data.Linq.Mapping;
    using System.Diagnostics;


    [Table(Name = "MVSchedulerHistory")]
    public class MVSchedulerHistory : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private string _taskID;

        private string _AMSTag;

        private string _taskGroupName;

        private System.Nullable<int> _taskStatusCode;

        private System.Nullable<int> _reasonCode;

        private System.Nullable<System.DateTime> _taskRunTime;
        
        private int _id;
                
        /// <summary>
        /// Subscribers are attached from outside; with no subscribers, both Send methods do
        /// nothing.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// TaskID and ID are both marked as primary key, so the row is identified by the pair.
        /// CanBeNull = false means this column must hold a value.
        /// </summary>
        [Column(Storage = "_taskID", Name = "TaskID", DbType = "nvarchar(100)", IsPrimaryKey = true, AutoSync = AutoSync.Never, CanBeNull = false)]
        [DebuggerNonUserCode]
        public string TaskID
        {
            get
            {
                return this._taskID;
            }
            set
            {
                // String != compares contents, so assigning an equal string built elsewhere raises
                // no events.
                if ((this._taskID != value))
                {
                    // Changing fires before the field is written, so a listener such as a
                    // DataContext tracking changes can still read the old value.
                    SendPropertyChanging();
                    this._taskID = value;
                    SendPropertyChanged("TaskID");
                }
            }
        }

        [Column(Storage = "_AMSTag", Name = "AMSTag", DbType = "nvarchar(100)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public string AMSTag
        {
            get
            {
                return this._AMSTag;
            }
            set
            {
                if ((this._AMSTag != value))
                {
                    SendPropertyChanging();
                    this._AMSTag = value;
                    SendPropertyChanged("AMSTag");
                }
            }
        }

        [Column(Storage = "_taskGroupName", Name = "TaskGroupName", DbType = "nvarchar(100)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public string TaskGroupName
        {
            get
            {
                return this._taskGroupName;
            }
            set
            {
                if ((this._taskGroupName != value))
                {
                    SendPropertyChanging();
                    this._taskGroupName = value;
                    SendPropertyChanged("TaskGroupName");
                }
            }
        }

        [Column(Storage = "_taskStatusCode", Name = "TaskStatusCode", DbType = "INTEGER", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public System.Nullable<int> TaskStatusCode
        {
            get
            {
                return this._taskStatusCode;
            }
            set
            {
                // The lifted != on nullable ints treats null and null as equal, while null and 5
                // count as a change.
                if ((this._taskStatusCode != value))
                {
                    SendPropertyChanging();
                    this._taskStatusCode = value;
                    SendPropertyChanged("TaskStatusCode");
                }
            }
        }

        [Column(Storage = "_reasonCode", Name = "ReasonCode", DbType = "INTEGER", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public System.Nullable<int> ReasonCode
        {
            get
            {
                return this._reasonCode;
            }
            set
            {
                if ((this._reasonCode != value))
                {
                    SendPropertyChanging();
                    this._reasonCode = value;
                    SendPropertyChanged("ReasonCode");
                }
            }
        }

        [Column(Storage = "_taskRunTime", Name = "TaskRunTime", DbType = "datetime", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public System.Nullable<System.DateTime> TaskRunTime
        {
            get
            {
                return this._taskRunTime;
            }
            set
            {
                // Nullable Equals gives the same result as the lifted != used above: two nulls are
                // equal, and null against a date is a change.
                if ((this._taskRunTime.Equals(value) == false))
                {
                    SendPropertyChanging();
                    this._taskRunTime = value;
                    SendPropertyChanged("TaskRunTime");
                }
            }
        }

        /// <summary>
        /// IsDbGenerated marks ID as filled in by the database. With AutoSync.Never, LINQ to SQL
        /// does not copy the generated value back into this object after an insert.
        /// </summary>
        [Column(Storage = "_id", Name = "ID", DbType = "integer", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.Never, CanBeNull = false)]
        [DebuggerNonUserCode]
        public int ID
        {
            get
            {
                return this._id;
            }
            set
            {
                if (this._id != value)
                {
                    this.SendPropertyChanging();
                    this._id = value;
                    this.SendPropertyChanged("ID");
                }
            }
        }
        
        /// <summary>
        /// Passes one shared static args object whose property name is empty, so no particular
        /// property is named and nothing is allocated per change.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// Unlike the changing event, this creates a new args object carrying the property name for
        /// each change.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
