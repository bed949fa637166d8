/*
 * Maps one row of the MVDeviceInfo table, which holds device identity details stored for a report:
 * sensor and transmitter models, tags, serial number, revision, manufacturer and protocol.
 * ReportID is both this table's primary key and the link to an MVReport, so the mapping allows at
 * most one such row per report key. Every setter compares the new value with the old one, then
 * raises PropertyChanging, writes the field and raises PropertyChanged with the property name; it
 * does nothing when the value is unchanged. ReportID also throws once the report reference is
 * populated.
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
	[Table(Name = "MVDeviceInfo")]
	public class MVDeviceInfo : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private string _reportID;
		
		private string _longtag;

		private string _Manufacturer;

		private string _protocol;

		private string _sensorModel;

		private string _tag;

		private string _transmitterModel;

		private int _transmitterRevision;

		private string _transmitterSerialNumber;

		/// <summary>
		/// Backing reference to the owning report; its HasLoadedOrAssignedValue flag is the only
		/// state the ReportID setter checks besides the current key.
		/// </summary>
		private DbLinq.Data.Linq.EntityRef<MVReport> _MVReport;

		public MVDeviceInfo()
		{
		}

        [Column(Storage = "_reportID", Name = "ReportID", DbType = "nvarchar(100)", IsPrimaryKey = true, CanBeNull = false, AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
        public string ReportID
		{
			get
			{
				return this._reportID;
			}
			set
			{
                // Setting the same key is a no-op and never throws, even when the report reference
                // is populated; only a different value reaches the guard.
                if ((this._reportID != value))
                {
                    // Once a report is loaded or assigned through the reference, changing the key
                    // would leave it disagreeing with the held report, so the setter throws
                    // ForeignKeyReferenceAlreadyHasValueException before raising any event or
                    // touching the field.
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

        [Column(Storage = "_sensorModel", Name = "SensorModel", DbType = "nvarchar(50)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string SensorModel
		{
			get
			{
				return this._sensorModel;
			}
			set
			{
				if ((this._sensorModel != value))
				{
					this.SendPropertyChanging();
					this._sensorModel = value;
					this.SendPropertyChanged("SensorModel");
				}
			}
		}

        [Column(Storage = "_tag", Name = "Tag", DbType = "char(10)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string Tag
		{
			get
			{
				return this._tag;
			}
			set
			{
				if ((this._tag != value))
				{
					this.SendPropertyChanging();
					this._tag = value;
					this.SendPropertyChanged("Tag");
				}
			}
		}

        [Column(Storage = "_longtag", Name = "LongTag", DbType = "char(32)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string LongTag
		{
			get
			{
				return this._longtag;
			}
			set
			{
				if ((this._longtag != value))
				{
					this.SendPropertyChanging();
					this._longtag = value;
					this.SendPropertyChanged("LongTag");
				}
			}
		}

        [Column(Storage = "_transmitterModel", Name = "TransmitterModel", DbType = "char(20)", CanBeNull = false, AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string TransmitterModel
		{
			get
			{
				return this._transmitterModel;
			}
			set
			{
				if ((this._transmitterModel != value))
				{
					this.SendPropertyChanging();
					this._transmitterModel = value;
					this.SendPropertyChanged("TransmitterModel");
				}
			}
		}

        [Column(Storage = "_transmitterSerialNumber", Name = "TransmitterSerialNumber", DbType = "char(20)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public string TransmitterSerialNumber
		{
			get
			{
				return this._transmitterSerialNumber;
			}
			set
			{
				if ((this._transmitterSerialNumber != value))
				{
					this.SendPropertyChanging();
					this._transmitterSerialNumber = value;
					this.SendPropertyChanged("TransmitterSerialNumber");
				}
			}
		}

        /// <summary>
        /// TransmitterRevision is a non-nullable int, so a row built in code without setting it
        /// carries 0. Assigning 0 to a fresh object raises no events because it equals that
        /// default.
        /// </summary>
        [Column(Storage = "_transmitterRevision", Name = "TransmitterRevision", DbType = "INTEGER", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode()]
		public int TransmitterRevision
		{
			get
			{
				return this._transmitterRevision;
			}
			set
			{
				if ((this._transmitterRevision != value))
				{
					this.SendPropertyChanging();
					this._transmitterRevision = value;
					this.SendPropertyChanged("TransmitterRevision");
				}
			}
		}

		[Column(Storage = "_Manufacturer", Name = "Manufacturer", DbType = "nvarchar(100)", AutoSync = AutoSync.Never)]
		[DebuggerNonUserCode()]
		public string Manufacturer
		{
			get
			{
				return this._Manufacturer;
			}
			set
			{
				if ((this._Manufacturer != value))
				{
					this.SendPropertyChanging();
					this._Manufacturer = value;
					this.SendPropertyChanged("Manufacturer");
				}
			}
		}

		[Column(Storage = "_protocol", Name = "Protocol", DbType = "nvarchar(100)", AutoSync = AutoSync.Never)]
		[DebuggerNonUserCode()]
		public string Protocol
		{
			get
			{
				return this._protocol;
			}
			set
			{
				if ((this._protocol != value))
				{
					this.SendPropertyChanging();
					this._protocol = value;
					this.SendPropertyChanged("Protocol");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised before the field changes so a listener can capture the old value; it reuses the
		/// static argument object instead of allocating one per call.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Allocates new arguments on each call, carrying the property name passed by the setter,
		/// so listeners can tell which column changed.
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
