/*
 * Maps one row of the MVData table to an object that reports its own edits. Each column property
 * writes its backing field only when the new value differs, raising PropertyChanging before the
 * write and PropertyChanged after it, so a change-tracking data context can record the old state
 * first. ReportID links the row to an MVReport through the _MVReport reference and cannot be
 * rewritten once that reference holds a report. The two Send helpers are where the events are
 * raised for every property.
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
	[Table(Name = "MVData")]
	public class MVData : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private int _id;
		
		private string _name;
		
		private string _reportID;
		
		private string _value;

		/// <summary>
		/// Holds the associated report; while it has a loaded or assigned value, the ReportID
		/// setter refuses changes so the key and the reference cannot disagree.
		/// </summary>
		private DbLinq.Data.Linq.EntityRef<MVReport> _MVReport;

		public MVData()
		{
		}

        /// <summary>
        /// ID is generated by the database on insert, and as the only key column it places no limit
        /// on how many rows share a ReportID.
        /// </summary>
        [Column(Storage = "_id", Name = "ID", DbType = "integer", IsPrimaryKey = true, IsDbGenerated = true, CanBeNull = false, AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public int ID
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

        [Column(Storage = "_name", Name = "Name", DbType = "nvarchar(50)", CanBeNull = false, AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				if ((this._name != value))
				{
					this.SendPropertyChanging();
					this._name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}

        [Column(Storage = "_reportID", Name = "ReportID", DbType = "nvarchar(100)", CanBeNull = false, AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
        public string ReportID
		{
			get
			{
				return this._reportID;
			}
			set
			{
                if ((this._reportID != value))
                {
                    if (this._MVReport.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._reportID = value;
                    this.SendPropertyChanged("ReportID");
                }
			}
		}

        /// <summary>
        /// Unlike Name and ReportID, Value omits CanBeNull = false, so the mapping accepts a null
        /// string here.
        /// </summary>
        [Column(Storage = "_value", Name = "Value", DbType = "nvarchar(50)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string Value
		{
			get
			{
				return this._value;
			}
			set
			{
				if ((this._value != value))
				{
					this.SendPropertyChanging();
					this._value = value;
					this.SendPropertyChanged("Value");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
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

		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs("");
	}
}
