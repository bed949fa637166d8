/*
 * Maps one row of the MVTestInfo table, which holds descriptive test details for a report such as
 * company, owner, tester, test name, location and a short note. ReportID is the only primary key
 * and also ties the row to an MVReport through _MVReport. The mapping therefore allows one such
 * row per report key, and the key is frozen once that reference is populated. Every other setter
 * compares, raises PropertyChanging, stores the value and raises PropertyChanged, skipping all
 * three when the value is unchanged. The attributes use fully qualified global:: names, which mean
 * the same mapping as the short forms.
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
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "MVTestInfo")]
    public class MVTestInfo : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private string _company;
		
		private string _instrumentOwner;
		
		private string _note;
		
		private string _reportID;
		
		private string _telephone;
		
		private string _testedBy;
		
		private string _testName;
		
		private int _mvDeviceOutput;
		
		private string _location;
		
		private string _appService;
		
		/// <summary>
		/// Owning report reference; the ReportID setter reads its HasLoadedOrAssignedValue flag to
		/// decide whether the key may still change.
		/// </summary>
		private DbLinq.Data.Linq.EntityRef<MVReport> _MVReport;

		public MVTestInfo()
		{
		}

        /// <summary>
        /// Several columns here are char(20), a fixed-width database type. This class enforces no
        /// length, so a longer string is neither trimmed nor rejected before it is handed to the
        /// mapping.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_company", Name = "Company", DbType = "char(20)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string Company
		{
			get
			{
				return this._company;
			}
			set
			{
				if ((this._company != value))
				{
					this.SendPropertyChanging();
					this._company = value;
					this.SendPropertyChanged("Company");
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_instrumentOwner", Name = "InstrumentOwner", DbType = "char(20)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string InstrumentOwner
		{
			get
			{
				return this._instrumentOwner;
			}
			set
			{
				if ((this._instrumentOwner != value))
				{
					this.SendPropertyChanging();
					this._instrumentOwner = value;
					this.SendPropertyChanged("InstrumentOwner");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_note", Name = "Note", DbType = "nvarchar(50)", AutoSync = AutoSync.Never)]
		[DebuggerNonUserCode()]
		public string Note
		{
			get
			{
				return this._note;
			}
			set
			{
				if ((this._note != value))
				{
					this.SendPropertyChanging();
					this._note = value;
					this.SendPropertyChanged("Note");
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_reportID", Name = "ReportID", DbType = "nvarchar(100)", IsPrimaryKey = true, CanBeNull = false, AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
        public string ReportID
		{
			get
			{
				return this._reportID;
			}
			set
			{
                // Example: with the reference empty, changing ReportID from one key to another
                // raises both events. After a report is assigned, the same change throws, and the
                // old key is kept with no events raised.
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_telephone", Name = "Telephone", DbType = "char(20)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string Telephone
		{
			get
			{
				return this._telephone;
			}
			set
			{
				if ((this._telephone != value))
				{
					this.SendPropertyChanging();
					this._telephone = value;
					this.SendPropertyChanged("Telephone");
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_testedBy", Name = "TestedBy", DbType = "char(20)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string TestedBy
		{
			get
			{
				return this._testedBy;
			}
			set
			{
				if ((this._testedBy != value))
				{
					this.SendPropertyChanging();
					this._testedBy = value;
					this.SendPropertyChanged("TestedBy");
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_testName", Name = "TestName", DbType = "char(20)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string TestName
		{
			get
			{
				return this._testName;
			}
			set
			{
				if ((this._testName != value))
				{
					this.SendPropertyChanging();
					this._testName = value;
					this.SendPropertyChanged("TestName");
				}
			}
		}

        /// <summary>
        /// MVDeviceOutput is a non-nullable int, so it defaults to 0 and the mapping always has a
        /// number to write for it.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_mvDeviceOutput", Name = "MVDeviceOutput", DbType = "INTEGER", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public int MVDeviceOutput
		{
			get
			{
				return this._mvDeviceOutput;
			}
			set
			{
				if ((this._mvDeviceOutput != value))
				{
					this.SendPropertyChanging();
					this._mvDeviceOutput = value;
					this.SendPropertyChanged("MVDeviceOutput");
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_location", Name = "Location", DbType = "char(20)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string Location
		{
			get
			{
				return this._location;
			}
			set
			{
				if ((this._location != value))
				{
					this.SendPropertyChanging();
					this._location = value;
					this.SendPropertyChanged("Location");
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_appService", Name = "AppService", DbType = "char(20)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string AppService
		{
			get
			{
				return this._appService;
			}
			set
			{
				if ((this._appService != value))
				{
					this.SendPropertyChanging();
					this._appService = value;
					this.SendPropertyChanged("AppService");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised first so a listener can take a snapshot of the object before the write; it passes
		/// the same static arguments whichever setter called it.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Raised after the write with the name the setter passes in. That name must match the
		/// property name exactly for name-based listeners such as data bindings to react.
		/// </summary>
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
