/*
 * Maps one row of the MVReport table, the report record that MVData, MVDeviceInfo and MVTestInfo
 * hold through their _MVReport references. Most columns are nullable value types or strings, so a
 * report built in code can leave timing, result and scheduling fields empty. Each setter compares
 * the incoming value with its backing field. Only when they differ does it raise PropertyChanging,
 * store the value and raise PropertyChanged with the column name. Unlike the dependent classes, no
 * setter here carries a foreign-key guard.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using DbLinq.Data.Linq;
using DbLinq.Vendor;

namespace DalraLor
{
	[Table(Name = "MVReport")]
	public class MVReport : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private string _cpHartUniqueID;
		
		private System.Nullable<System.DateTime> _dateTime;
		
		private string _id;
		
		private System.Nullable<bool> _isOffline;
		
		private System.Nullable<bool> _result;
		
		private System.Nullable<int> _runNumber;
		
		/// <summary>
		/// Starts as null on a new object; the mapping marks the column as database-generated.
		/// </summary>
		private System.Nullable<int> _rowid;
		
		private string _sensorSerialNumber;
		
		private System.Nullable<int> _sourceType;
		
		private string _AMSTag;
        private string _taskGroupName;
        private System.Nullable<System.DateTime> _nextScheduledTime;

        private System.Nullable<int> _reportFormat;

		public MVReport()
		{
		}

        /// <summary>
        /// ROWID and ID both carry IsPrimaryKey, so the mapping treats the pair together as the
        /// row's key rather than either one alone.
        /// </summary>
        [Column(Storage = "_rowid", Name = "ROWID", DbType = "INTEGER", IsPrimaryKey = true, IsDbGenerated = true, CanBeNull = false, AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public System.Nullable<int> ROWID
		{
			get
			{
				return this._rowid;
			}
			set
			{
				// This is a lifted comparison on Nullable<int>. Null to null counts as equal and
				// raises nothing, while null to 5 or 5 to null counts as a change and raises both
				// events.
				if ((this._rowid != value))
				{
					this.SendPropertyChanging();
					this._rowid = value;
					this.SendPropertyChanged("ROWID");
				}
			}
		}

        [Column(Storage = "_cpHartUniqueID", Name = "CPHartUniqueID", DbType = "nvarchar(50)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string CPHartUniqueID
		{
			get
			{
				return this._cpHartUniqueID;
			}
			set
			{
				if ((this._cpHartUniqueID != value))
				{
					this.SendPropertyChanging();
					this._cpHartUniqueID = value;
					this.SendPropertyChanged("CPHartUniqueID");
				}
			}
		}

        [Column(Storage = "_dateTime", Name = "DateTime", DbType = "datetime", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public System.Nullable<System.DateTime> DateTime
		{
			get
			{
				return this._dateTime;
			}
			set
			{
				// Nullable<DateTime> comparison is exact to the tick, so assigning a time that
				// differs only in milliseconds still counts as a change.
				if ((this._dateTime != value))
				{
					this.SendPropertyChanging();
					this._dateTime = value;
					this.SendPropertyChanged("DateTime");
				}
			}
		}

        /// <summary>
        /// ID is a string key with no CanBeNull restriction, and its setter has no guard, so it can
        /// be changed at any time. The lock against key changes lives in the classes that hold an
        /// EntityRef to this type.
        /// </summary>
        [Column(Storage = "_id", Name = "ID", DbType = "nvarchar(100)", IsPrimaryKey = true, AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
        public string ID
		{
			get
			{
				return this._id;
			}
			set
			{
				if ((this._id != value))
				{
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("ID");
				}
			}
		}

        [Column(Storage = "_isOffline", Name = "IsOffline", DbType = "bit", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
        public System.Nullable<bool> IsOffline
		{
			get
			{
				return this._isOffline;
			}
			set
			{
				// This is a tri-state flag. Null, false and true are three distinct values, and
				// moving between any two of them raises both events.
				if ((this._isOffline != value))
				{
					this.SendPropertyChanging();
					this._isOffline = value;
					this.SendPropertyChanged("IsOffline");
				}
			}
		}

        /// <summary>
        /// Result is tri-state like IsOffline, so an unset result (null) stays distinct from a
        /// stored false.
        /// </summary>
        [Column(Storage = "_result", Name = "Result", DbType = "bit", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
        public System.Nullable<bool> Result
		{
			get
			{
				return this._result;
			}
			set
			{
				if ((this._result != value))
				{
					this.SendPropertyChanging();
					this._result = value;
					this.SendPropertyChanged("Result");
				}
			}
		}

        [Column(Storage = "_runNumber", Name = "RunNumber", DbType = "INTEGER", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
        public System.Nullable<int> RunNumber
		{
			get
			{
				return this._runNumber;
			}
			set
			{
				if ((this._runNumber != value))
				{
					this.SendPropertyChanging();
					this._runNumber = value;
					this.SendPropertyChanged("RunNumber");
				}
			}
		}

        [Column(Storage = "_sensorSerialNumber", Name = "SensorSerialNumber", DbType = "nvarchar(50)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string SensorSerialNumber
		{
			get
			{
				return this._sensorSerialNumber;
			}
			set
			{
				if ((this._sensorSerialNumber != value))
				{
					this.SendPropertyChanging();
					this._sensorSerialNumber = value;
					this.SendPropertyChanged("SensorSerialNumber");
				}
			}
		}

        /// <summary>
        /// SourceType is a nullable integer with no constants or validation here; any int or null
        /// is accepted.
        /// </summary>
        [Column(Storage = "_sourceType", Name = "SourceType", DbType = "integer", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
        public System.Nullable<int> SourceType
		{
			get
			{
				return this._sourceType;
			}
			set
			{
				if ((this._sourceType != value))
				{
					this.SendPropertyChanging();
					this._sourceType = value;
					this.SendPropertyChanged("SourceType");
				}
			}
		}

        [Column(Storage = "_taskGroupName", Name = "TaskGroupName", DbType = "nvarchar(100)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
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
                    this.SendPropertyChanging();
                    this._taskGroupName = value;
                    this.SendPropertyChanged("TaskGroupName");
                }
            }
        }

		[Column(Storage = "_AMSTag", Name = "AMSTag", DbType = "nvarchar(100)", AutoSync = AutoSync.Never)]
		[DebuggerNonUserCode()]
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
					this.SendPropertyChanging();
					this._AMSTag = value;
					this.SendPropertyChanged("AMSTag");
				}
			}
		}

        [Column(Storage = "_nextScheduledTime", Name = "NextScheduledTime", DbType = "datetime", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
        public System.Nullable<System.DateTime> NextScheduledTime
        {
            get
            {
                return this._nextScheduledTime;
            }
            set
            {
                if ((this._nextScheduledTime != value))
                {
                    this.SendPropertyChanging();
                    this._nextScheduledTime = value;
                    this.SendPropertyChanged("NextScheduledTime");
                }
            }
        }

        /// <summary>
        /// ReportFormat is stored as a plain nullable integer; this class gives no meaning to
        /// particular numbers.
        /// </summary>
        [Column(Storage = "_reportFormat", Name = "ReportFormat", DbType = "INTEGER", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
        public System.Nullable<int> ReportFormat
        {
            get
            {
                return this._reportFormat;
            }
            set
            {
                if ((this._reportFormat != value))
                {
                    this.SendPropertyChanging();
                    this._reportFormat = value;
                    this.SendPropertyChanged("ReportFormat");
                }
            }
        }

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Called before the field is written, so a listener still sees the old value when it
		/// handles the event.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// One static argument object is shared by every instance and every changing notification,
		/// so raising PropertyChanging allocates nothing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs("");
	}
}
