/*
 * Reads meter verification run results and live data sets from a device and stores them as
 * name/value MVData records under a report ID, through the MeterVerificationContext. The
 * constructor captures the device, its identity, the online-MV flag and the stored maximum run
 * number. SyncData, SyncGen5Data and SyncGen5DataModbusOvrHARTVars each read a variable group,
 * turn it into an MVData list, and check for an existing report with the same run number and start
 * time; they store the items only when no such report exists. GetOnLineGen5DeviceData sets the
 * shared _FCFVTimeInitiated field, which the Gen5 callers and GetSyncTime() read afterwards. The
 * remaining methods write the datalog index, store per-index data sets for an existing report, or
 * return a raw live read, with waits and variable groups chosen by device type code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SOLRELIO.Network;
using SOLRELIO.Data;
using SOLRELIO.DortaTro;
using SOLRELIO.Client;
using DPI.Localization;
using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace DalraLor
{
    /// <summary>
    /// MVHistoryData class to save MVHistoryDataLog. log to DB.
    /// </summary>
    public class MVHistoryDataLog
    {
        /// <summary>
        /// Fixed en-US culture used by AddDataItem, AddMVData and the sync conversion loops, so
        /// stored numbers get the same text form whatever the machine's culture is.
        /// </summary>
        private CultureInfo Info = new CultureInfo("en-US");
        /// <summary>
        /// Set from report.RunNumber by each sync method. A value of 0 means no run was read, and
        /// the sync methods then store nothing.
        /// </summary>
        public int RunNumber = 0;
        public string CPHartDeviceID;
        public string SensorSerialNo;
        private bool IsOnlineMV = false;
        /// <summary>
        /// Result of the last duplicate check. It is not reset when RunNumber is 0, so after such a
        /// call it still holds the value from an earlier sync.
        /// </summary>
        public bool IsReportExists = false;

        /// <summary>
        /// Loaded once in the constructor. It stays 0 if the database lookup throws.
        /// </summary>
        public int OnlineMaxRunNumber = 0;

        private SnapOnDevice _Device;
        private IResourceProvider ResourceProvider;
        private AMSDeviceIdentity _Identity;
        /// <summary>
        /// When true, the data reads call _Device.Read; otherwise they call MsgRead. SyncLiveData
        /// ignores this flag and always uses MsgRead.
        /// </summary>
        private bool _LoadfromScheduler = false;
        MeterVerificationContext MeterVerificationContext;

        /// <summary>
        /// Set at the start of SyncData and SyncGen5Data from the IsMCSupported feature.
        /// GetOnLineDeviceData uses it to decide on the multi-coefficient items, and
        /// AddAdditionalDeviceSpecificDetailsToDB stores it as "1" or "0".
        /// </summary>
        private bool _isCurrentDeviceMCSupported = false;
        /// <summary>
        /// Start-time seconds from the last Gen5 read, written only by GetOnLineGen5DeviceData. The
        /// legacy path in SyncData does not update it, so GetSyncTime() there sees whatever an
        /// earlier Gen5 read left, or 0, which yields the current time.
        /// </summary>
        private int _FCFVTimeInitiated = 0;

        public MVHistoryDataLog(MeterVerificationContext mvContext, IDevice device, bool LoadfromScheduler)
        {
            MeterVerificationContext = mvContext;
            _LoadfromScheduler = LoadfromScheduler;

            // Both casts use 'as'. A device that is not a SnapOnDevice leaves _Device null, and
            // the IsFeatureEnabled call below then throws, so callers must pass a SnapOnDevice
            // whose identity is an AMSDeviceIdentity.
            _Device = device as SnapOnDevice;
            _Identity = device.Identity as AMSDeviceIdentity;

            IsOnlineMV = _Device.IsFeatureEnabled("IsOnlineMV");

            ResourceProvider = device.ResourceProvider;

            CPHartDeviceID = _Identity.DeviceID;
            SensorSerialNo = _Identity.SensorSerialNumber;

            try
            {
                // A failed lookup is only logged, so construction always completes and
                // OnlineMaxRunNumber keeps its default of 0.
                this.OnlineMaxRunNumber = this.MeterVerificationContext.GetOnlineMaxRunNumber(CPHartDeviceID,
                    SensorSerialNo, _Identity.DeviceTypeCode);
            }
            catch (Exception ex)
            {
                DPI.Log.Error("MVHistoryDataLog->MVHistoryDataLog: Exception occured while reading OnlineMaxRunNumber from database. " + ex);
            }
        }

        #region SetDataLogIndex
        /// <summary>
        /// When click Sync button, call this function.
        /// </summary>
        public StatusCode SetDataLogIndex(int index)
        {
            DPI.Log.Debug("MVHistoryDataLog->SetDataLogIndex: Index = " + index);
            // Starts as Bad, so an exception during the write makes the method return Bad.
            StatusCode setIndex = StatusCode.Bad;

            try
            {
                setIndex = _Device.MsgWrite("FCFVDatalog_Index", index);
            }
            catch (Exception ex)
            {
                DPI.Log.Error("MVHistoryDataLog->SetDataLogIndex: Exception occured setting index. " + ex);
            }

            return setIndex;
        }
        #endregion

        #region SetDataLogIndexModbus
        public StatusCode SetDataLogIndexModbus(int index)
        {
            DPI.Log.Debug("MVHistoryDataLog->SetDataLogIndexModbus: Index = " + index);
            // Unlike SetDataLogIndex, this starts as Good, so an exception during the Modbus write
            // still returns Good. Callers cannot tell a thrown write from a successful one.
            StatusCode setIndex = StatusCode.Good;

            try
            {
                setIndex = _Device.MsgWrite("FCFVDatalog_Index_Modbus", index);
            }
            catch (Exception ex)
            {
                DPI.Log.Error("MVHistoryDataLog->SetDataLogIndexModbus: Exception occured setting index. " + ex);
            }

            return setIndex;
        }
        #endregion

        public StatusCode SetDataLogLegacyIndexModbus(int index)
        {
            DPI.Log.Debug("MVHistoryDataLog->SetDataLogLegacyIndexModbus: Index = " + index);
            // Same pattern as the Modbus index write, but for the legacy index variable. The
            // default is Good, and the error log text reuses the SetDataLogIndexModbus name.
            StatusCode setIndex = StatusCode.Good;

            try
            {
                setIndex = _Device.MsgWrite("FCFVDatalog_Legacy_Index_Modbus", index);
            }
            catch (Exception ex)
            {
                DPI.Log.Error("MVHistoryDataLog->SetDataLogIndexModbus: Exception occured setting index. " + ex);
            }

            return setIndex;
        }

        /// <summary>
        /// read the reports from DB, compare CP/sensor SN, run Number and initiated time.
        /// </summary>
        public bool IsReprotExitst(string strCPHartDeviceID, string strSensorSerialNo,
            int runNumber, long initiateTime)
        {
            // Loads every stored report for this controller ID, sensor serial number and device
            // type. The time values are then matched to these reports by ReportID.
            List<MVReport> reports = this.MeterVerificationContext.GetCollection(strCPHartDeviceID, strSensorSerialNo, _Identity.DeviceTypeCode);

            // Fetches the start-time items of all reports in one call rather than one query per
            // report.
            List<MVData> dataList = this.MeterVerificationContext.GetMVDataListForName("FCFVDatalog_TimeInitiated");

            foreach (MVReport mvReport in reports)
            {
                MVData data = null;
                if (dataList != null && dataList.Count > 0)
                {
                    // If a report has more than one start-time item, only the first one found is
                    // compared.
                    data = dataList.Where(I => I.ReportID == mvReport.ID).FirstOrDefault();
                }

                // The match is done on text, so it works only because the sync paths store the
                // start time as a plain integer string. For example, initiateTime 1600000000
                // matches the stored "1600000000". Both the time and the run number must match;
                // the same run number with a different start time counts as a new report.
                if (data != null && data.Value == Convert.ToString(initiateTime))
                {
                    if (mvReport.RunNumber == runNumber)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Convert unix time to date time
        /// </summary>
        /// <param name="unixTime">
        /// Represents number of seconds elapsed since jan1,1970 00:00:00
        /// </param>
        internal DateTime FromUnixTime(Int64 unixTime)
        {
            // The result has Kind Utc. For example, 86400 gives midnight one day after the epoch.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddSeconds(unixTime);
        }

        /// <summary>
        /// Convert date time to unix time
        /// </summary>
        internal Int64 ToUnixTime(DateTime date)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // DateTime subtraction ignores Kind, so the seconds count reflects the clock reading
            // of date as given. Convert.ToInt64 rounds fractional seconds to the nearest whole
            // second.
            return Convert.ToInt64((date - epoch).TotalSeconds);
        }

        #region SyncModbusGen5OvrHARTVars
        public MVReport SyncGen5DataModbusOvrHARTVars(MVReport report)
        {
            DPI.Log.Debug("MVHistoryDataLog->SyncGen5DataModbusOvrHARTVars: entry");

            // Same flow as SyncGen5Data, but it reads the Modbus-over-HART group and fills the
            // report passed in, keeping that report's ID. It also does not add the device-specific
            // detail items.
            ItemCollection itemsReadCollectionPART1 = _Device.GetItemCollectionFromGroup("MV_5700Analog_SyncVars_ModbusOvrHARTVars");

            if (itemsReadCollectionPART1 != null)
            {
                try
                {
                    // This read fills report.RunNumber and report.Result and updates
                    // _FCFVTimeInitiated. The next two lines depend on those values.
                    List<MVData> newMVDataCollection = GetOnLineGen5DeviceData(itemsReadCollectionPART1, ref report);

                    RunNumber = Convert.ToInt32(report.RunNumber);

                    // A start time of 0 gives the epoch itself as the report time.
                    report.DateTime = this.FromUnixTime(_FCFVTimeInitiated);

                    if (RunNumber != 0)
                    {
                        // The list stores the time as an Int32 string. A negative value fails
                        // UInt32.TryParse and leaves 0, which then never matches a stored report.
                        uint FCFVDatalog_TimeInitiated = 0;
                        foreach (MVData item in newMVDataCollection)
                        {
                            if (item.Name == "FCFVDatalog_TimeInitiated")
                            {
                                UInt32.TryParse(item.Value, out FCFVDatalog_TimeInitiated);
                                break;
                            }
                        }

                        IsReportExists = IsReprotExitst(CPHartDeviceID, SensorSerialNo, RunNumber, FCFVDatalog_TimeInitiated);

                        if (!IsReportExists)
                        {
                            // Identity fields are filled only for a new report. When a duplicate
                            // is found, the returned report keeps just the values read from the
                            // device.
                            report.SourceType = 0;
                            report.CPHartUniqueID = CPHartDeviceID;
                            report.SensorSerialNumber = SensorSerialNo;

                            foreach (MVData item in newMVDataCollection)
                            {
                                item.ReportID = report.ID;

                                VariableDefinition V = _Device.GetVariableDefinition(item.Name);
                                if (V != null)
                                {
                                    object targetValue;
                                    // The raw text is converted to the variable's native type and
                                    // back to an en-US string. This gives the stored value the
                                    // same form as values stored through AddMVData.
                                    SystemLanguageConvertor.ConvertValueToNativeType(V.DataType, item.Value, out targetValue);
                                    item.Value = Convert.ToString(targetValue, Info);

                                    if (item.Name == "FCFVDatalog_SensorType")
                                    {
                                        // Replaces the numeric sensor code with its localized
                                        // enumeration label. An unknown code becomes an empty
                                        // string.
                                        item.Value = GetEnumStringForCode("SensorModelEnumeration", item.Value);
                                    }
                                }
                                else
                                {
                                    // Variables without a definition keep their text as read.
                                    item.Value = item.Value == null ? null : Convert.ToString(item.Value);
                                }

                                //Add to db
                                this.MeterVerificationContext.AddMVData(item);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception partway through the loop leaves the items already added in the
                    // database. The report is still returned.
                    DPI.Log.Error("MVHistoryDataLog->SyncGen5DataModbusOvrHARTVars: Exception occurred. " + ex);
                }
            }

            DPI.Log.Debug("MVHistoryDataLog->SyncGen5DataModbusOvrHARTVars: exit");
            return report;
        }
        #endregion SyncGen5DataModbusOvrHARTVars

        /// <summary>
        /// Returns the string of the enum name for given enum code. 
        /// </summary>
        private string GetEnumStringForCode(string groupName, string code)
        {
            // Looks up the enumeration by group name in the device configuration, finds the item
            // whose value matches the code text, and localizes its label. A missing group or item
            // gives an empty string.
            EnumerationDefinition groups = _Device.FDADeviceConfiguration.GetEnumeration(groupName) as EnumerationDefinition;

            if (groups != null)
            {
                EnumItemDefinition item = groups.GetItemMatchingValue(code);

                if (item != null)
                {
                    return ResourceProvider.GetString(item.Label);
                }
            }

            return string.Empty;
        }

        #region SyncData
        public MVReport SyncData()
        {
            DPI.Log.Debug("MVHistoryDataLog->SyncData: entry");
            
            // Refreshed on every sync, because GetOnLineDeviceData and the detail items read this
            // flag.
            _isCurrentDeviceMCSupported = _Device.IsFeatureEnabled("IsMCSupported");
            MVReport report = new MVReport();
            // Each call makes a new report ID, so a duplicate check is the only thing that stops a
            // second copy of the same run from being stored.
            report.ID = Guid.NewGuid().ToString();

            ItemCollection itemsReadCollection = null;

            // These five type codes use the Gen5 variable group and parser; any other code uses
            // the legacy group.
            if (_Device.Identity.DeviceTypeCode == 8006 || _Device.Identity.DeviceTypeCode == 8007 || _Device.Identity.DeviceTypeCode == 22272 || _Device.Identity.DeviceTypeCode == 8011 || _Device.Identity.DeviceTypeCode == 8012)
            {
                itemsReadCollection = _Device.GetItemCollectionFromGroup("MV_5700Analog_SyncVars");
            }
            else
            {
                itemsReadCollection = _Device.GetItemCollectionFromGroup("MVSyncVars");
            }

            if (itemsReadCollection != null)
            {
                try
                {
                    List<MVData> newMVDataCollection = null;

                    if (_Device.Identity.DeviceTypeCode == 8006 || _Device.Identity.DeviceTypeCode == 8007 || _Device.Identity.DeviceTypeCode == 22272 || _Device.Identity.DeviceTypeCode == 8011 || _Device.Identity.DeviceTypeCode == 8012)
                    {
                        newMVDataCollection = GetOnLineGen5DeviceData(itemsReadCollection, ref report);
                    }
                    else
                    {
                        newMVDataCollection = GetOnLineDeviceData(itemsReadCollection, ref report);
                        // The legacy parser does not set _FCFVTimeInitiated, so this estimate uses
                        // the field as left by an earlier call. It is replaced below when a
                        // nonzero run number is read.
                        report.DateTime = GetSyncTime();
                    }

                    RunNumber = Convert.ToInt32(report.RunNumber);                    

                    if (RunNumber != 0)
                    {
                        uint FCFVDatalog_TimeInitiated = 0;
                        // This loop has no break, so the last start-time item wins. It also resets
                        // report.DateTime in both branches; for example, a start time of 0 gives
                        // the current time.
                        foreach (MVData item in newMVDataCollection)
                        {
                            // A null item is skipped here and in the storing loop below.
                            if (item != null && item.Name == "FCFVDatalog_TimeInitiated")
                            {       
                                UInt32.TryParse(item.Value, out FCFVDatalog_TimeInitiated);
                                report.DateTime = GetSyncTime(FCFVDatalog_TimeInitiated);
                            }
                        }

                        
                        IsReportExists = IsReprotExitst(CPHartDeviceID, SensorSerialNo, RunNumber, FCFVDatalog_TimeInitiated);

                        if (!IsReportExists)
                        {
                            report.SourceType = 0;
                            report.CPHartUniqueID = CPHartDeviceID;
                            report.SensorSerialNumber = SensorSerialNo;

                            foreach (MVData item in newMVDataCollection)
                            {
                                if (item != null)
                                {
                                    item.ReportID = report.ID;

                                    VariableDefinition V = _Device.GetVariableDefinition(item.Name);
                                    if (V != null)
                                    {
                                        object targetValue;
                                        SystemLanguageConvertor.ConvertValueToNativeType(V.DataType, item.Value, out targetValue);
                                        item.Value = Convert.ToString(targetValue, Info);
                                    }
                                    else
                                    {
                                        item.Value = item.Value == null ? null : Convert.ToString(item.Value);
                                    }

                                    //Add to db
                                    this.MeterVerificationContext.AddMVData(item);
                                }
                            }
                            // Always passes true here, so SensorType_Str16 is added even for the
                            // Gen5 type codes. GetOnLineDeviceData already listed DeviceTypeCode
                            // and SnapOnVersion (and MC_Support when supported), so those names
                            // are stored a second time under the same report ID.
                            AddAdditionalDeviceSpecificDetailsToDB(report.ID, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DPI.Log.Error("MVHistoryDataLog->SyncData: Exception occurred. " + ex);
                }
            }

            DPI.Log.Debug("MVHistoryDataLog->SyncData: exit");
            return report;
        }
        #endregion SyncData

        #region AddAdditionalDeviceSpecificDetailsToDB
        /// <summary>
        /// Adds identity, firmware and attached-core details as extra MVData rows for the report.
        /// Each AddDataItem call writes one row at once.
        /// </summary>
        private void AddAdditionalDeviceSpecificDetailsToDB(string reportID, bool isItForLegacy)
        {
            //Device Code
            AddDataItem(reportID, "DeviceTypeCode", _Identity.DeviceTypeCode);

            //MVStartType
            AddMVStartTypeCode(reportID);
            
            //TransmitterModel
            AddDataItem(reportID, "TransmitterModel", _Identity.DeviceModel);

            //TransmitterSoftwareRevision
            AddDataItem(reportID, "TransmitterSoftwareRevision", _Device.ReadValue<string>("TransmitterSoftwareRevision"));

            //Attached ECP Type
            AddDataItem(reportID, "AttachedCore", ResourceProvider.GetString(FindAttachedECPType()));
            
            //Attached ECP SoftwareRevision
            if (_Device.Identity.DeviceTypeCode == 8011)
            {
                // For type 8011 the revision is read as an integer in hundredths and shown with
                // one decimal. For example, "150" becomes 1.5 and is formatted as "1.5".
                // Non-numeric text throws, and the calling sync method catches it.
                string attachedCoreVersion = string.Format("{0:0.0}", (Convert.ToDouble(_Device.ReadValue<string>("AttachedCoreSoftwareRevision"))) / 100);
                AddDataItem(reportID, "AttachedCoreSoftwareRevision", attachedCoreVersion);
            }
            else
            {
                AddDataItem(reportID, "AttachedCoreSoftwareRevision", _Device.ReadValue<string>("AttachedCoreSoftwareRevision"));
            }

            //Sensor Type
            if (isItForLegacy)
            {
                // Legacy reports also get the 16-character sensor type string.
                AddDataItem(reportID, "SensorType_Str16", _Device.ReadValue<string>("SensorType_Str16"));
            }

            AddDataItem(reportID, "SnapOnVersion", ResourceProvider.GetString("SnapOnVersionInfo"));
            // Stored as "1" or "0" from the flag set at the start of the sync.
            AddDataItem(reportID, "MC_Support", _isCurrentDeviceMCSupported ? "1" : "0");
        }
        #endregion AddAdditionalDeviceSpecificDetailsToDB

        #region SyncGen5Data
        public MVReport SyncGen5Data()
        {
            DPI.Log.Debug("MVHistoryDataLog->SyncGen5Data: entry");

            _isCurrentDeviceMCSupported = _Device.IsFeatureEnabled("IsMCSupported");

            MVReport report = new MVReport();
            report.ID = Guid.NewGuid().ToString();

            // Always reads the Gen5 group, without checking the device type code.
            ItemCollection itemsReadCollection = _Device.GetItemCollectionFromGroup("MV_5700Analog_SyncVars");            

            if (itemsReadCollection != null)
            {
                try
                {
                    // Fills RunNumber, Result and _FCFVTimeInitiated on the report before its time
                    // is set on the next lines.
                    List<MVData> newMVDataCollection = GetOnLineGen5DeviceData(itemsReadCollection, ref report);

                    RunNumber = Convert.ToInt32(report.RunNumber);

                    report.DateTime = this.FromUnixTime(_FCFVTimeInitiated);

                    if (RunNumber != 0)
                    {
                        uint FCFVDatalog_TimeInitiated = 0;
                        foreach (MVData item in newMVDataCollection)
                        {
                            // Unlike SyncData, this stops at the first start-time item and does
                            // not check for null items.
                            if (item.Name == "FCFVDatalog_TimeInitiated")
                            {
                                UInt32.TryParse(item.Value, out FCFVDatalog_TimeInitiated);
                                break;
                            }
                        }

                        IsReportExists = IsReprotExitst(CPHartDeviceID, SensorSerialNo, RunNumber, FCFVDatalog_TimeInitiated);

                        if (!IsReportExists)
                        {
                            report.SourceType = 0;
                            report.CPHartUniqueID = CPHartDeviceID;
                            report.SensorSerialNumber = SensorSerialNo;

                            foreach (MVData item in newMVDataCollection)
                            {
                                item.ReportID = report.ID;

                                VariableDefinition V = _Device.GetVariableDefinition(item.Name);
                                if (V != null)
                                {
                                    object targetValue;
                                    SystemLanguageConvertor.ConvertValueToNativeType(V.DataType, item.Value, out targetValue);
                                    item.Value = Convert.ToString(targetValue, Info);

                                    if (item.Name == "FCFVDatalog_SensorType")
                                    {
                                        item.Value = GetEnumStringForCode("SensorModelEnumeration", item.Value);
                                    }
                                }
                                else
                                {
                                    item.Value = item.Value == null ? null : Convert.ToString(item.Value);
                                }

                                //Add to db
                                this.MeterVerificationContext.AddMVData(item);
                            }
                            // Passes false, so SensorType_Str16 is not stored for reports made
                            // here.
                            AddAdditionalDeviceSpecificDetailsToDB(report.ID, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DPI.Log.Error("MVHistoryDataLog->SyncGen5Data: Exception occurred. " + ex);
                }
            }

            DPI.Log.Debug("MVHistoryDataLog->SyncGen5Data: exit");
            return report;
        }
        #endregion SyncGen5Data

        #region FindAttachedECPType
        /// <summary>
        /// Returns a resource key, not display text; the caller localizes it with
        /// ResourceProvider.GetString.
        /// </summary>
        private string FindAttachedECPType()
        {
            string attached = string.Empty;

            if (_Device.IsFeatureEnabled("Is8XX"))
            {
                attached = "IntegralEcp";
            }
            else
            {
                attached = "800ECP";
            }

            return attached;
        }
        #endregion FindAttachedECPType

        #region AddDataItem
        private void AddDataItem(string reportId, string itemName, object value)
        {
            MVData data = new MVData();
            data.Name = itemName;
            // A null value stays null; anything else is formatted with en-US.
            data.Value = value == null ? null : Convert.ToString(value, Info);
            data.ReportID = reportId;

            this.MeterVerificationContext.AddMVData(data);
        }
        #endregion AddDataItem

        #region AddMVStartTypeCode
        private void AddMVStartTypeCode(string reportId)
        {
            MVData data = new MVData();
            data.Name = "MVStartTypeCode";
            // With no device the start type is stored as "9".
            if (_Device == null)
            {
                data.Value = "9";
            }
            else
            {
                string mvStartType = _Device.MVStartTypeCode.ToString();
                // Only start types 1 and 6 are kept; any other code collapses to "9". For example,
                // 3 is stored as "9".
                data.Value = (mvStartType == "1" || mvStartType == "6") ? mvStartType : "9";
            }

            data.ReportID = reportId;
           
            this.MeterVerificationContext.AddMVData(data);
        }
        #endregion AddMVStartTypeCode

        #region GetSyncTime
        private DateTime GetSyncTime()
        {
            // Without a device start time there is nothing to shift, so the current time is used.
            if (_FCFVTimeInitiated == 0)
            {
                return DateTime.Now;
            }

            // Assumes the power-on counter and the start time count seconds on the same scale. The
            // run's wall-clock time is estimated as now minus (power-on minus start). For example,
            // power-on 5000 and start 3800 give a period of 1200, so the result is now minus 1200
            // seconds.
            long powerOnTime = _Device.ReadValue<long>("PowerOnTime_800CP");
            long currentTime =  ToUnixTime(DateTime.Now);

            long updatePeriod = powerOnTime - _FCFVTimeInitiated;
            long updatedTime = currentTime - updatePeriod;

            return FromUnixTime(updatedTime);
        }
        #endregion

        #region GetOnLineGen5DeviceData
        private List<MVData> GetOnLineGen5DeviceData(ItemCollection itemsReadCollection, ref MVReport report)
        {
            DPI.Log.Debug("MVHistoryDataLog->GetOnLineGen5DeviceData: entry");
            List<MVData> newMVDataCollection = new List<MVData>();

            ItemValueResultCollection itemsRead;
            DiagnosticInfoCollection diagInfoCollection;

            if (!_LoadfromScheduler)
            {
                // The status of the read is not checked here. The items are parsed from whatever
                // the read returned.
                _Device.MsgRead(new OperationContext(), itemsReadCollection, out itemsRead, out diagInfoCollection);
            }
            else
            {
                _Device.Read(new OperationContext(), itemsReadCollection, out itemsRead, out diagInfoCollection);
            }

            MVData data = null;

            // Renames device-specific names to the shorter names that the switch below and the
            // stored records use. Each rename removes the item and adds it again, so renamed items
            // are visited after the others.
            RenameCollectionItem(ref itemsRead, "FCFVDatalog_AbortCode", "AbortCode");
            RenameCollectionItem(ref itemsRead, "FCFVDatalog_StateAtAbort", "AbortStatus");
            RenameCollectionItem(ref itemsRead, "FCFVDatalog_MassLPO", "MassLPO");
            RenameCollectionItem(ref itemsRead, "FCFVDatalog_MassRPO", "MassRPO");
            RenameCollectionItem(ref itemsRead, "FCFVDatalog_Damping", "Damping");
            RenameCollectionItem(ref itemsRead, "FCFVDatalog_DriveCurrent", "DriveCurrent");
            RenameCollectionItem(ref itemsRead, "FCFVDatalog_DeltaT", "DeltaT");
            RenameCollectionItem(ref itemsRead, "FCFVDatalog_Temperature_dfp", "Temperature_dfp");
            RenameCollectionItem(ref itemsRead, "FCFVDatalog_Density_dfp", "Density_dfp");
            RenameCollectionItem(ref itemsRead, "FCFVDatalog_LPOAmplitude", "LPOAmplitude");
            RenameCollectionItem(ref itemsRead, "FCFVDatalog_RPOAmplitude", "RPOAmplitude");
            RenameCollectionItem(ref itemsRead, "FCFVDatalog_DriveFrequency", "DriveFrequency");
            RenameCollectionItem(ref itemsRead, "FCFVDatalog_StiffnessOutOfLimitsLPO", "StiffnessOutOfLimitsLPO");
            RenameCollectionItem(ref itemsRead, "FCFVDatalog_StiffnessOutOfLimitsRPO", "StiffnessOutOfLimitsRPO");

            UInt16 stiffenessOutOfLimitsLPO = 0;            
            UInt16 stiffenessOutOfLimitsRPO = 0;
            foreach (ItemValueResult result in itemsRead)
            {
                switch (result.Name)
                {
                    // The run number goes onto the report only; it is not added as an MVData item.
                    // Unparsable text gives 0, and the callers then store nothing.
                    case "FCFVDatalog_RunNumber":
                        int val = 0;
                        report.RunNumber = Int32.TryParse(Convert.ToString(result.Value), out val) ? val : 0;
                        break;

                    case "FCFVDatalog_TimeInitiated":
                        int fcfvTimeInitiated = 0;
                        data = new MVData();                        
                        data.Name = result.Name;
                        // Parsed as Int32, so unparsable text gives 0. The same value is both
                        // stored and kept in _FCFVTimeInitiated for later time calculations.
                        Int32.TryParse(Convert.ToString(result.Value), out fcfvTimeInitiated);
                        data.Value = fcfvTimeInitiated.ToString();
                        newMVDataCollection.Add(data);
                        _FCFVTimeInitiated = fcfvTimeInitiated;
                        break;

                    case "FCFVDatalog_SensorSerialNumber":
                    // Both names are parsed the same way and stored as integer strings, 0 when
                    // unparsable.
                    case "DeviceTypeCode": //for enh-4g MAGs
                        int v2 = 0;
                        data = new MVData();
                        data.Name = result.Name;
                        Int32.TryParse(Convert.ToString(result.Value), out v2);
                        data.Value = v2.ToString();
                        newMVDataCollection.Add(data);
                        break;

                    case "AbortStatus":
                    case "AbortCode":
                    case "StiffnessOutOfLimitsLPO":
                    case "StiffnessOutOfLimitsRPO":
                    case "FCFVDatalog_SensorType":
                    case "FCFVDatalog_Index":
                        ushort val9 = 0;
                        data = new MVData();
                        data.Name = result.Name;
                        // Parsed as UInt16. Text outside 0 to 65535, or any non-integer, gives 0,
                        // which also clears the matching stiffness flag.
                        UInt16.TryParse(Convert.ToString(result.Value), out val9);                        
                        if (result.Name == "StiffnessOutOfLimitsLPO")
                        {
                            stiffenessOutOfLimitsLPO = val9;
                        }
                        if (result.Name == "StiffnessOutOfLimitsRPO")
                        {
                            stiffenessOutOfLimitsRPO = val9;
                        }
                        data.Value = val9.ToString();
                        newMVDataCollection.Add(data);
                        break;

                    case "FCFVDatalog_LPONormalizedData":
                    case "FCFVDatalog_RPONormalizedData":
                    case "MassLPO":
		            case "MassRPO":
		            case "Damping":
		            case "DriveCurrent":
		            case "DeltaT":
		            case "Temperature_dfp":
		            case "Density_dfp":
		            case "LPOAmplitude":
		            case "RPOAmplitude":
		            case "DriveFrequency":
                    case "FCFVDatalog_LPOExport":
                    case "FCFVDatalog_RPOExport":
                    case "FCFVDatalog_LPOConf":
                    case "FCFVDatalog_RPOConf":
                    case "FCFVDatalog_LPOFlex":
                    case "FCFVDatalog_RPOFlex":
                    case "FRF_Std_Pooled_Stiff":
                    case "FRF_LPO_RPO_Norm":
                    case "FRF_MV_OUTPUT":
                    case "FRF_Std_LPO_Dev":
                    case "FRF_Std_LPO_RPO_Dev":
                    case "FRF_Std_RPO_Dev":
                    case "FRF_Uncertainty":
                        double val2 = 0.0;
                        data = new MVData();
                        data.Name = result.Name;
                        // Unparsable values are stored as "0". Unlike the en-US formatting used
                        // elsewhere, this ToString uses the current culture.
                        Double.TryParse(Convert.ToString(result.Value), out val2);
                        data.Value = val2.ToString();
                        newMVDataCollection.Add(data);
                        break;

                    default:
                        // Items that match no case are only logged and are not stored.
                        DPI.Log.Error(string.Format("MVHistoryDataLog->GetOnLineGen5DeviceData: Item {0} not defined in switch case statement", result.Name));
                        break;
                }
            }

            //Judge if read MV Passed or not. According to AMS 5700 XML
            //Only when a Stiffness out of Limits LPO or Stiffness out of Limits RPO has detected, can the Status bit of read MV be set to Fail. 
            if (stiffenessOutOfLimitsLPO + stiffenessOutOfLimitsRPO > 0)
            {
                // The two ushort flags add as int, so the sum cannot wrap. For example, LPO 0 and
                // RPO 1 gives 1, which means fail.
                report.Result = false;
            }
            else
            {
                // Pass also when neither stiffness item was present, because both flags start at
                // 0.
                report.Result = true;
            }

            DPI.Log.Debug("MVHistoryDataLog->GetOnLineGen5DeviceData: exit");
            return newMVDataCollection;
        }
        #endregion GetOnLineGen5DeviceData

        #region RenameCollectionItem
        private bool RenameCollectionItem(ref ItemValueResultCollection resultCollection, string oldItemName, string newItemName)
        {
            // Returns false and leaves the collection unchanged when the old name is absent.
            // Callers ignore the result.
            if (resultCollection.Contains(oldItemName))
            {
                ItemValueResult itemResult = resultCollection[oldItemName];
                resultCollection.Remove(oldItemName);
                itemResult.Name = newItemName;
                resultCollection.Add(itemResult);
                return true;
            }
            return false;
        }
        #endregion RenameCollectionItem

        #region GetSyncTime
        private DateTime GetSyncTime(uint fcfvTimeInitiated)
        {
            if(fcfvTimeInitiated == 0)
            {
                return DateTime.Now;
            }

            // Same estimate as GetSyncTime(), but it takes the start time as a parameter and reads
            // the power-on counter as UInt32.
            UInt32 powerOnTime = _Device.ReadValue<UInt32>("PowerOnTime_800CP");
            long currentTime = ToUnixTime(DateTime.Now);

            // powerOnTime and fcfvTimeInitiated are uints, so the subtraction is done in long.
            // If the initiated value is larger than the power-on value the period goes negative
            // instead of wrapping.
            long updatePeriod = (long)powerOnTime - fcfvTimeInitiated;
            // For example, power-on 10000 and start 9400 give a period of 600, so the result is
            // now minus 600 seconds. If the start is greater than power-on, the result lies after
            // now.
            long updatedTime = currentTime - updatePeriod;

            return FromUnixTime(updatedTime);

        }
        #endregion GetSyncTime

        #region GetOnLineDeviceData
        private List<MVData> GetOnLineDeviceData(ItemCollection itemsReadCollection, ref MVReport report)
        {
            DPI.Log.Debug("MVHistoryDataLog->GetOnLineDeviceData: entry");
            List<MVData> newMVDataCollection = new List<MVData>();

            ItemValueResultCollection itemsRead;
            DiagnosticInfoCollection diagInfoCollection;

            StatusCode sc = StatusCode.Good;

            if (!_LoadfromScheduler)
            {
                sc = _Device.MsgRead(new OperationContext(), itemsReadCollection, out itemsRead, out diagInfoCollection);
            }
            else
            {
                sc = _Device.Read(new OperationContext(), itemsReadCollection, out itemsRead, out diagInfoCollection);
            }

            // Any nonzero status code returns an empty list. SyncData then finds no start time and
            // stores nothing unless the report already carries a run number.
            if (sc.Code != 0)
            {
                return newMVDataCollection;
            }

            // Adds the identity's type code as a read item, so the DeviceTypeCode entry at the end
            // of this method can be parsed like any other value.
            ItemValueResult temp = new ItemValueResult();
            temp.Name = "DeviceTypeCode";
            temp.Value = _Device.Identity.DeviceTypeCode;
            itemsRead.Add(temp);

            int v;
            // The run number is 0 when the item is missing or unparsable.
            report.RunNumber = (itemsRead.Contains("FCFVDatalog_RunNumber") && Int32.TryParse(Convert.ToString(itemsRead["FCFVDatalog_RunNumber"].Value), out v)) ? v : 0;

            int v1 = 0;

            //Status
            MVData data = new MVData();
            data.Name = "FCFVDatalog_Status";
            // Stores the raw status word; the abort fields below are taken from its bits. If the
            // item is missing, v1 stays 0 and the run counts as passed.
            data.Value = itemsRead.Contains("FCFVDatalog_Status") && Int32.TryParse(Convert.ToString(itemsRead["FCFVDatalog_Status"].Value), out v1) ? v1.ToString() : null;
            newMVDataCollection.Add(data);

            // Bit 0x80 marks a failed run. For example, status 0x95 (149) has that bit set, so
            // Result is false.
            if(((v1 & 0x0080) == 0x0080))
            {
                report.Result = false;
            }
            else
            {
                report.Result = true;
            }

            //AbortStatus
            data = new MVData();
            data.Name = "AbortStatus";            
            // The abort status is bits 4 to 6 of the status word. For 0x95, shifting by 4 gives
            // 0x9, and masking with 0x7 leaves 1. The value stays null when the status is missing.
            if (itemsRead.Contains("FCFVDatalog_Status") && Int32.TryParse(Convert.ToString(itemsRead["FCFVDatalog_Status"].Value), out v1))
            {
                v1 = v1 >> 4;
                data.Value = (v1 & 0x7).ToString();
            }
            newMVDataCollection.Add(data);

            //FCFVDatalog_TimeInitiated
            data = new MVData();
            data.Name = "FCFVDatalog_TimeInitiated";
            // Missing or unparsable start times become 0, so the sync callers fall back to the
            // current time.
            uint v2 = itemsRead.Contains("FCFVDatalog_TimeInitiated") && UInt32.TryParse(Convert.ToString(itemsRead["FCFVDatalog_TimeInitiated"].Value), out v2) ? v2 : 0;
            data.Value = v2.ToString();
            newMVDataCollection.Add(data);

            //FCFVDatalog_LPONormalizedData
            data = new MVData();
            data.Name = "FCFVDatalog_LPONormalizedData";
            double v3;
            data.Value = itemsRead.Contains("FCFVDatalog_LPONormalizedData") && Double.TryParse(Convert.ToString(itemsRead["FCFVDatalog_LPONormalizedData"].Value), out v3) ? v3.ToString() : null;
            newMVDataCollection.Add(data);

            //FCFVDatalog_RPONormalizedData
            data = new MVData();
            data.Name = "FCFVDatalog_RPONormalizedData";
            double v4;
            data.Value = itemsRead.Contains("FCFVDatalog_RPONormalizedData") && Double.TryParse(Convert.ToString(itemsRead["FCFVDatalog_RPONormalizedData"].Value), out v4) ? v4.ToString() : null;
            newMVDataCollection.Add(data);

            //AbortCode
            data = new MVData();
            data.Name = "AbortCode";

            int v5;
            // The abort code is the low four bits of the same status word. For 0x95 that is 5.
            data.Value = itemsRead.Contains("FCFVDatalog_Status") && Int32.TryParse(Convert.ToString(itemsRead["FCFVDatalog_Status"].Value), out v5) ? (v5 & 0x0F).ToString() : null;

            newMVDataCollection.Add(data);

            //Multi-Coefficient values
            if (_isCurrentDeviceMCSupported)
            {
                data = new MVData();
                data.Name = "FRF_Std_LPO_Dev";
                double v6;
                data.Value = itemsRead.Contains("FRF_Std_LPO_Dev") && Double.TryParse(Convert.ToString(itemsRead["FRF_Std_LPO_Dev"].Value), out v6) ? v6.ToString() : null;
                newMVDataCollection.Add(data);

                data = new MVData();
                data.Name = "FRF_Std_RPO_Dev";
                double v7;
                data.Value = itemsRead.Contains("FRF_Std_RPO_Dev") && Double.TryParse(Convert.ToString(itemsRead["FRF_Std_RPO_Dev"].Value), out v7) ? v7.ToString() : null;
                newMVDataCollection.Add(data);

                data = new MVData();
                data.Name = "FRF_Std_LPO_RPO_Dev";
                double v8;
                data.Value = itemsRead.Contains("FRF_Std_LPO_RPO_Dev") && Double.TryParse(Convert.ToString(itemsRead["FRF_Std_LPO_RPO_Dev"].Value), out v8) ? v8.ToString() : null;
                newMVDataCollection.Add(data);

                data = new MVData();
                data.Name = "FRF_Uncertainty";
                double v9;
                data.Value = itemsRead.Contains("FRF_Uncertainty") && Double.TryParse(Convert.ToString(itemsRead["FRF_Uncertainty"].Value), out v9) ? v9.ToString() : null;
                newMVDataCollection.Add(data);

                data = new MVData();
                data.Name = "FRF_Std_Pooled_Stiff";
                double v10;
                data.Value = itemsRead.Contains("FRF_Std_Pooled_Stiff") && Double.TryParse(Convert.ToString(itemsRead["FRF_Std_Pooled_Stiff"].Value), out v10) ? v10.ToString() : null;
                newMVDataCollection.Add(data);

                data = new MVData();
                data.Name = "FRF_MV_OUTPUT";
                int v11;
                // Unlike the double items, a missing output value is stored as "0" rather than
                // null.
                v11 = itemsRead.Contains("FRF_MV_OUTPUT") && Int32.TryParse(Convert.ToString(itemsRead["FRF_MV_OUTPUT"].Value), out v11) ? v11 : 0;
                data.Value = v11.ToString();
                newMVDataCollection.Add(data);

                data = new MVData();
                data.Name = "FRF_LPO_RPO_Norm";
                double v12 = 0.0;
                data.Value = itemsRead.Contains("FRF_LPO_RPO_Norm") && Double.TryParse(Convert.ToString(itemsRead["FRF_LPO_RPO_Norm"].Value), out v12) ? v12.ToString() : null;
                newMVDataCollection.Add(data);

                data = new MVData();
                data.Name = "MC_Support";
                // Fixed "1" because this branch runs only when multi-coefficient support is
                // enabled.
                data.Value = "1";
                newMVDataCollection.Add(data);                
            }

            data = new MVData();
            data.Name = "SnapOnVersion";
            data.Value = ResourceProvider.GetString("SnapOnVersionInfo");
            newMVDataCollection.Add(data);
 
            data = new MVData();
            data.Name = "DeviceTypeCode";
            // Reads back the type code appended after the device read, so this normally equals the
            // identity's type code.
            int v13 = itemsRead.Contains("DeviceTypeCode") && Int32.TryParse(Convert.ToString(itemsRead["DeviceTypeCode"].Value), out v13) ? v13 : 0;
            data.Value = v13.ToString();
            newMVDataCollection.Add(data);

            DPI.Log.Debug("MVHistoryDataLog->GetOnLineDeviceData: exit");
            return newMVDataCollection;
        }
        #endregion GetOnLineDeviceData

        #region SyncLiveFFMVDataSetData
        public void SyncLiveFFMVDataSetData(MVReport report)
        {
            DPI.Log.Debug("MVHistoryDataLog->SyncLiveFFMVDataSetData: entry");
            ItemValueResultCollection dataSetResult = new ItemValueResultCollection();
            DiagnosticInfoCollection diagInfos = new DiagnosticInfoCollection();

            try
            {
                // Handles data sets 0 to 3. For online MV, each pass first writes the set index to
                // the device, and the first failed write ends the loop.
                for (int i = 0; i < 4; i++)
                {
                    if (IsOnlineMV)
                    {
                        if (!StatusCode.IsGood((_Device as SnapOnDevice).Write("IndexCodeToRead", i)))
                        {
                            break;
                        }
                    }

                    string indexvalue = i.ToString();

                    ItemCollection itemsReadCollection1 = new ItemCollection();
                    itemsReadCollection1.Add(new Item("StiffnessLPO_" + indexvalue));
                    itemsReadCollection1.Add(new Item("StiffnessRPO_" + indexvalue));
                    itemsReadCollection1.Add(new Item("Damping_" + indexvalue));
                    itemsReadCollection1.Add(new Item("MassLPO_" + indexvalue));
                    itemsReadCollection1.Add(new Item("MassRPO_" + indexvalue));
                    // Online MV also reads seven process values for every set.
                    if (IsOnlineMV)
                    {
                        itemsReadCollection1.Add(new Item("DriveFrequency"));
                        itemsReadCollection1.Add(new Item("LPOFilter"));
                        itemsReadCollection1.Add(new Item("RPOFilter"));
                        itemsReadCollection1.Add(new Item("Drive_Current"));
                        itemsReadCollection1.Add(new Item("Delta_T"));
                        itemsReadCollection1.Add(new Item("Temperature_dfp"));
                        itemsReadCollection1.Add(new Item("Density_dfp"));
                    }

                    if (!_LoadfromScheduler)
                    {
                        _Device.MsgRead(new OperationContext(), itemsReadCollection1, out dataSetResult, out diagInfos);
                    }
                    else
                    {
                        _Device.Read(new OperationContext(), itemsReadCollection1, out dataSetResult, out diagInfos);
                    }

                    // Items are stored with the set index as a suffix, for example StiffnessLPO_2.
                    // Any exception while reading or storing ends the whole loop, and the sets
                    // already stored stay in the database.
                    AddMVData("StiffnessLPO_" + indexvalue, dataSetResult["StiffnessLPO_" + indexvalue].Value, report.ID);
                    AddMVData("StiffnessRPO_" + indexvalue, dataSetResult["StiffnessRPO_" + indexvalue].Value, report.ID);
                    AddMVData("Damping_" + indexvalue, dataSetResult["Damping_" + indexvalue].Value, report.ID);
                    AddMVData("MassLPO_" + indexvalue, dataSetResult["MassLPO_" + indexvalue].Value, report.ID);
                    AddMVData("MassRPO_" + indexvalue, dataSetResult["MassRPO_" + indexvalue].Value, report.ID);
                    if (IsOnlineMV)
                    {
                        // Process values are stored for sets 0, 2 and 3 only; the values read for
                        // set 1 are discarded.
                        if (i == 0 || i == 2 || i == 3)
                        {
                            AddMVData("DriveFrequency_" + indexvalue, dataSetResult["DriveFrequency"].Value, report.ID);
                            AddMVData("LPOFilter_" + indexvalue, dataSetResult["LPOFilter"].Value, report.ID);
                            AddMVData("RPOFilter_" + indexvalue, dataSetResult["RPOFilter"].Value, report.ID);
                            AddMVData("Drive_Current_" + indexvalue, dataSetResult["Drive_Current"].Value, report.ID);
                            AddMVData("Delta_T_" + indexvalue, dataSetResult["Delta_T"].Value, report.ID);
                            AddMVData("Temperature_dfp_" + indexvalue, dataSetResult["Temperature_dfp"].Value, report.ID);
                            AddMVData("Density_dfp_" + indexvalue, dataSetResult["Density_dfp"].Value, report.ID);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                DPI.Log.Error($"MVHistoryDataLog->SyncLiveFFMVDataSetData: Exception occured. AMSTag - {report.AMSTag}. {exp}");
            }

            DPI.Log.Debug("MVHistoryDataLog->SyncLiveFFMVDataSetData: exit");
        }
        #endregion SyncLiveFFMVDataSetData

        #region Sync5700FFMVDataSet
        public void Sync5700FFMVDataSet(MVReport report)
        {
            ItemValueResultCollection dataSetResult = new ItemValueResultCollection();
            DiagnosticInfoCollection diagInfos = new DiagnosticInfoCollection();

            // Labels for the five coefficient indexes 0 to 4, used in the stored item names.
            string[] indexvalue = new string[] { "T1", "T2", "T3", "T4", "DR" };

            try
            {
                for (int i = 0; i < 5; i++)
                {
                    if (IsOnlineMV)
                    {
                        // For online MV, the coefficient index is written before each read, and a
                        // failed write stops the loop.
                        if (!StatusCode.IsGood((_Device as SnapOnDevice).Write("FRFCoffecientIndex", i)))
                        {
                            break;
                        }
                    }

                    ItemCollection itemsReadCollection1 = new ItemCollection();
                    itemsReadCollection1.Add(new Item("FRFCoffecient_LPO_Real"));
                    itemsReadCollection1.Add(new Item("FRFCoffecient_LPO_Imag"));
                    itemsReadCollection1.Add(new Item("FRFCoffecient_RPO_Real"));
                    itemsReadCollection1.Add(new Item("FRFCoffecient_RPO_Imag"));
                    itemsReadCollection1.Add(new Item("FRFCalAmp_Real"));
                    itemsReadCollection1.Add(new Item("FRFCalAmp_Imag"));
                    itemsReadCollection1.Add(new Item("FRFTone_Freq"));
                    // The seven process values are read only with the first index.
                    if (i == 0)
                    {
                        itemsReadCollection1.Add(new Item("DriveFrequency"));
                        itemsReadCollection1.Add(new Item("LPOFilter"));
                        itemsReadCollection1.Add(new Item("RPOFilter"));
                        itemsReadCollection1.Add(new Item("Drive_Current"));
                        itemsReadCollection1.Add(new Item("Delta_T"));
                        itemsReadCollection1.Add(new Item("Temperature_dfp"));
                        itemsReadCollection1.Add(new Item("Density_dfp"));
                    }

                    if (!_LoadfromScheduler)
                    {
                        _Device.MsgRead(new OperationContext(), itemsReadCollection1, out dataSetResult, out diagInfos);
                    }
                    else
                    {
                        _Device.Read(new OperationContext(), itemsReadCollection1, out dataSetResult, out diagInfos);
                    }

                    // The same device variables are stored under a different name for each index.
                    // For example, with i = 1 the LPO real part becomes FRFCoeff_T2_LPO_Real.
                    AddMVData("FRFCoeff_" + indexvalue[i] + "_LPO_Real", dataSetResult["FRFCoffecient_LPO_Real"].Value, report.ID);
                    AddMVData("FRFCoeff_" + indexvalue[i] + "_LPO_Imag", dataSetResult["FRFCoffecient_LPO_Imag"].Value, report.ID);
                    AddMVData("FRFCoeff_" + indexvalue[i] + "_RPO_Real", dataSetResult["FRFCoffecient_RPO_Real"].Value, report.ID);
                    AddMVData("FRFCoeff_" + indexvalue[i] + "_RPO_Imag", dataSetResult["FRFCoffecient_RPO_Imag"].Value, report.ID);
                    AddMVData("DB_FRF_AMP_CAL_" + indexvalue[i] + "_RE", dataSetResult["FRFCalAmp_Real"].Value, report.ID);
                    AddMVData("DB_FRF_AMP_CAL_" + indexvalue[i] + "_IM", dataSetResult["FRFCalAmp_Imag"].Value, report.ID);
                    // Only the first four indexes carry a test tone, stored as TestToneFreq_1 to
                    // TestToneFreq_4. The DR index stores none.
                    if (i + 1 != 5)
                    {
                        AddMVData("TestToneFreq_" + (i + 1).ToString(), dataSetResult["FRFTone_Freq"].Value, report.ID);
                    }
                    if (i == 0)
                    {
                        // Process values from the first index are stored with the suffix _0.
                        AddMVData("DriveFrequency_" + i.ToString(), dataSetResult["DriveFrequency"].Value, report.ID);
                        AddMVData("LPOFilter_" + i.ToString(), dataSetResult["LPOFilter"].Value, report.ID);
                        AddMVData("RPOFilter_" + i.ToString(), dataSetResult["RPOFilter"].Value, report.ID);
                        AddMVData("Drive_Current_" + i.ToString(), dataSetResult["Drive_Current"].Value, report.ID);
                        AddMVData("Delta_T_" + i.ToString(), dataSetResult["Delta_T"].Value, report.ID);
                        AddMVData("Temperature_dfp_" + i.ToString(), dataSetResult["Temperature_dfp"].Value, report.ID);
                        AddMVData("Density_dfp_" + i.ToString(), dataSetResult["Density_dfp"].Value, report.ID);
                    }
                }
            }
            catch (Exception exp)
            {
                // Any exception ends the remaining indexes and is only logged.
                DPI.Log.Error(String.Format("AMSTag - {0}, State - Failed to read SyncLiveFFMVDataSetData: {1}",
                     report.AMSTag,
                  exp));
            }
        }
        #endregion Sync5700FFMVDataSet

        #region AddMVData
        public void AddMVData(string name, object value, string reportID)
        {
            MVData data = new MVData();
            data.Name = name;
            // Same formatting as AddDataItem. Public, so callers can add single items to an
            // existing report.
            data.Value = value == null ? null : Convert.ToString(value, Info);
            data.ReportID = reportID;

            this.MeterVerificationContext.AddMVData(data);
        }
        #endregion AddMVData

        #region SyncLiveData
        public ItemValueResultCollection SyncLiveData()
        {
            DPI.Log.Debug("MVHistoryDataLog->SyncLiveData: entry");
            
            if (IsOnlineMV)
            {
                // Starts as Bad, so the log shows Bad if no write branch sets it.
                StatusCode setIndexResult = SOLRELIO.Common.StatusCode.Bad;

                if (_Device.Identity.DeviceTypeCode == 8006 || _Device.Identity.DeviceTypeCode == 8007 || _Device.Identity.DeviceTypeCode == 22272 || _Device.Identity.DeviceTypeCode == 8011 || _Device.Identity.DeviceTypeCode == 8012)
                {
                    // Gen5 types point the datalog at the last run's index. Type 22272 uses the
                    // HART index variable, and the others use the Modbus one.
                    int lastMVRunIndexNumber = _Device.ReadValue<int>("LastMVRunIndexNumber");
                    if (_Device.Identity.DeviceTypeCode == 22272)
                    {
                        setIndexResult = SetDataLogIndex(lastMVRunIndexNumber);
                    }                   
                    else
                    {
                        setIndexResult = SetDataLogIndexModbus(lastMVRunIndexNumber);
                    }
                    // Blocks the calling thread for 3 seconds after the index write, so the read
                    // below happens only after this delay.
                    System.Threading.Thread.Sleep(3000);
                }                
                else
                {
                    setIndexResult = SetDataLogIndex(0);
                    // Other devices get index 0 and a 16-second blocking wait. The write result is
                    // only logged, and the read goes ahead even when it is Bad.
                    System.Threading.Thread.Sleep(16000);
                }

                DPI.Log.Info($"MVHistoryDataLog:: SyncLiveData()-> FCFVDatalog_Index Setting Status: {setIndexResult}");
            }

            ItemCollection itemsReadCollection1 = null;

            // Here 8011 has its own variable group, while the sync methods group it with the other
            // Gen5 codes.
            if (_Device.Identity.DeviceTypeCode == 8006 || _Device.Identity.DeviceTypeCode == 8007 || _Device.Identity.DeviceTypeCode == 22272 || _Device.Identity.DeviceTypeCode == 8012)
            {
                itemsReadCollection1 = _Device.GetItemCollectionFromGroup("MV5700ReadVariables");
            }
            else if (_Device.Identity.DeviceTypeCode == 8011)
            {
                itemsReadCollection1 = _Device.GetItemCollectionFromGroup("4200_MVReadVariables");
            }
            else
            {
                itemsReadCollection1 = _Device.GetItemCollectionFromGroup("MVReadVariables");
            }


            if (itemsReadCollection1 == null)
            {
                DPI.Log.Error("MVHistoryDataLog->SyncLiveData: itemstoReadCollection is null, exit function");
                return null;
            }

            StatusCode sc = StatusCode.Good;

            ItemValueResultCollection itemsRead = new ItemValueResultCollection();
            DiagnosticInfoCollection diagInfoCollection = new DiagnosticInfoCollection();

            // Always uses MsgRead, whatever _LoadfromScheduler holds.
            sc = _Device.MsgRead(new OperationContext(), itemsReadCollection1, out itemsRead, out diagInfoCollection);

            bool isUnit4MV = false;
            // Checks whether the device returned at least one non-null value.
            foreach (ItemValueResult item in itemsRead)
            {
                if (item.Value != null)
                {
                    isUnit4MV = true;
                    break;
                }
            }
            DPI.Log.Debug("MVHistoryDataLog->SyncLiveData: exit");

            // Returns the results when the read status is good, or when at least one value came
            // back despite a bad status. Otherwise it returns null.
            return (StatusCode.IsGood(sc) || isUnit4MV) ? itemsRead : null;
        }
        #endregion SyncLiveData
    }
}
