using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Linq;
using System.Data.SQLite;
using System.Linq;
using DPI;
using SOLRELIO.DortaTro;
using Log = DPI.Log;

namespace DalraLor
{
    /// <summary>
    /// Will act as an interface between Database and end application for Meter Verification 
    /// </summary>
    public class MeterVerificationContext
    {
        private DalraLorContext _DalraLorContext;
        private MVReport _report;
        private MVTestInfo _testInfo;
        private MVDeviceInfo _deviceInfo;
        private MVData _data;
        /// <summary>
        /// A readonly field may still be reassigned in the constructor, which completes this value
        /// with the data source.
        /// </summary>
        private readonly string _DBConnectionString = ConfigurationSettings.AppSettings["DBConnectionString"];

        /// <summary>
        /// Constructor which sets up the DBConnectionString and DalraLorContext using the path from DBConnectionString
        /// </summary>
        public MeterVerificationContext()
        {
            // The configured app setting is used as a prefix, so any connection options it holds
            // come before the Data Source part. The database file always lives under the common
            // application data path, in a Database subfolder.
            _DBConnectionString = this._DBConnectionString + "Data Source=" + SnapOnApplication.GetCommonAppDataPath("") + "\\Database\\DalraLor.db;";
            this._DalraLorContext = new DalraLorContext(new SQLiteConnection(this._DBConnectionString));
        }

        public MVReport Report
        {
            get { return _report; }
            set { _report = value; }
        }
        public MVTestInfo TestInfo
        {
            get { return _testInfo; }
            set { _testInfo = value; }
        }
        public MVDeviceInfo DeviceInfo
        {
            get { return _deviceInfo; }
            set { _deviceInfo = value; }
        }
        public MVData Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// Will add the new mv report to the MVReport table
        /// </summary>
        /// <param name="report"></param>
        public void AddReport(MVReport report)
        {
            try
            {
                // InsertOnSubmit only queues the row, and Save writes it.
                _DalraLorContext.MVReport.InsertOnSubmit(report);
                this.Save();
                // The row is re-read by ID so that _report holds the context's tracked instance.
                // Single() throws on zero or several matches. That is caught below, and _report is
                // then left unchanged.
                _report = _DalraLorContext.MVReport.Single(r => r.ID == report.ID);
            }
            catch (Exception ex)
            {

                // Failures in the insert, the save or the re-read are all swallowed. The caller
                // cannot tell whether the report was stored.
                Log.Error("Exception captured while saving report to DB", ex);
            }
        }

        /// <summary>
        /// Will add the new mv test info to the MVTestInfo table
        /// </summary>
        /// <param name="testInfo"></param>
        public void AddTestInfo(MVTestInfo testInfo)
        {
            try
            {
                // This only queues the row. Nothing is written until Save or the three-argument
                // GetReport submits pending changes.
                _DalraLorContext.MVTestInfo.InsertOnSubmit(testInfo);
            }
            catch (Exception e)
            {
                // Only the inner exception is logged, and that may be null.
                Log.Debug("Error while adding Meterverification Test Info ", e.InnerException);
            }
        }

        /// <summary>
        /// Will add the new device info to the MVDeviceInfo table
        /// </summary>
        /// <param name="deviceInfo"></param>
        public void AddDeviceInfo(MVDeviceInfo deviceInfo)
        {
            try
            {
                // This is queued only, like AddTestInfo, and is written on the next submit.
                _DalraLorContext.MVDeviceInfo.InsertOnSubmit(deviceInfo);
            }
            catch (Exception ex)
            {
                Log.Debug("Error while adding Meterverification Device Info ", ex.InnerException);
            }
        }
        /// <summary>
        /// Will add the Scheduler Task Log and status to the MVSchedulerHistory table
        /// </summary>
        /// <param name="TaskStatusInfo"></param>
        public void AddMVSchedulerTaskStatusInfo(MVSchedulerHistory TaskStatusInfo)
        {
            try
            {
                // This is queued only, and it is written on the next submit.
                _DalraLorContext.MVSchedulerHistory.InsertOnSubmit(TaskStatusInfo);
            }
            catch (Exception ex)
            {
                Log.Debug("Error while adding Meter Verification Device Info ", ex.InnerException);
            }
        }

        /// <summary>
        /// Will add the MVData to MVData table
        /// </summary>
        /// <param name="data"></param>
        public void AddMVData(MVData data)
        {
            // Unlike the other Add methods, this has no try block, so any error from queuing
            // reaches the caller.
            _DalraLorContext.MVData.InsertOnSubmit(data);
        }

        /// <summary>
        /// Will return the MVData information for the specified report.
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        public MVData GetMVData(MVReport report)
        {
            try
            {
                // Returns the first matching row only, or null when the report has no data rows.
                // It also returns null after a logged error.
                return _DalraLorContext.MVData.Where(d => d.ReportID == report.ID).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);

            }
            return null;
        }

        /// <summary>
        /// Will return the MVData information for the specified report id
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        public List<MVData> GetMVDataListForReport(string report)
        {
            try
            {
                // Callers must tell apart an empty list, meaning no rows, from null, meaning the
                // query failed.
                return _DalraLorContext.MVData.Where(d => d.ReportID == report).ToList();
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);

            }
            return null;
        }

        /// <summary>
        /// Will return the list of MV data information for the specified name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public List<MVData> GetMVDataListForName(string name)
        {
            try
            {
                // Matches on Name across all reports, not within a single report.
                return _DalraLorContext.MVData.Where(d => d.Name == name).ToList();
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);

            }
            return null;
        }

        /// <summary>
        /// Will return all the Device Info records.
        /// </summary>
        /// <returns></returns>
        public List<MVDeviceInfo> GetMVDeviceInfoList()
        {
            try
            {
                return _DalraLorContext.MVDeviceInfo.Select(d => d).ToList();
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);

            }
            return null;
        }

        /// <summary>
        /// Returns a list of all MVTestInfo records
        /// </summary>
        /// <returns></returns>
        public List<MVTestInfo> GetMVTestInfoList()
        {
            try
            {
                return _DalraLorContext.MVTestInfo.Select(d => d).ToList();
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);

            }
            return null;
        }

        /// <summary>
        /// Will return the MVData information for the specified report and specified name
        /// </summary>
        /// <param name="report"></param>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public MVData GetMVData(MVReport report, string itemName)
        {
            try
            {
                // Returns null both when no row has this report and name, and when the query
                // fails.
                return _DalraLorContext.MVData.Where(d => (d.ReportID == report.ID) && (d.Name == itemName)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);

            }
            return null;
        }

        /// <summary>
        /// Will return the Test Info information for the specified report
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        public MVTestInfo GetTestInfo(MVReport report)
        {
            // There is no try block, so query errors reach the caller. Returns null when no test
            // info row exists.
            return _DalraLorContext.MVTestInfo.Where(d => d.ReportID == report.ID).FirstOrDefault();
        }

        /// <summary>
        /// Will return the Device Info information for the specified report
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        public MVDeviceInfo GetDeviceInfo(MVReport report)
        {
            try
            {
                return _DalraLorContext.MVDeviceInfo.Where(d => d.ReportID == report.ID).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured GetDeviceInfo method", ex);

            }
            return null;
        }

        /// <summary>
        /// Will return the MVData information for the specified report
        /// </summary>
        /// <returns>Returns the MVData list of the report from the DB</returns>
        public List<MVData> GetMVDataList(MVReport report)
        {
            try
            {
                return _DalraLorContext.MVData.Where(d => d.ReportID == report.ID).ToList();
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);

            }
            return null;
        }

        /// <summary>
        /// Will check and fetch the MVData from report using CPHartID, SensorSerial Number and return bool.
        /// </summary>
        /// <param name="CPHartDeviceID"></param>
        /// <param name="sensorSerialNumber"></param>
        /// <param name="devType"></param>
        /// <returns>true if the collection has a record of given CPHardID and sensorSerialNumber is true else return false</returns>
        public bool ISMVDataExist(string CPHartDeviceID, string sensorSerialNumber, int devType)
        {
            // Any exception is treated as "no data", so a database failure is indistinguishable
            // from a device that has no reports.
            bool isMvDataExists = false;
            try
            {
                // Existence is judged from MVReport rows for this device ID and sensor serial
                // number, not from MVData.
                List<MVReport> mvReportCol = _DalraLorContext.MVReport.Where(p => p.CPHartUniqueID == CPHartDeviceID && p.SensorSerialNumber == sensorSerialNumber).ToList();
                if (mvReportCol != null && mvReportCol.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return isMvDataExists;
        }

        /// <summary>
        /// Will fetch all the MVReports using  GetAllMVReports() and return the collection.
        /// </summary>
        /// <returns>Returns all the MVReports from the DB</returns>
        public List<MVReport> GetAllMVReports()
        {
            try
            {
                List<MVReport> mvReportCol = _DalraLorContext.MVReport.Select(p => p).ToList();
                // Returns null, not an empty list, when the table has no rows, so callers must
                // null-check.
                if (mvReportCol != null && mvReportCol.Count > 0)
                {
                    return mvReportCol;
                }
            }
            catch (Exception ex)
            {

                Log.Error("Exception Captured in GetAllMVReports", ex);
            }
            return null;
        }

        /// <summary>
        /// Will fetch all the MVSchedulerTaskHistory using GetAllMVSchedulerHistory() and return the collection.
        /// </summary>
        /// <returns>Returns all the GetAllMVSchedulerHistory from the DB</returns>
        public List<MVSchedulerHistory> GetAllMVSchedulerHistory()
        {
            try
            {
                List<MVSchedulerHistory> mvSchedHistoryCol = _DalraLorContext.MVSchedulerHistory.Select(p => p).ToList();
                // Same as GetAllMVReports: an empty table and a failed query both give null.
                if (mvSchedHistoryCol != null && mvSchedHistoryCol.Count > 0)
                {
                    return mvSchedHistoryCol;
                }
            }
            catch (Exception ex)
            {

                Log.Error("Exception Captured in GetAllMVSchedulerHistory method", ex);
            }
            return null;
        }

        /// <summary>
        /// Will get the report from the database.
        /// </summary>
        /// <param name="CPHartDeviceID"></param>
        /// <param name="sensorSerialNumber"></param>
        /// <param name="runNumber"></param>
        /// <param name="devType"></param>
        /// <returns>Returns the MV report</returns>
        public MVReport GetReport(string CPHartDeviceID, string sensorSerialNumber, int runNumber, int devType)
        {
            try
            {
                // The match requires all three of device ID, serial number and run number. On
                // error the method returns null, but _report keeps its previous value.
                _report = _DalraLorContext.MVReport.Where(r => r.CPHartUniqueID == CPHartDeviceID && r.SensorSerialNumber == sensorSerialNumber && r.RunNumber == runNumber).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Error("Error while retrieving report", ex);
                return null;
            }

            return _report;
        }

        /// <summary>
        /// Will get the report from the database.
        /// </summary>
        /// <param name="datetime"></param>
        /// <param name="AMSTag"></param>
        /// <returns></returns>
        public MVReport GetReport(DateTime datetime, string AMSTag)
        {
            try
            {
                
                // DateTime is compared for exact equality, so the value must match the stored one
                // exactly.
                _report = _DalraLorContext.MVReport.Where(r => r.DateTime == datetime && r.AMSTag == AMSTag).FirstOrDefault();
                return _report;
            }
            catch (Exception ex)
            {
                Log.Error("Error while retrieving report", ex);
            }
            return null;
        }

        /// <summary>
        /// Will get the latest customer database infromation  from the database.
        /// </summary>
        /// <param name="CPHartDeviceID"></param>
        /// <param name="sensorSerialNumber"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public MVReport GetCustomerInfoReport(string CPHartDeviceID, string sensorSerialNumber, int devType)
        {
            try
            {
                // Only reports with SourceType 2 are considered. The sort is RunNumber ascending,
                // then DateTime ascending, so Last() picks the highest run number and, within
                // that run, the latest DateTime.
                _report = _DalraLorContext.MVReport.Where(r => r.CPHartUniqueID == CPHartDeviceID && r.SensorSerialNumber == sensorSerialNumber && r.SourceType == 2).OrderBy(r => r.RunNumber).ThenBy(r => r.DateTime).Last();
            }
            catch (Exception ex)
            {

                Log.Error("Error while retrieving report", ex);
                return null;
            }

            return _report;
        }

        /// <summary>
        /// Will get the  database infromation  from the database..
        /// </summary>
        /// <param name="CPHartDeviceID"></param>
        /// <param name="sensorSerialNumber"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public MVReport GetReport(string CPHartDeviceID, string sensorSerialNumber, int devType)
        {
            // Pending inserts queued by the Add methods are submitted first, so the query below
            // can see them. There is no try block here, so submit and query errors reach the
            // caller.
            _DalraLorContext.SubmitChanges(ConflictMode.ContinueOnConflict);
            // This picks the lowest RunNumber, and within that run the newest DateTime. It returns
            // null when the device has no reports.
            _report = _DalraLorContext.MVReport.Where(r => r.CPHartUniqueID == CPHartDeviceID && r.SensorSerialNumber == sensorSerialNumber).OrderBy(r => r.RunNumber).ThenByDescending(r => r.DateTime).FirstOrDefault();

            return _report;
        }

        /// <summary>
        /// Will get the test data from the database.
        /// </summary>
        /// <param name="cpHartDeviceID"></param>
        /// <param name="sensorSerialNumber"></param>
        /// <param name="devType"></param>
        /// <returns>Returns the MV test data</returns>
        public List<MVData> GetMVTestData(string cpHartDeviceID, string sensorSerialNumber, int devType)
        {
            MVReport report = null;
            try
            {
                
                // Picks the newest report by DateTime. When none exists, report is null and
                // report.ID throws; that is caught below and yields an empty list.
                report = _DalraLorContext.MVReport.Where(r => r.CPHartUniqueID == cpHartDeviceID && r.SensorSerialNumber == sensorSerialNumber).OrderByDescending(r => r.DateTime).FirstOrDefault();
                // The nested call returns null on its own query failure, so the result can be null
                // as well as empty.
                return GetMVDataListForReport(report.ID);
            }
            catch (Exception ex)
            {

                Log.Error("Exception Captured", ex);
                return new List<MVData>();
            }
        }

        /// <summary>
        /// Will get the latest report from the database.
        /// </summary>
        /// <param name="cpHartDeviceID"></param>
        /// <param name="sensorSerialNumber"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public MVReport GetLatestReport(string cpHartDeviceID, string sensorSerialNumber, int devType)
        {
            MVReport report = null;
            try
            {
                // "Latest" here means the most recently inserted row (highest ROWID), not the
                // newest DateTime.
                report = _DalraLorContext.MVReport.Where(r => r.CPHartUniqueID == cpHartDeviceID && r.SensorSerialNumber == sensorSerialNumber).OrderByDescending(r => r.ROWID).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Error("GetLatestReport:-> Error while retrieving report", ex);
            }

            return report;
        }

        /// <summary>
        /// Will get the GetOnlineMaxRunNumber.
        /// </summary>
        /// <param name="CPHartDeviceID"></param>
        /// <param name="sensorSerialNumber"></param>
        /// <param name="DevType"></param>
        /// <returns></returns>
        public int GetOnlineMaxRunNumber(string CPHartDeviceID, string sensorSerialNumber, int DevType)
        {
            // There is no try block, so query or conversion errors reach the caller.
            List<MVReport> onlineReports = _DalraLorContext.MVReport.Where(r => r.CPHartUniqueID == CPHartDeviceID && r.SensorSerialNumber == sensorSerialNumber).ToList();
            if (onlineReports == null || onlineReports.Count == 0)
            {
                // Zero is returned when the device has no reports, so the first new run can be
                // numbered 1.
                return 0;
            }
            // RunNumber is converted to int before taking the maximum.
            return onlineReports.Max(p => Convert.ToInt32(p.RunNumber));
        }

        /// <summary>
        /// Will fetch Mvreports based on CPHartDeviceID and sensorSerialNumber using Getreportcollection() and returns the List
        /// </summary>
        /// <param name="CPHartUniqueID"></param>
        /// <param name="sensorSerialNumber"></param>
        /// <param name="deviceType"></param>
        /// <returns>Returns the List of MVReports</returns>
        public List<MVReport> GetReportCollection(string CPHartUniqueID, string sensorSerialNumber, int deviceType)
        {
            return _DalraLorContext.MVReport.Where(r => r.CPHartUniqueID == CPHartUniqueID && r.SensorSerialNumber == sensorSerialNumber).ToList();
        }

        /// <summary>
        /// Will fetch the List of MVReports based on CPHartDeviceID, sensorSerialNumber and number of records to fetch from the given database using GetReportCollection() and returns the  List collection of MVRreport
        /// </summary>
        /// <param name="CPHartUniqueID"></param>
        /// <param name="sensorSerialNumber"></param>
        /// <param name="deviceType"></param>
        /// <param name="numberOfRecordsToFetch"></param>
        /// <returns>Returns the List of MVReports</returns>
        public List<MVReport> GetReportCollection(string CPHartUniqueID, string sensorSerialNumber, int deviceType, int numberOfRecordsToFetch)
        {
            // The newest reports by DateTime come first, and at most numberOfRecordsToFetch of
            // them are returned. A value of zero or less gives an empty list.
            return (from record in _DalraLorContext?.MVReport where record.CPHartUniqueID == CPHartUniqueID && record.SensorSerialNumber == sensorSerialNumber orderby record.DateTime descending select record).Take(numberOfRecordsToFetch).ToList(); 
        }

        /// <summary>
        /// Will fetch the List of MVReports for the runNumber from the given database using GetReportsFromRunNumber() and returns the  List collection of MVRreport
        /// </summary>
        /// <param name="runNumber"></param>
        /// <returns></returns>
        public List<MVReport> GetReportsFromRunNumber(int runNumber)
        {
            // The filter uses <=, so all reports with this or any earlier run number are returned,
            // for every device.
            return _DalraLorContext.MVReport.Where(r => r.RunNumber <= runNumber).ToList();
        }

        /// <summary>
        /// Will fetch the List of MVReports for the specified AMSTag from the given database using GetReportCollection() and returns the  List collection of MVRreport
        /// </summary>
        /// <param name="selectedAMSTag"></param>
        /// <returns></returns>
        public List<MVReport> GetReportsFromAMSTag(string selectedAMSTag)
        {
            // The match is exact on AMSTag, across all devices.
            return _DalraLorContext.MVReport.Where(r => r.AMSTag == selectedAMSTag).ToList();
        }

        /// <summary>
        /// Will fetch the List of Mvreports for the given AMSTag and number of records to fetch from the database using GetReportsFromAMSTag() and returns the List collection of MVReports
        /// </summary>
        /// <param name="selectedAMSTag"></param>
        /// <param name="numberOfRecordsToFetch"></param>
        /// <returns></returns>
        public List<MVReport> GetReportsFromAMSTag(string selectedAMSTag, int numberOfRecordsToFetch)
        {
            // The newest reports by DateTime come first, limited to numberOfRecordsToFetch.
            return (from record in _DalraLorContext.MVReport where record.AMSTag == selectedAMSTag orderby record.DateTime descending select record).Take(numberOfRecordsToFetch).ToList();
        }

        /// <summary>
        /// Will fetch the List of MVReports  for the given CPHartDeviceID and sensorSerialNumber using GetCollection() and returns the  List Collection.
        /// </summary>
        /// <param name="CPHartUniqueID"></param>
        /// <param name="sensorSerialNumber"></param>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public List<MVReport> GetCollection(string CPHartUniqueID, string sensorSerialNumber, int deviceType)
        {
            // Ordered by insertion (ROWID), newest first, rather than by DateTime.
            return _DalraLorContext.MVReport.Where(p => p.CPHartUniqueID == CPHartUniqueID && p.SensorSerialNumber == sensorSerialNumber).OrderByDescending(r => r.ROWID).ToList();
        }

        /// <summary>
        /// Will commit all the changes made to the DB using MVSnapOnContext.SubmitChanges()
        /// </summary>
        public void Save()
        {
            try
            {
                // ContinueOnConflict attempts every pending change and reports conflicts together
                // rather than stopping at the first.
                _DalraLorContext.SubmitChanges(ConflictMode.ContinueOnConflict);
            }
            catch (Exception ex)
            {

                // Errors are logged and not rethrown, so callers that rely on Save cannot detect a
                // failed write.
                Log.Error("MVDataContest->Save: Error while saving data to database", ex);
            }
        }

        /// <summary>
        /// Will close the database connection and dispose of the referenced objects.
        /// </summary>
        public void Dispose()
        {
            // After this, the context is null and every query or Add method throws. The instance
            // must not be reused.
            if (_DalraLorContext != null)
            {
                _DalraLorContext.Dispose();
                _DalraLorContext = null;
            }
            if (_report != null)
                _report = null;

            if (_testInfo != null)
                _testInfo = null;

            if (_deviceInfo != null)
                _deviceInfo = null;

            if (_data != null)
                _data = null;
        }
    }

    /// <summary>
    /// A collection of MVData
    /// </summary>

    public class MVDataCollection : System.Collections.ObjectModel.KeyedCollection<string, MVData>
    {
        /// <summary>
        /// Items are keyed by Name, so adding two items with the same Name throws.
        /// </summary>
        protected override string GetKeyForItem(MVData item)
        {
            return item.Name;
        }

        /// <summary>
        /// Will convert the MVDataCollection to List of MVData.
        /// </summary>
        /// <returns></returns>
        public List<MVData> GetMVDataAsList()
        {
            // Returns a new list in the collection's insertion order. Changes to the list do not
            // affect the collection.
            List<MVData> dataList = new List<MVData>();
            foreach (MVData data in this)
            {
                dataList.Add(data);
            }
            return dataList;
        }
    }
}
