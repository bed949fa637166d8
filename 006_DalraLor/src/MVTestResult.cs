/*
 * Shows meter verification results for one device and sensor. Load fetches the newest report from
 * the MeterVerificationContext. LoadGraph then gathers all reports, keeps one per run number and
 * passes them to MVGraphSetting to draw on the Pego chart, and SetMeterVerificationResult turns
 * the newest report's abort code and result into a localized status text. Call order matters:
 * UpdateView reads the _LatestReport that Load sets, and GetDataItemValue reads MVDataList, which
 * only SetMeterVerificationResult fills. Stored values are strings, and two static converters turn
 * them into typed values, one by invariant-culture rules and one by the current culture's rules.
 */
using DPI;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;
using Gigasoft.ProEssentials.Enums;
using MVSnapOnApp.UI;
using System;
using System.Collections.Generic;
using System.Data.Linq.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace DalraLor
{
    /// <summary>
    /// Create one per chart and call Load to fill it; the constructor only stores its inputs and
    /// sizes the chart.
    /// </summary>
    public class MVTestResult 
    {
        private Gigasoft.ProEssentials.Pego mvGraph = null;
        /// <summary>
        /// Compared with a report's SourceType to pick out reports whose source is this value.
        /// </summary>
        private const int  SnapOn_Initiated = 1;
        private MVReport _LatestReport;

        private bool IsLauchedFromPreviousTestResult;
        private DPI.Localization.IResourceProvider ResourceProvider;
        private MeterVerificationContext MeterVerificationContext;
        /// <summary>
        /// Starts as "0" but the constructor always replaces it, and it is the first key in every
        /// report lookup.
        /// </summary>
        string CPHartDeviceID = "0";

        private bool IsOnlineMV;
        private IDevice _Device;
        private IWidgetController _DeviceWidget;
        private string SensorSerialNumber="0";
        private string StatusText = "";
        /// <summary>
        /// Stays null until SetMeterVerificationResult runs, and GetDataItemValue returns an empty
        /// string while it is null or empty.
        /// </summary>
        private List<MVData> MVDataList;
        string[] header = {"RunNumber", 
                           "FCFStatus", 
                           "TimeInitiated", 
                           "LPONormalizedData", 
                           "RPONormalizedData", 
                           "AbortCode", 
                           "StateAtAbort", 
                           "StiffnessOutOfLimitsLPO", 
                           "StiffnessOutOfLimitsRPO", 
                           "DeviceTypeCode",
                           "SensorSerialNumber",
                           "SensorType"};
       
        /// <summary>
        /// Device is read at once for its ResourceProvider and InitializePego sizes mvGraph, so
        /// neither may be null.
        /// </summary>
        public MVTestResult(Gigasoft.ProEssentials.Pego MvGraph, IDevice Device, IWidgetController _IDeviceWidget,string HartDeviceID, string Sensorserialnum, MeterVerificationContext mvContext)
        {
            mvGraph = MvGraph;           
            _Device = Device;
            _DeviceWidget = _IDeviceWidget;
            ResourceProvider = Device.ResourceProvider;
            CPHartDeviceID = HartDeviceID;
            SensorSerialNumber = Sensorserialnum;
            MeterVerificationContext = mvContext;
            InitializePego();
        }

        public void InitializePego()
        {
            // Fixed pixel size, applied again each time InitializePego is called.
            mvGraph.Height = 600;
            mvGraph.Width = 674;
        }
       
        public void Load()
        {
            // Read on every Load, so it decides whether UpdateView draws the online or the offline
            // view.
            IsOnlineMV = _Device.IsFeatureEnabled("IsOnlineMV");
            _LatestReport = MeterVerificationContext.GetLatestReport(CPHartDeviceID, SensorSerialNumber, _Device.Identity.DeviceTypeCode); 
            // UpdateView casts ReportFormat to int, so a missing format is set to 0 first and the
            // cast gets a value.
            if (_LatestReport != null && _LatestReport.ReportFormat == null)
                _LatestReport.ReportFormat = 0;

            // Runs before SetNavigationWorkFlow because LoadGraph fills MVDataList, which the else
            // branch there reads through GetDataItemValue.
            LoadGraph();
         
            SetNavigationWorkFlow();
           
        }

        /// <summary>
        /// Takes one of two paths. The previous-result path scans every stored report for the first
        /// one whose source is SnapOn_Initiated and whose AbortCode is "0". The other path reads
        /// the abort code and device info of the newest report.
        /// </summary>
        private void SetNavigationWorkFlow()
        {
            if (IsLauchedFromPreviousTestResult)
            {
                var reportCollection = MeterVerificationContext.GetReportCollection(CPHartDeviceID, SensorSerialNumber,_Device.Identity.DeviceTypeCode);

                if (reportCollection != null && reportCollection.Count > 0)
                {
                    var PassTestResult = false;
                    foreach (var report in reportCollection)
                    {
                        // Fetches the item for each report from the context, not from MVDataList,
                        // so every report is checked against its own data.
                        var dataItem = MeterVerificationContext.GetMVData(report,"AbortCode");
                        if (report.SourceType == SnapOn_Initiated && dataItem.Value == "0")
                        {
                            PassTestResult = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                if (_LatestReport != null)
                {
                    StatusCode statusCode;
                    var abortCode = GetDataItemValue(_LatestReport, "AbortCode", out statusCode);
                    var deviceInfo = MeterVerificationContext.GetDeviceInfo(_LatestReport);
                }
            }
        }
        /// <summary>
        /// Builds a list with one report per run number and then sets the status text. When the
        /// context returns null, it logs and returns, so nothing is drawn and StatusText keeps its
        /// old value. An exception inside the loop skips both UpdateView and
        /// SetMeterVerificationResult.
        /// </summary>
        private void LoadGraph()
        {
            try
            {                
                var distinctRuns = new List<MVReport>();
                var reportCollection = MeterVerificationContext.GetReportCollection(CPHartDeviceID, SensorSerialNumber, _Device.Identity.DeviceTypeCode);

                if (reportCollection == null)
                {
                    DPI.Log.Error("Meter Verification Test result page reportCollection is Null");
                    return;
                }
                      
                // The first report for a run number wins, in collection order; for example, runs
                // 3, 3, 5 yield the first 3 and the 5. Null reports and reports with no run number
                // are skipped.
                foreach (var report in reportCollection)
                {
                    int runNumber = 0;
                    if (report != null)
                    {
                        if (report.RunNumber != null)
                        {
                            runNumber = report.RunNumber.Value;
                            // Calling .Value is fine here because only reports with a run number
                            // are ever added to distinctRuns.
                            if (!distinctRuns.Any(x => x.RunNumber.Value == runNumber))
                            {
                                distinctRuns.Add(report);
                            }
                        }
                    }
                }    
                UpdateView(distinctRuns);                
                SetMeterVerificationResult();

            }
            catch (Exception e)
            {
                DPI.Log.Error("Meter Verification Test result page LoadGraph fuction error", e);

            }

        }

        /// <summary>
        /// The status text has three outcomes. An abort code other than "0", including an empty one
        /// from a missing item, gives Abort_Text. A code of "0" with a true Result gives the pass
        /// message, and a code of "0" with a null or false Result gives the fail message.
        /// </summary>
        private void SetMeterVerificationResult()
        {
            try
            {
                if (_LatestReport != null)
                {
                    StatusCode statusCode = StatusCode.Good;
                    var testResLatestReport = _LatestReport.Result;
                    // Must run before GetDataItemValue, which looks items up only in this list.
                    MVDataList = MeterVerificationContext.GetMVDataListForReport(_LatestReport.ID);
                    var abortCode = GetDataItemValue(_LatestReport, "AbortCode", out statusCode);
                    if (abortCode == "0")   //Abort Code is also 0 Good operation
                    {
                        if (testResLatestReport != null &&  testResLatestReport.Value)
                        {
                            StatusText = ResourceProvider.GetString("MeterVerificationPassMessage");
                        }
                        else
                        {
                            StatusText = ResourceProvider.GetString("MeterVerificationFailMessage");
                        }
                    }
                    else
                    {
                        StatusText = ResourceProvider.GetString("Abort_Text");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("DalraLor.SetMeterVerificationResult - Exception Captured", ex);
            }
        }

        /// <summary>
        /// Reads a named item as a float by first rewriting the invariant-format text in the
        /// current culture and then parsing with the current culture. For example, "1.5" becomes
        /// "1,5" under a comma-decimal culture and then parses to 1.5. A missing or unparsable item
        /// gives 0. The report's full data list is fetched again on every call.
        /// </summary>
        private float GetDataSetValue(MVReport report,string itemName)  
        {
            float dataSetValue = 0;
            var item = MeterVerificationContext.GetMVDataListForReport(report.ID).Where(r => r.Name == itemName).FirstOrDefault();
            if (item != null)
            {
                float value = 0;
                float.TryParse(LanguageNeutralConvertor.ConvertValueToSystemLocale(item.Value).ToString(), out value);
                return value;
            }
            return dataSetValue;
        }

        /// <summary>
        /// Each call builds a new MVGraphSetting from the latest report's format. The feature flag
        /// read in Load decides whether the online or the offline drawing gets the runs. Errors are
        /// logged here and do not reach LoadGraph.
        /// </summary>
        private void UpdateView(List<MVReport> reportCollection) 
        {
            try
            {
                MVGraphSetting mvGraphSetting = new MVGraphSetting(mvGraph, ResourceProvider, _Device.FDADeviceConfiguration,
                    MeterVerificationContext, (int)_LatestReport.ReportFormat, false);
                if (IsOnlineMV)
                {
                    mvGraphSetting.OnlineSupport(reportCollection);
                }
                else
                {
                    mvGraphSetting.OfflineDevice(reportCollection);
                }
            }
            catch (Exception e)
            {
                DPI.Log.Error("Meter Verification Test result page UpdateView fuction error", e);
            }

        }
       

        /// <summary>
        /// Looks the item up in MVDataList, the latest report's data, not in the report passed in,
        /// and always sets statusCode to Good. When the device has a definition for the item, the
        /// text goes through the invariant converter and comes back as the converted value's
        /// ToString. Otherwise the raw text is returned, and a missing item gives an empty string.
        /// </summary>
        public string GetDataItemValue(MVReport report, string itemName, out StatusCode statusCode)
        {
            statusCode = StatusCode.Good;

            MVData item = null;
            if (MVDataList != null && MVDataList.Count > 0)
            {
                item = MVDataList.Where( I => I.Name == itemName).FirstOrDefault(); 
            }
            if (item != null)
            {
                var itemDefinition = _Device.GetVariableDefinition(itemName);
                if (itemDefinition != null)
                {
                    object nativeValue;
                    LanguageNeutralConvertor.ConvertValueToNativeType(itemDefinition.DataType, item.Value, out nativeValue);
                    return nativeValue.ToString();
                }
                return item.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike GetDataItemValue, this fetches the item for the given report from the context and
        /// converts it with current-culture rules.
        /// </summary>
        public string GetDataItemValueAsLocaleFormat(MVReport report, string itemName, out StatusCode statusCode)
        {
            statusCode = StatusCode.Good;
            var item = MeterVerificationContext.GetMVData(report, itemName);
            if (item != null)
            {
                var itemDefinition = _Device.GetVariableDefinition(itemName);
                if (itemDefinition != null)
                {
                    object nativeValue;
                    SystemLanguageConvertor.ConvertValueToNativeType(itemDefinition.DataType, item.Value, out nativeValue);
                    return nativeValue.ToString();
                }
                return item.Value;
            }
            return string.Empty;
        }

        //For saving graph image as bmp
        private void SaveAsBMP(Control control)
        {
            // The bitmap matches the control's current size, so the image has the size the control
            // has at the moment of the call.
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(
                control.Width, control.Height);
            control.DrawToBitmap(bmp,
                new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height));
            // A second bitmap of the same size is built from the drawn one, and that copy is what
            // gets written.
            System.Drawing.Bitmap bmpTemp =
                new System.Drawing.Bitmap(bmp, bmp.Width, bmp.Height);
            // Fixed file name in the common application data folder, so each call overwrites the
            // last image.
            bmpTemp.Save(SnapOnApplication.GetCommonAppDataPath("") + @"\SIGraph.gif");
            bmpTemp.Dispose();
        }
    }

    /// <summary>
    /// Every conversion here uses the invariant culture, so stored text parses the same way
    /// whatever the machine's regional settings are.
    /// </summary>
    public static class LanguageNeutralConvertor
    {
        static System.Globalization.CultureInfo _CultureInfo = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Uses only the definition's DataType, so the definition must not be null.
        /// </summary>
        public static bool ConvertValueToNativeType(SOLRELIO.Common.VariableDefinition itemDefinition, object sourceData, out object value)
        {
            bool success = ConvertValueToNativeType(itemDefinition.DataType, sourceData, out value);
            return success;
        }

        /// <summary>
        /// Turns invariant-format numeric text into the current culture's format; for example,
        /// "1234.5" becomes "1234,5" under a comma-decimal culture. On success it returns a string.
        /// Null comes back as null, and non-numeric input is logged and returned as it came in.
        /// </summary>
        public static object ConvertValueToSystemLocale(object value)
        {
            if (value != null)
            {
                try
                {
                    value = Convert.ToDouble(Convert.ToString(value, _CultureInfo),
                        _CultureInfo).ToString();

                }
                catch (Exception ex)
                {
                    DPI.Log.Error(String.Format("Exception occurred while converting data {0} and error {1}",
                         value, ex));
                    return value;
                }
                return value;
            }
            else
                return value;

        }

        /// <summary>
        /// Sets value to the input before converting, so an unsupported type or a skipped case
        /// hands back the original object. Null input returns false with a null value. An unknown
        /// type is logged but still returns true. Any conversion exception, including one from a
        /// null dataType, returns false.
        /// </summary>
        public static bool ConvertValueToNativeType(string dataType, object sourceData, out object value)
        {
            bool success = true;
            value = sourceData;
            if (sourceData == null)
            {
                return false;
            }
            try
            {
                switch (dataType.ToLower())
                {
                    // The text "1" and "0" are checked first, and other text such as "True" falls
                    // to Convert.ToBoolean.
                    case "bool":
                        {
                            if (sourceData.ToString() == "1")
                                value = true;
                            else if (sourceData.ToString() == "0")
                                value = false;
                            else
                                value = Convert.ToBoolean(sourceData, _CultureInfo);
                            break;
                        }
                    case "byte": value = Convert.ToByte(sourceData, _CultureInfo); break;
                    case "int32":
                    case "int": value = Convert.ToInt32(sourceData, _CultureInfo); break;
                    // Text with a comma is left unconverted, because invariant parsing treats the
                    // comma as a group separator and would read "1,5" as 15. Such text stays a
                    // string and success is still true.
                    case "float": if (sourceData.ToString().Contains(',')) break; value = Convert.ToSingle(sourceData, _CultureInfo); break;
                    case "uint32": value = Convert.ToUInt32(sourceData, _CultureInfo); break;
                    case "int16": value = Convert.ToInt16(sourceData, _CultureInfo); break;
                    // Uses TryParse, so out-of-range text such as "70000" keeps its original value
                    // with no exception, and success stays true.
                    case "uint16": ushort myUshort; var success1 = ushort.TryParse(sourceData.ToString(), System.Globalization.NumberStyles.Integer, _CultureInfo, out myUshort); value =success1 ? myUshort: sourceData; break;
                    case "string": value = Convert.ToString(sourceData, _CultureInfo); break;
                    case "double": if (sourceData.ToString().Contains(',')) break; value = Convert.ToDouble(sourceData, _CultureInfo); break;
                    case "int64": value = Convert.ToInt64(sourceData, _CultureInfo); break;
                    case "uint64": value = Convert.ToUInt64(sourceData, _CultureInfo); break;
                    case "datetime": value = sourceData; break;
                    // The mask 16777215 keeps only the low 24 bits; for example, 16777217 becomes
                    // 1.
                    case "uint24":
                        {
                            uint tmp = Convert.ToUInt32(sourceData, _CultureInfo);
                            value = Convert.ToUInt32(tmp & 16777215, _CultureInfo);
                            break;
                        }
                    case "int24":
                        {
                            int tmp = Convert.ToInt32(sourceData, _CultureInfo);
                            // Keeps the low 24 bits and sign-extends them. For example, -1 stays -1
                            // and 16777215 becomes -1.
                            value = Convert.ToInt32((tmp << 8) >> 8, _CultureInfo);
                            break;
                        }
                    default: DPI.Log.Error(string.Format("Data type {0} not supported to convert the data", dataType)); break;
                }
            }
            catch (System.Exception ex)
            {
                success = false;
                DPI.Log.Error(string.Format("Exception occurred while converting data, type = {0}",
                    dataType), ex);
            }
            return success;
        }
    }

    /// <summary>
    /// Calls Convert without a format provider, so parsing follows the current culture, and a comma
    /// can act as the decimal separator here.
    /// </summary>
    public static class SystemLanguageConvertor
    {
        public static bool ConvertValueToNativeType(SOLRELIO.Common.VariableDefinition itemDefinition, object sourceData, out object value)
        {
            bool success = ConvertValueToNativeType(itemDefinition.DataType, sourceData, out value);
            return success;
        }

        /// <summary>
        /// Has no null check. For null input, Convert.ToInt32 gives 0 and returns true, while the
        /// bool case throws on ToString and returns false. Unknown types are logged and return true
        /// with the value unchanged.
        /// </summary>
        public static bool ConvertValueToNativeType(string dataType, object sourceData, out object value)
        {
            bool success = true;
            value = sourceData;
            try
            {
                switch (dataType.ToLower())
                {

                    case "bool":
                        {
                            if (sourceData.ToString() == "1")
                                value = true;
                            else if (sourceData.ToString() == "0")
                                value = false;
                            else
                                value = Convert.ToBoolean(sourceData);
                            break;
                        }
                    case "byte": value = Convert.ToByte(sourceData); break;
                    case "int32":
                    case "int": value = Convert.ToInt32(sourceData); break;
                    // No comma check, unlike the invariant version, because under a comma-decimal
                    // culture "1,5" is meant to parse as 1.5.
                    case "float": value = Convert.ToSingle(sourceData); break;
                    case "uint32": value = Convert.ToUInt32(sourceData); break;
                    case "int16": value = Convert.ToInt16(sourceData); break;
                    // Convert.ToUInt16 throws on out-of-range text, so this returns false where
                    // the invariant version keeps the source and returns true.
                    case "uint16": value = Convert.ToUInt16(sourceData); break;
                    case "string": value = Convert.ToString(sourceData); break;
                    case "double": value = Convert.ToDouble(sourceData); break;
                    case "int64": value = Convert.ToInt64(sourceData); break;
                    case "uint64": value = Convert.ToUInt64(sourceData); break;
                    case "datetime": value = sourceData; break;
                    case "uint24":
                        {
                            uint tmp = Convert.ToUInt32(sourceData);
                            value = Convert.ToUInt32(tmp & 16777215);
                            break;
                        }
                    case "int24":
                        {
                            int tmp = Convert.ToInt32(sourceData);
                            value = Convert.ToInt32((tmp << 8) >> 8);
                            break;
                        }
                    default: DPI.Log.Error(string.Format("Data type {0} not supported to convert the data", dataType)); break;
                }
            }
            catch (System.Exception ex)
            {
                success = false;
                DPI.Log.Error(string.Format("Exception occurred while converting data, type = {0}",
                    dataType), ex);
            }
            return success;
        }
    }
}
