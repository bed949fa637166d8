/*
 * Turns stored meter verification reports into history rows for MCMeterHistory.
 * RetrievePreviousMVData walks the reports from highest ROWID down and reads each report's data
 * items through GetDataItemValue. It decides Pass, Fail or Abort along one of two paths chosen by
 * device type code, then appends a HistoryStatusTable with a status text and an image URI to
 * historyLogMV. Abort rows also add their status text and correction message to
 * HistoryAbortDictionary, which the view reads when a Reason cell is clicked. The configuration
 * and resource provider passed in are kept in fields that GetDataItemValue, CheckReason and the
 * status lookups use afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DPI;
using DPI.Localization;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SOLRELIO.UI;
using System.IO;
using System.Windows;
using SciChart.Core.Extensions;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;

namespace DalraLor
{
    public class MCMeterHistoryViewModel : BaseModel
    {
        
        /// <summary>
        /// Given by the constructor. When it is null, no background worker is created.
        /// </summary>
        public MCMeterHistory View;
        
        MeterVerificationContext _dbContext;
        public FDADeviceConfiguration _FDADeviceConfiguration;
        private List<HistoryStatusTable> _lstHistoryLog;
        /// <summary>
        /// Created once in the constructor and never replaced by RetrievePreviousMVData, so rows
        /// from repeated calls accumulate here.
        /// </summary>
        ObservableCollection<HistoryStatusTable> _historyLogMV;
        IResourceProvider _ResourceProvider;
        public List<MVReport> _AllReports;

        /// <summary>
        /// Created by LoadCollection with cancellation enabled, and released by StopThread.
        /// </summary>
        public BackgroundWorker MCHistoryStatus = null;

        public AMSDeviceIdentity _Identity;
        private bool _IsSort = false;
        public List<HistoryStatusTable> sorted;
        /// <summary>
        /// The setter raises a change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsSort
        {
            get { return _IsSort; }
            set { _IsSort = value; OnPropertyChanged("IsSort"); }
        }

        /// <summary>
        /// Rebuilt on each RetrievePreviousMVData call. Keys are abort status texts with periods
        /// removed; values are the matching correction messages.
        /// </summary>
        public Dictionary<string, string> HistoryAbortDictionary { get; set; }

        public SOLRELIO.UI.IDeviceWidget _DeviceWidget { get; set; }
        public List<HistoryStatusTable> lstHistoryLog
        {
            get
            {
                return _lstHistoryLog;
            }
            set
            {
                _lstHistoryLog = value;
                OnPropertyChanged("lstHistoryLog");
            }
        }

        public ObservableCollection<HistoryStatusTable> historyLogMV
        {
            get
            {
                return _historyLogMV;
            }
            set
            {
                _historyLogMV = value;
                OnPropertyChanged("historyLogMV");
            }
        }

        /// <summary>
        /// A null widget leaves _DeviceWidget unset, and LoadCollection runs only when a view is
        /// given.
        /// </summary>
        public MCMeterHistoryViewModel(SOLRELIO.UI.IDeviceWidget DeviceWidget, MCMeterHistory _MeterStatusView)
        {

            View = _MeterStatusView;
            _lstHistoryLog = new List<HistoryStatusTable>();
            _historyLogMV = new ObservableCollection<HistoryStatusTable>();
            _dbContext = new MeterVerificationContext();

            if (DeviceWidget != null)
            {
                _DeviceWidget = DeviceWidget;
            }

            if (View != null)
            {
                LoadCollection();
            }
        }

        public void LoadCollection()
        {

            MCHistoryStatus = new BackgroundWorker();
            MCHistoryStatus.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Builds rows for up to noOfRecordsToFetch reports. With id "MeterStatus" every report is
        /// eligible; any other id skips reports until the one with that ID. The limit counts
        /// reports examined, including those without a run number, which add no row. So 20 reports
        /// of which 3 lack a run number yield 17 rows.
        /// </summary>
        public ObservableCollection<HistoryStatusTable> RetrievePreviousMVData(String id, int noOfRecordsToFetch, List<MVReport> _AllReports, IResourceProvider ResourceProvider, FDADeviceConfiguration FDADeviceConfiguration)
        {
            // Stored first because GetDataItemValue reads _FDADeviceConfiguration for the variable
            // definitions of every item below.
            _FDADeviceConfiguration = FDADeviceConfiguration;
            this._ResourceProvider = ResourceProvider;

            this._dbContext = new MeterVerificationContext();
            string StatusString = string.Empty;
            HistoryAbortDictionary = new Dictionary<string, string>();
            // A null report list throws inside ReportCollwithOutBaseLinCnt. An empty one reaches
            // the check below, and the method returns null.
            this._AllReports = ReportCollwithOutBaseLinCnt(_AllReports).OrderByDescending(x => x.ROWID).ToList();
            int count = 0;

            if (this._AllReports != null && this._AllReports.Count > 0)
            {
                bool idSeen = false;
                foreach (MVReport MVReport in this._AllReports)
                {
                    // Once the matching ID is seen, idSeen stays true, so that report and every
                    // older one after it are listed.
                    if (id != "MeterStatus")
                    {
                        if (MVReport.ID == id)
                        {
                            idSeen = true;

                        }

                        if (idSeen == false)
                        {
                            continue;
                        }
                    }

                    count = count + 1;
                    SOLRELIO.Common.StatusCode status;
                    if (MVReport.RunNumber != null)
                    {
                        string reason = string.Empty;
                        string Result = string.Empty;
                        string resultText = string.Empty;
                        // A report with no SourceType reads the default value here.
                        MVReportSource SourceType = (MVReportSource)MVReport.SourceType.GetValueOrDefault();

                        int smvResult;
                        int RunNumber = MVReport.RunNumber.Value;
                        // The current time is kept only when the Unix-time branch finds no
                        // FCFVDatalog_TimeInitiated item.
                        DateTime TimeInitiated = DateTime.Now;

                        double valletNormal= GetDataItemValue<double>(MVReport, "FCFVDatalog_LPONormalizedData", out status);
                        double rightNormal= GetDataItemValue<double>(MVReport, "FCFVDatalog_RPONormalizedData", out status);

                        // MVState counts as true only when it was read with Good status, because a
                        // missing item converts -1 to true.
                        bool state = GetDataItemValue<bool>(MVReport, "MVState", out status) && status == SOLRELIO.Common.StatusCode.Good;
                        // A missing AbortCode, StateAtAbort or DeviceTypeCode comes back as -1.
                        // status is overwritten by each call, so after these lines it describes
                        // DeviceTypeCode only.
                        int AbortCode = GetDataItemValue<int>(MVReport, "AbortCode", out status);
                        int StateAtLastAbort = GetDataItemValue<int>(MVReport, "StateAtAbort", out status);
                        int DeviceTypeCode = GetDataItemValue<int>(MVReport, "DeviceTypeCode", out status);
                        
                        //-1 values represents that the states are not initialized previously.
                        if (StateAtLastAbort == -1)
                        {
                            // Falls back to the AbortStatus item when StateAtAbort is missing.
                            StateAtLastAbort = GetDataItemValue<int>(MVReport, "AbortStatus", out status);
                        }

                        // A missing FRF_MV_OUTPUT comes back as the text "-1", which
                        // ushort.TryParse rejects. That leaves FailStringResult at 0, so
                        // CheckReason gives the unknown reason.
                        string IsFail = GetDataItemValue<string>(MVReport, "FRF_MV_OUTPUT", out status);
                        ushort FailStringResult = 0;
                        ushort.TryParse(IsFail, out FailStringResult);

                        // Reports with any of these five type codes take the second branch, which
                        // uses a Unix time item and the report's own Result. All other codes,
                        // including a missing type code of -1, decode FCFVDatalog_Status.
                        if ((DeviceTypeCode != 8006) && (DeviceTypeCode != 8007) && (DeviceTypeCode != 22272) && (DeviceTypeCode != 8011) && (DeviceTypeCode != 8012))
                        {
                            TimeInitiated = ((IComparable)MVReport.DateTime).ToDateTime();
                            int result = GetDataItemValue<int>(MVReport, "FCFVDatalog_Status", out status);

                            if (result != -1)
                            {
                                // FCFVDatalog_Status packs the abort code in bits 0 to 3, the
                                // state in bits 4 to 6 and the fail flag in bit 7. Example: 0x23
                                // gives AbortCode 3 and state 2, so Abort. 0x85 gives AbortCode 5
                                // and state 0, and bit 7 makes it Fail. The decoded AbortCode
                                // replaces the stored one for the abort message lookup below.
                                AbortCode = result & 0x0F;
                                StateAtLastAbort = (result >> 4) & 0x07;
                                if (StateAtLastAbort != 0)
                                {
                                    Result = _ResourceProvider.GetString("Abort");
                                    smvResult = Convert.ToUInt16(SMVResult.Abort);
                                }
                                else
                                {
                                    Result = (result & 0x80) == 0x80 ? _ResourceProvider.GetString("Fail") : _ResourceProvider.GetString("Pass");
                                    smvResult = (result & 0x80) == 0x80 ? Convert.ToUInt16((int)SMVResult.Fail) : Convert.ToUInt16((int)SMVResult.Pass);
                                }
                            }
                            else
                            {
                                // Without FCFVDatalog_Status, only AbortCode 0 with state 16
                                // counts as a finished run. Any other pair, including the -1
                                // values of missing items, becomes Abort.
                                if (AbortCode == 0 && StateAtLastAbort == 16)
                                {
                                    Result = state ? _ResourceProvider.GetString("Pass") : _ResourceProvider.GetString("Fail");
                                    smvResult = state ? Convert.ToUInt16((int)SMVResult.Pass) : Convert.ToUInt16((int)SMVResult.Fail);
                                }
                                else
                                {
                                    Result = _ResourceProvider.GetString("Abort");
                                    smvResult = Convert.ToUInt16((int)SMVResult.Abort);
                                }
                            }

                            resultText = Result;
                        }
                        else
                        {
                            // The raw stored value is used here without GetDataItemValue
                            // conversion. Text that does not parse leaves 0, so the row shows the
                            // Unix epoch itself.
                            MVData TimeUTC = _dbContext.GetMVData(MVReport, "FCFVDatalog_TimeInitiated");
                            if (TimeUTC != null)
                            {
                                long xUTCTime;
                                Int64.TryParse(TimeUTC.Value, out xUTCTime);
                                TimeInitiated = FromUnixTime(xUTCTime);
                            }

                            if ((AbortCode == 0 && StateAtLastAbort == 16) || (DeviceTypeCode == 8011 && AbortCode == 0 && StateAtLastAbort == 15))
                            {
                                // The report's own Result takes precedence over the MVState item
                                // whenever it is set.
                                if (MVReport.Result != null)
                                {
                                    Result = Convert.ToBoolean(MVReport.Result) ? _ResourceProvider.GetString("Pass") : _ResourceProvider.GetString("Fail");
                                    smvResult = Convert.ToBoolean(MVReport.Result) ? Convert.ToUInt16((int)SMVResult.Pass) : Convert.ToUInt16((int)SMVResult.Fail);
                                }
                                else
                                {
                                    Result = Convert.ToBoolean(state) ? _ResourceProvider.GetString("Pass") : _ResourceProvider.GetString("Fail");
                                    smvResult = Convert.ToBoolean(state) ? Convert.ToUInt16((int)SMVResult.Pass): Convert.ToUInt16((int)SMVResult.Fail);
                                }
                                resultText = Result;
                            }
                            else
                            {
                                Result = _ResourceProvider.GetString("Abort");
                                resultText = Result;
                                smvResult = Convert.ToUInt16((int)SMVResult.Abort);
                            }


                        }
                    
                        // Each case replaces resultText with a file URI for the row image, so the
                        // localized word survives only in Result.
                        switch (smvResult)
                        {
                            case (int)SMVResult.Pass:
                                {
                                    StatusString = _ResourceProvider.GetString("MeterStatusPassResult");
                                    resultText = SnapOnApplication.GetAbsoultePath("AppData/Images/ticks_new.png");
                                    resultText = "File:///" + resultText;
                                    break;
                                }
                            case (int)SMVResult.Fail:
                                {
                                    StatusString = CheckReason(FailStringResult, _ResourceProvider);
                                    resultText = SnapOnApplication.GetAbsoultePath("AppData/Images/cancel_new.png");
                                    resultText = "File:///" + resultText;

                                    break;
                                }
                            case (int)SMVResult.Abort:
                                {
                                    // Type code 8011 reads its abort and correction texts from its
                                    // own enumeration groups. Each lookup returns an empty string
                                    // when the group or code is not defined.
                                    if (DeviceTypeCode == 8011)
                                    {
                                        StatusString = GetMeterVerificationStausString("4200AbortCodeMessages", AbortCode.ToString(), _ResourceProvider, FDADeviceConfiguration);
                                        reason = GetMeterVerificationStausString("4200AbortCodeCorrectionMessages", AbortCode.ToString(), _ResourceProvider, FDADeviceConfiguration);
                                    }
                                    else
                                    {
                                        StatusString = GetMeterVerificationStausString("AbortCodeMessage", AbortCode.ToString(), _ResourceProvider, FDADeviceConfiguration);
                                        reason = GetMeterVerificationStausString("AbortCodeCorrectionMessage", AbortCode.ToString(), _ResourceProvider, FDADeviceConfiguration);
                                    }
                                
                                    // Periods are removed before StatusString becomes both the
                                    // row's Reason and the dictionary key. This keeps the two
                                    // equal for the lookup in ShowHyperLinkPopUp.
                                    StatusString = StatusString.Replace(".", string.Empty);

                                    // Only the first correction message per status text is kept.
                                    // Abort codes 0 and 1 are never added, so their rows open no
                                    // message.
                                    if (!HistoryAbortDictionary.ContainsKey(StatusString) && (AbortCode != 0) && (AbortCode != 1))
                                    {
                                        HistoryAbortDictionary.Add(StatusString, reason);
                                    }

                                    resultText = SnapOnApplication.GetAbsoultePath("AppData/Images/exclamatory_new.png");
                                    resultText = "File:///" + resultText;
                                    break;
                                }
                        }
                        // Arguments map as image URI to SMVResult, localized result word to
                        // ResultText, and status text to Reason.
                        HistoryStatusTable hsObj = ProcessData(RunNumber, TimeInitiated, resultText, Result, StatusString);
                        if (hsObj != null)
                        {
                            historyLogMV.Add(hsObj);
                            // The row limit is checked after a row has been added.
                            if (count == noOfRecordsToFetch)
                            {
                                break;
                            }
                        }
                    }
                    // Also stops when the limit is reached on a report that had no run number and
                    // so added no row.
                    if (count == noOfRecordsToFetch)
                    {
                        break;
                    }
                }
                
                // Returns the instance's collection, which still holds rows from earlier calls on
                // this view model.
                return historyLogMV;
            }
            return null;
        }

        /// <summary>
        /// Returns a new list of every report ordered by ROWID from highest to lowest; nothing is
        /// filtered out. A null argument throws ArgumentNullException from OrderByDescending.
        /// </summary>
        public List<MVReport> ReportCollwithOutBaseLinCnt(List<MVReport> _AllRepots)
        {
            List<MVReport> LisTypeReports = new List<MVReport>();
            foreach (MVReport Report in _AllRepots.OrderByDescending(x => x.ROWID))
            {
                LisTypeReports.Add(Report);
            }
            return LisTypeReports;
        }

        /// <summary>
        /// To Process the data of the report for display in Listview.
        /// </summary>
        private HistoryStatusTable ProcessData(int RunNumber, DateTime InitiatedTime, string SMVResult, string ResultText, string Reason)
        {
            HistoryStatusTable hsObj = new HistoryStatusTable()
            {
                RunNumber = RunNumber,
                DateTime = InitiatedTime,
                SMVResult = SMVResult,
                ResultText = ResultText,
                Reason = Reason
            };
            return hsObj;
        }

        /// <summary>
        /// Masks with 0x7FC0, keeping bits 6 to 14, and matches only a single remaining bit.
        /// Example: 0x0105 masks to 0x100 and yields the MV_FAIL_CORR text. 0x0140 leaves two bits
        /// and yields "unknown", as does 0.
        /// </summary>
        public string CheckReason(int FailedBit, IResourceProvider ResourceProvider)
        {
            this._ResourceProvider = ResourceProvider;

            string status = string.Empty;
            switch (Convert.ToUInt16(FailedBit) & 0x7FC0)
            {
                case 0x40:
                    {
                        status = _ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_TOO_HIGH);
                        break;
                    }
                case 0x80:
                    {
                        status = _ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_COAT_CORR);
                        break;
                    }
                case 0x100:
                    {
                        status = _ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_CORR);
                        break;
                    }
                case 0x200:
                    {
                        status = _ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_DAMAGE);
                        break;
                    }
                case 0x400:
                    {
                        status = _ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_COAT_DAMAGE);
                        break;
                    }
                case 0x800:
                    {
                        status = _ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_CORR_ER);
                        break;
                    }
                case 0x1000:
                    {
                        status = _ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_COAT);
                        break;
                    }
                case 0x2000:
                case 0x4000:
                case 0x8000:
                    {
                        status = _ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_UNDEF_13_14_15);
                        break;
                    }

                default:
                    status = _ResourceProvider.GetString("unknown");
                    break;

            }
            return status;
        }

        /// <summary>
        /// Collects Status Text from XML Database.
        /// </summary>
        private string GetMeterVerificationStausString(String groupName, String code, IResourceProvider ResourceProvider, FDADeviceConfiguration FDADeviceConfiguration)
        {
            this._ResourceProvider = ResourceProvider;
            EnumerationDefinition statusGroup = FDADeviceConfiguration.GetEnumeration(groupName);
            if (statusGroup != null)
            {
                EnumItemDefinition statusItem = statusGroup.GetItemMatchingValue(code);
                if (statusItem != null)
                {
                    return _ResourceProvider.GetString(statusItem.Label);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// A missing or empty value returns -1 converted to T. With T as bool that is true.
        /// </summary>
        public T GetDataItemValue<T>(MVReport report, string itemName, out SOLRELIO.Common.StatusCode statusCode) where T : IConvertible
        {
            statusCode = SOLRELIO.Common.StatusCode.Good;
            MVData dataItem = _dbContext.GetMVData(report, itemName);
            if (dataItem == null || string.IsNullOrEmpty(dataItem.Value))
            {
                statusCode = SOLRELIO.Common.StatusCode.Bad;
                return ConvertTo<T>(-1);
            }

            if (dataItem != null)
            {
                VariableDefinition variableDefinition = GetVariableDefinition(dataItem.Name, _FDADeviceConfiguration);
                if (variableDefinition != null)
                {
                    object value;
                    LanguageNeutralConvertor.ConvertValueToNativeType(variableDefinition.DataType, dataItem.Value, out value);
                    dataItem.Value = value.ToString();
                }
                else
                {
                    return ConvertTo<T>(dataItem.Value);
                }
            }
            return ConvertTo<T>(dataItem.Value);
        }

        /// <summary>
        /// Uses Convert.ChangeType with the current culture. -1 becomes -1.0 for double, "-1" for
        /// string and true for bool.
        /// </summary>
        public T ConvertTo<T>(Object sourceValue) where T : IConvertible
        {
            return (T)Convert.ChangeType(sourceValue, typeof(T));
        }

        /// <summary>
        /// Any exception while reading variableSection, such as a failed cast of the configuration,
        /// is logged and becomes null. GetDataItemValue then converts the raw text.
        /// </summary>
        public VariableDefinition GetVariableDefinition(String name, FDADeviceConfiguration FDADeviceConfiguration)
        {
            try
            {
                SOLRELIO.Configuration.ConfigurationElement variables = (SOLRELIO.Configuration.ConfigurationElement)((SOLRELIO.Configuration.Configuration)(FDADeviceConfiguration)).GetSection("variableSection");
                return variables.GetElement(name) as VariableDefinition;
            }
            catch (Exception ex)
            {
                Log.Error("Execption caught in MCMeterHistoryViewModel::GetVariableDefinition" + ex);
            }
            return null;
        }

        /// <summary>
        /// Counts seconds from the Unix epoch in UTC, so 86400 gives one day after the epoch.
        /// Values far outside the DateTime range throw ArgumentOutOfRangeException.
        /// </summary>
        DateTime FromUnixTime(long unixTime)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddSeconds(unixTime);
        }
        /// <summary>
        /// A second call finds the worker null and does nothing.
        /// </summary>
        public void StopThread()
        {
            if (MCHistoryStatus != null)
            {
                MCHistoryStatus.CancelAsync();
                MCHistoryStatus.Dispose();
                MCHistoryStatus = null;
            }
        }
        /// <summary>
        /// Empties lstHistoryLog and HistoryAbortDictionary and drops the view reference.
        /// historyLogMV, which the grid may still show, is left as is.
        /// </summary>
        public void Dispose()
        {

            if (lstHistoryLog != null)
            {
                lstHistoryLog.Clear();
                lstHistoryLog = null;
            }

            if (HistoryAbortDictionary != null)
            {
                HistoryAbortDictionary.Clear();
                HistoryAbortDictionary.Clear();
            }

            if (View != null)
            {
                this.View = null;
            }
        }
    }
}
