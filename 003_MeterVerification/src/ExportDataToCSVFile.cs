/*
 * Exports the stored meter verification history of the connected device to a tab-delimited UTF-16
 * text file with a .csv extension. Execute asks for a file name through a save dialog and then
 * blocks until ExportToCSV finishes. ExportToCSV can also be called directly with a path and an
 * auto-save flag. The file holds a device-information block read live from the device, then one
 * line of localized column headers with customer units, then one row per stored report built by
 * WriteData. Cells of a row collect in a shared StringBuilder through AppendValueToRow, and most
 * cell values pass through GetValueSpecificToCurrentReport, which also writes shared fields such
 * as value and the raw output and abort codes. Failures are logged rather than thrown, so a caller
 * cannot tell a failed export from a good one.
 */
using DPI;
using SOLRELIO.Common;
using SOLRELIO.Data;
using DPI.DeviceUI;
using DPI.Localization;
using SOLRELIO.DortaTro;
using DalraLor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SOLRELIO.UI;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;
using System.Globalization;
using SOLRELIO.Network;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MeterVerification.Tests")]

namespace MeterVerification
{
    /// <summary>
    /// Per-export state lives in fields, including the row buffer, the delimiter and the last value
    /// read, so one instance handles one export at a time.
    /// </summary>
    public class ExportDataToCSVfile : OperationBase, IOperation, IDisposable
    {
            
       public string ZeroChangeDetails;
        private IWidgetController _Controller;
        private AMSDeviceIdentity _Identity;
        private IResourceProvider ResourceProvider;
        /// <summary>
        /// Refreshed from the device's IsMCSupported feature flag at the start of each ExportToCSV
        /// call.
        /// </summary>
        private bool _isMCSupported;
        /// <summary>
        /// Last normalized RPO and LPO values stored by SaveRpoLpoValue as floats; a failed parse
        /// leaves 0.
        /// </summary>
        private float rpoValue;
        private float lpoValue;
        IDevice _Device;
        /// <summary>
        /// Computed once in the constructor from the identity's device type code (8006, 8007 or
        /// 22272). GetDeviceUID and GetTimeZone read this field, while GetSMVResult and GetMVStatus
        /// run the check again.
        /// </summary>
        private bool _is5700FamilyDevice = false;

        private FDADeviceConfiguration _FDADeviceConfiguration;
        /// <summary>
        /// Loaded lazily from the generic FDA XML file on first read and then reused; assigning
        /// null makes the next read load it again. It supplies the unit, abort-code and variable
        /// definitions used by GetUnitText, GetEnumStringForCode and GetVariableDefinition.
        /// </summary>
        public FDADeviceConfiguration FDADeviceConfiguration
        {
            get
            {
                if (_FDADeviceConfiguration == null)
                {
                    _FDADeviceConfiguration = new FDADeviceConfiguration();
                    _FDADeviceConfiguration.Load(SnapOnApplication.GetAbsoultePath("\\AppData\\Devices\\Generic\\FDA\\FDA_Generic.xml"));
                }
                return _FDADeviceConfiguration;
            }
            set { _FDADeviceConfiguration = value; }
        }
        /// <summary>
        /// Row buffer: AppendValueToRow adds quoted cells to it, and WriteData writes and clears it
        /// once per report, so it is cleared only after a complete row is written.
        /// </summary>
        private StringBuilder data = new StringBuilder();
        /// <summary>
        /// DELIMETER used when exported file to CSV format.
        /// </summary>
        private string DELIMETER = string.Empty;
        /// <summary>
        /// Receives the status from the reads in GetValueSpecificToCurrentReport; those reads
        /// always report Good.
        /// </summary>
        private StatusCode statusCode = StatusCode.Good;
        /// <summary>
        /// Scratch result shared by the row-building methods. Each GetValueSpecificToCurrentReport
        /// call overwrites it and WriteData reads it right afterwards, so the call order in
        /// WriteData matters.
        /// </summary>
        private string value = string.Empty;
        /// <summary>
        /// Hold the raw FRF_MV_OUTPUT and AbortCode values of the latest report before they are
        /// replaced by their display text.
        /// </summary>
        private string _mvOutputCode = string.Empty;
        private string _abortCode = string.Empty;
        /// <summary>
        /// Passed as the report count to GetReportCollection in WriteData.
        /// </summary>
        private int _numberOfReportsToFetch = 20;

        //Normalized Symmetry
        private double _LPONormalizedData = 0.0;
        /// <summary>
        /// Scratch values for GetSymmetryNormalizedData, reset to 0 at the start of each call.
        /// </summary>
        private double _RPONormalizedData = 0.0;
        private double _SymmetryNormalizedData = 0.0;




        /// <summary>
        /// The controller's device identity must be an AMSDeviceIdentity. Otherwise _Identity is
        /// null and the 5700-family check below throws a NullReferenceException.
        /// </summary>
        public ExportDataToCSVfile(IWidgetController controller)
       : base(controller)
        {
           _Controller = controller;
            ResourceProvider = _Controller.ResourceProvider;
            _Identity = controller.Device.Identity as AMSDeviceIdentity;
            _Device = controller.Device;
            _is5700FamilyDevice = CheckIs5700FamilyDevice();
        }

        /// <summary>
        /// Always returns true, whether the dialog was cancelled or the export failed, because
        /// ExportToCSV logs its errors instead of throwing.
        /// </summary>
        public bool Execute()
        {
            // Show the SaveFileDialog and allow the user to enter the report file name and the file location.
            DELIMETER = "\t";
            SaveFileDialog DialogSave = new SaveFileDialog();
            DialogSave.DefaultExt = "csv";
            DialogSave.Filter = "csv file (*.csv)|*.csv";
            DialogSave.AddExtension = true;
            DialogSave.RestoreDirectory = true;
            DialogSave.Title = ResourceProvider.GetString("SaveAs");
            string metername = ResourceProvider.GetString("CSVReportDefaultName");
            // The default name fills a localized format string with the localized meter name and
            // the local time as year_abbreviated-month_day_hourminute in the current culture, so
            // the month part follows the user's language.
            string DSFileName = string.Format(ResourceProvider.GetString("CSVReportNameFormat"), metername, DateTime.Now.ToString("yyyy_MMM_dd_HHmm", CultureInfo.CurrentCulture));
            DialogSave.FileName = DSFileName;
            string initialDirectory = SnapOnApplication.GetCommonAppDataPath("");
            DialogSave.InitialDirectory = initialDirectory;
           
            // Only an OK result starts the export; any other result falls through to the same
            // directory reset and disposal.
            if (DialogSave.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.IO.Directory.SetCurrentDirectory(initialDirectory);
                // Task.Run plus Wait runs the async export on a pool thread and blocks the calling
                // thread until the file is complete. The dialog is therefore still undisposed when
                // its FileName is read inside the task.
                Task.Run(async () =>
                { await ExportToCSV(DialogSave.FileName); }).Wait();
            }
            // The current directory is set to the common app-data path again after the dialog
            // closes, on both the OK path and the cancel path.
            System.IO.Directory.SetCurrentDirectory(initialDirectory);
            DialogSave.Dispose();
            return true;
        }

        /// <summary>
        /// With the auto-save flag, matching exports in the target folder are deleted first. The
        /// file is then written from scratch: CreateHeader writes the device block and headers, and
        /// WriteData writes the rows. Any exception, including one from the delete step or a path
        /// that cannot be opened, is logged and swallowed, and a partly written file may remain.
        /// </summary>
        internal async Task ExportToCSV(string path, bool isItcameFromAutoSave = false)
        {
            try
            {
                _isMCSupported = _Controller.Device.IsFeatureEnabled("IsMCSupported");

                // Falls back to a tab when Execute was not used, as when this internal method is
                // called directly; the assembly attribute exposes internals to
                // MeterVerification.Tests.
                if (string.IsNullOrEmpty(DELIMETER))
                {
                    DELIMETER = "\t";
                }
                if (isItcameFromAutoSave)
                {
                    // Runs before the writer opens, so if the target's own path contains the
                    // marker text, it is deleted too and then recreated below.
                    DeleteExistingCSVFile(path);
                }
                // append false truncates an existing file, and Encoding.Unicode writes UTF-16
                // little-endian with a byte-order mark.
                using (StreamWriter writer = new StreamWriter(path, false, Encoding.Unicode))
                {
                    // Headers must come before the rows, and WriteData relies on the same column
                    // order as the header array built here.
                    CreateHeader(writer);
                    await WriteData(writer);
                }
            }
            catch (Exception ex)
            {
                Log.Error(@"ExportDataToCSVfile :: Error while Exporting Meter Verification data to CSV", ex);
            }
        }

        /// <summary>
        /// Reads the customer unit codes and the special mass flow label from the device, writes
        /// the device information block, then builds the header row. Only the LiveZero, Temperature
        /// and Density headers change: each becomes its localized label, a space and the unit text.
        /// The other 28 names go to WriteColumnHeaders unchanged.
        /// </summary>
        private void CreateHeader(StreamWriter writer)
        {
            Dictionary<string, string> localizedHeaders = new Dictionary<string, string>();
            // These 31 names line up one-to-one, in order, with the 31 AppendValueToRow calls per
            // report in WriteData. Adding, removing or moving a column needs the same change in
            // both places.
            string[] columnHeaders = new string[] { "RunNumber", "AlertDateTime", "CorrectedLPO", "CorrectedRPO", "LPOMF",
                "RPOMF", "SMVResult", "Symmetry", "DeadBandLimit", "SymmetryLimit", "DriveGainPercent",
                "LiveZeroCustomer", "TemperatureCustomer", "DensityCustomer", "LPOCI", "RPOCI", "SymCI", "LPOMass", "RPOMass", "LPOFiltered", "RPOFiltered",
                "LPORawStiffness", "RPORawStiffness", "Damping", "AbortCode", "SensorSerialNumberSN", "SensorType", "SnapOnVersionHeader",
                "ECPSWVersion", "TransmitterSWVersion", "SmartMeterVerificationMode"};
            DiagnosticInfoCollection diagnosticInfoCollection = new DiagnosticInfoCollection();
            ItemCollection itemCollection = new ItemCollection();
            ItemValueResultCollection resultsCollection = new ItemValueResultCollection();
            string[] unitCodeArray = new string[] { "StdOrSpclMassFlowRateUnitCode", "TemperatureUnitCode", "DensityUnitCode", "SpecialMassFlowUnit_Str8" };
            itemCollection.AddItems(unitCodeArray);
            string localizedValue = string.Empty;
            // This read is separate from the one in GetDeviceInfo. A missing or null result falls
            // back to unit code "0" below.
            _Device.Read(new OperationContext { Priority = 1 }, itemCollection, out resultsCollection, out diagnosticInfoCollection);
            //Device info header

            string deviceInfo = GetDeviceInfo();
            writer.WriteLine(deviceInfo);
            foreach (string head in columnHeaders)
            {
                // Stores the localized label so the unit can be appended to it; this dictionary is
                // only used inside this loop.
                localizedHeaders[head] = ResourceProvider.GetString(head);
                string unitTextValue = string.Empty;
                string unitValue = string.Empty;
                string holValue = string.Empty;
                switch (head)
                {
                    case "LiveZeroCustomer":
                        // Customer mass flow unit
                        unitValue = resultsCollection.Contains("StdOrSpclMassFlowRateUnitCode") && resultsCollection["StdOrSpclMassFlowRateUnitCode"].Value != null
                                       ? resultsCollection["StdOrSpclMassFlowRateUnitCode"].Value.ToString()
                                       : "0";
                        // Unit code 253 takes its text from the device's SpecialMassFlowUnit_Str8
                        // string instead of from the unit enumeration.
                        if (unitValue == "253")
                        {
                            // Special Case
                            string massFlowSpecialValue = resultsCollection.Contains("SpecialMassFlowUnit_Str8") && resultsCollection["SpecialMassFlowUnit_Str8"].Value != null
                                                         ? resultsCollection["SpecialMassFlowUnit_Str8"].Value.ToString()
                                                         : "0";
                            holValue = localizedHeaders[head] + " " + massFlowSpecialValue;
                            // String.Replace runs over every header and rewrites any header that
                            // contains the name; each of the three names occurs in just one
                            // header.
                            columnHeaders = columnHeaders.Select(x => x.Replace(head, holValue)).ToArray();
                        }
                        else
                        {
                            unitTextValue = GetUnitText(unitValue, "StdOrSpclMassFlowRateUnitCodeEnumeration");
                            holValue = localizedHeaders[head] + " " + unitTextValue;
                            columnHeaders = columnHeaders.Select(x => x.Replace(head, holValue)).ToArray();

                        }
                        break;
                    case "TemperatureCustomer":
                        unitValue = resultsCollection.Contains("TemperatureUnitCode") && resultsCollection["TemperatureUnitCode"].Value != null
                                      ? resultsCollection["TemperatureUnitCode"].Value.ToString()
                                      : "0";
                        // An unknown code or a missing enumeration gives empty unit text, which
                        // leaves the label followed by a trailing space.
                        unitTextValue = GetUnitText(unitValue, "TemperatureUnitCodeEnumeration");
                        holValue = localizedHeaders[head] + " " + unitTextValue;
                        columnHeaders = columnHeaders.Select(x => x.Replace(head, holValue)).ToArray();
                        break;
                    case "DensityCustomer":
                        unitValue = resultsCollection.Contains("DensityUnitCode") && resultsCollection["DensityUnitCode"].Value != null
                                      ? resultsCollection["DensityUnitCode"].Value.ToString()
                                      : "0";
                        unitTextValue = GetUnitText(unitValue, "DensityUnitCodeEnumeration");
                        holValue = localizedHeaders[head] + " " + unitTextValue;
                        columnHeaders = columnHeaders.Select(x => x.Replace(head, holValue)).ToArray();
                        break;
                }
            }
            WriteColumnHeaders(writer, columnHeaders);
        }

        /// <summary>
        /// Finds the item matching the unit code in the named enumeration of the FDA configuration
        /// and returns its localized label. It returns an empty string when the enumeration or the
        /// item is missing.
        /// </summary>
        private string GetUnitText(string unitValue, string unitEnumeration)
        {
            string unitText = string.Empty;
            EnumerationDefinition enumerationMatchingName = FDADeviceConfiguration.GetEnumeration(unitEnumeration);
            if (enumerationMatchingName != null)
            {
                EnumItemDefinition enumItemDefinition = enumerationMatchingName.GetItemMatchingValue(unitValue);
                if (enumItemDefinition != null)
                {
                    unitText = ResourceProvider.GetString(enumItemDefinition.Label);
                }
            }
            return unitText;
        }

        /// <summary>
        /// Each header goes through LocalizeTheHeader once more. A non-empty lookup result is
        /// written, otherwise the header text itself. Every cell is quoted and followed by the
        /// delimiter, so the line ends with a trailing tab.
        /// </summary>
        private void WriteColumnHeaders(StreamWriter writer, string[] columnHeaders)
        {
            Dictionary<string, string> localizedHeaders = LocalizeTheHeader(columnHeaders);
            string temp = string.Empty;
            for (int iter = 0; iter < columnHeaders.Length; iter++)
            {
                string pair = columnHeaders[iter];
                if (localizedHeaders != null)
                {
                    if (localizedHeaders.ContainsKey(pair) && !string.IsNullOrEmpty(localizedHeaders[pair]))
                    {
                        temp += "\"" + localizedHeaders[pair] + "\"" + DELIMETER;
                    }
                    else
                    {
                        temp += "\"" + pair + "\"" + DELIMETER;
                    }
                }
                else
                {
                    temp += "\"" + pair + "\"" + DELIMETER;
                }
            }
            ////Write all column headers in an entire line.
            writer.WriteLine(temp);
        }

        /// <summary>
        /// Maps each header to its resource string; a duplicate header simply overwrites the same
        /// key.
        /// </summary>
        private Dictionary<string, string> LocalizeTheHeader(string[] header)
        {
            Dictionary<string, string> localizedHeaders = new Dictionary<string, string>();
            foreach (string head in header)
            {
                localizedHeaders[head] = ResourceProvider.GetString(head);
            }
            return localizedHeaders;
        }

        /// <summary>
        /// Fetches the stored reports for this device's ID, sensor serial number and type code,
        /// then writes one line of 31 quoted, tab-terminated cells per report. A null collection
        /// writes no rows. An exception anywhere in the loop is logged and skips the remaining
        /// reports, while rows already written stay in the file.
        /// </summary>
        private async Task WriteData(StreamWriter writer)
        {
            string rpoLocal = string.Empty;
            string lpoLocal = string.Empty;
            // Maps the MVStartTypeCode values 0 to 8 to localized mode names for the last column.
            // The fallback code "9" used for a missing start type is not a key, so it is written
            // as is.
            Dictionary<string, string> CodeDictionary = new Dictionary<string, string>();
            CodeDictionary.Add("0", ResourceProvider.GetString("Disabled"));
            CodeDictionary.Add("1", ResourceProvider.GetString("FullMeterVerification"));
            CodeDictionary.Add("2", ResourceProvider.GetString("FactoryAirVerification"));
            CodeDictionary.Add("3", ResourceProvider.GetString("FactoryWaterVerification"));
            CodeDictionary.Add("4", ResourceProvider.GetString("SpecialDebugMode"));
            CodeDictionary.Add("5", ResourceProvider.GetString("Abort"));
            CodeDictionary.Add("6", ResourceProvider.GetString("BackgroundMeterVerification"));
            CodeDictionary.Add("7", ResourceProvider.GetString("SinglePointBaseline"));
            CodeDictionary.Add("8", ResourceProvider.GetString("SMVMeterFactorCalculation"));

            List<MVReport> reportCollection = MeterVerificationApplication.MeterVerificationContext.GetReportCollection(_Identity.DeviceID, _Identity.SensorSerialNumber, _Identity.DeviceTypeCode, _numberOfReportsToFetch);
            List<MVData> currentList;

            if (reportCollection == null) return;
            try
            {
                foreach (MVReport report in reportCollection)
                {
                    bool isItSyncRecord = CheckIsSyncedRecord(report);
                    // All later cells of this row come from this one data list; a null or empty
                    // list makes every lookup return the localized N/A.
                    currentList = MeterVerificationApplication.MeterVerificationContext.GetMVDataList(report);

                    AppendValueToRow(report.RunNumber.ToString());

                    // The time cell has its own catch, so a report whose time cannot be read still
                    // gets a row, with N/A in that cell.
                    try
                    {
                        AppendValueToRow(GetInitiatedTime(report));
                    }
                    catch ( Exception ex )
                    {
                        AppendValueToRow( ResourceProvider.GetString("N/A"));
                    }

                    ///// Add rpo or lpo value to local viarables
                    lpoLocal = value = GetValueSpecificToCurrentReport(currentList, "FCFVDatalog_LPONormalizedData", "Float", report);
                    AppendValueToRow(value);
                    rpoLocal = value = GetValueSpecificToCurrentReport(currentList, "FCFVDatalog_RPONormalizedData", "Float", report);
                    AppendValueToRow(value);
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "InletSMVFactor", "Float", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "OutletSMVFactor", "Float", report));
                    // This call returns the pass, fail or aborted text from GetSMVResult, not the
                    // raw output code.
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "FRF_MV_OUTPUT", "UInt16", report));
                    // Symmetry is computed here as RPO minus LPO rather than read from the report.
                    // For example, LPO 2 and RPO 5 give "3"; if either text is not a number, such
                    // as N/A, the cell is "0".
                    value = GetSymmetryNormalizedData(lpoLocal, rpoLocal);
                    AppendValueToRow(value);

                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "FRF_DeadBand_Base", "Float", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "FRF_DeadBand_Sym", "Float", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "DriveGain", "Float", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "LiveZero", "Float", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "Temperature", "Float", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "Density", "Float", report));

                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "FRF_Std_Pooled_Stiff", "Float", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "FRF_Uncertainty", "Float", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "FRF_LPO_RPO_Norm", "Float", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "MassLPO_0", "Float", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "MassRPO_0", "Float", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "LPOAmplitude", "Float", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "RPOAmplitude", "Float", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "StiffnessLPO_0", "Float", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "StiffnessRPO_0", "Float", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "Damping_0", "Float", report));
                    // The abort code becomes a localized message, with the enumeration chosen by
                    // the report's own DeviceTypeCode item.
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "AbortCode", "UInt16", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "SensorSerialNumber", "String", report));
                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "SensorType_Str16", "String", report));

                    AppendValueToRow(GetValueSpecificToCurrentReport(currentList, "SnapOnVersion", "String", report));
                    // The core revision is scaled by GetFormattedECPVersion, while the transmitter
                    // revision below is already scaled inside GetValueSpecificToCurrentReport.
                    var attachedCoreSoftwareRevision = GetValueSpecificToCurrentReport(currentList, "AttachedCoreSoftwareRevision", "UInt16", report);
                    var CoreSWREV = GetFormattedECPVersion(attachedCoreSoftwareRevision, report);
                    AppendValueToRow(CoreSWREV);
                    var TransmitterSW_REV = GetValueSpecificToCurrentReport(currentList, "TransmitterSoftwareRevision", "Float", report);
                    AppendValueToRow(TransmitterSW_REV);

                    // A missing start type arrives here as "9". Known codes are replaced by their
                    // mode name with leading and trailing periods trimmed.
                    value = GetValueSpecificToCurrentReport(currentList, "MVStartTypeCode", "UInt16", report);
                    string value1 = string.Empty;
                    if (CodeDictionary.ContainsKey(value))
                    {
                        value1 = CodeDictionary[value].Trim(new Char[] { '.' });
                        AppendValueToRow(value1);
                    }
                    else
                    {
                        AppendValueToRow(value);
                    }
                    // Writing and then clearing the shared buffer ends the row, so the next report
                    // starts from an empty buffer.
                    writer.WriteLine(data.ToString());
                    data.Clear();

                }
            }
            catch (Exception ex)
            {
                Log.Error(@"ExportDataToCSVfile :: Export Data to CSV failed -" + ex.Message, ex);
            }
        }
        /// <summary>
        /// Parses both texts with the current culture and returns RPO minus LPO as text. On a
        /// failed parse it logs the values parsed so far and returns "0", since the result field
        /// was reset at the start.
        /// </summary>
        private string GetSymmetryNormalizedData(string LPONormalizedData, string RPONormalizedData)
        {
            _LPONormalizedData = _RPONormalizedData = _SymmetryNormalizedData = 0d;
            // If the LPO parse fails, the RPO text is not parsed at all, so the logged RPO value
            // stays 0.
            if (!double.TryParse(LPONormalizedData, out _LPONormalizedData) || !double.TryParse(RPONormalizedData, out _RPONormalizedData))
            {
                Log.Error(string.Format("MVTestResult :: WriteData() :: Failed to Try Parse the LPO or RPO value. LPO ND : {0} , RPO ND: {1}", _LPONormalizedData, _RPONormalizedData));
            }
            else
            {
                _SymmetryNormalizedData = _RPONormalizedData - _LPONormalizedData;
            }
            return _SymmetryNormalizedData.ToString();
        }

        private string GetFormattedECPVersion(string ecpVersion, MVReport mvReport)
        {
            double value = 0;
            if (!double.TryParse(ecpVersion, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
            {
                return ecpVersion;
            }

            // The revision is divided by ten until it is at most 10. For example, 304 becomes 3.04
            // and prints "3.04", and 1234 prints "1.23". Exactly 10 or 100 both print "10.00".
            // Parsing uses the invariant culture; a non-numeric text is returned unchanged.
            while (value > 10)
            {
                value = value / 10.0;
            }
            return value.ToString("f2");

        }

        /// <summary>
        /// A report counts as offline when it has no MC_Support item at all, whatever that item's
        /// value would be; a null report is not offline.
        /// </summary>
        private bool CheckIsOfflineRecord(MVReport mvReport)
        {
            if (mvReport == null)
            {
               return false;
            }
            bool returnValue = false;
            var isLocalData = MeterVerificationApplication.MeterVerificationContext.GetMVData(mvReport, "MC_Support");

            if (isLocalData == null)
            {
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }
            return returnValue;
        }       

        /// <summary>
        /// Gets the value of a data item of the current report, formatted for the export.
        /// </summary>
        /// <param name="mvData">Data items of the current report.</param>
        /// <param name="itemName">Item Name whose value is required.</param>
        /// <param name="dataType">Native data type of the item.</param>
        /// <param name="mVReport">The current report.</param>
        private string GetValueSpecificToCurrentReport(List<MVData> mvData, string itemName, string dataType, MVReport mVReport)
        {
            // A null or empty list gives the localized N/A for any item. Otherwise the raw value
            // is read by name, and the items listed below are reworked.
            if (mvData != null && mvData.Count > 0)
            {
                value = GetDataValueAsLocaleFormat(mvData, itemName, dataType, out statusCode);

                switch (itemName)
                {
                    // The raw output code is kept in _mvOutputCode, and the cell gets the pass,
                    // fail or aborted text instead.
                    case "FRF_MV_OUTPUT":
                        _mvOutputCode = value;
                        value = GetSMVResult(mvData, mVReport);
                        break;
                    case "AbortCode":
                        _abortCode = value;
                        int deviceTypeCode = 0;
                        // The type code comes from the report data, not from the connected device.
                        // A missing or non-numeric value gives 0 and so the general
                        // AbortCodeMessage enumeration.
                        int.TryParse(GetDataValueAsLocaleFormat(mvData, "DeviceTypeCode", "UInt16", out statusCode), out deviceTypeCode);
                       
                        // In case it's 4200 fetch from Enum section of the config file
                        if (deviceTypeCode == 8011)
                        {
                            value = GetEnumStringForCode("4200AbortCodeMessages", value);
                        }
                        else
                        {
                            value = GetEnumStringForCode("AbortCodeMessage", value);
                        }
                        break;
                    
                    // The normalized values are also stored as floats through SaveRpoLpoValue; the
                    // returned text is unchanged.
                    case "FCFVDatalog_LPONormalizedData":
                    case "FCFVDatalog_RPONormalizedData":
                        SaveRpoLpoValue(itemName, value);
                        break;
                    case "MVStartTypeCode":
                        // An empty start type becomes "9", which has no entry in WriteData's mode
                        // dictionary.
                        value = string.IsNullOrEmpty(value) ? "9" : value;
                        break;
                    // Parsed with the invariant culture, and a value that does not parse is
                    // returned as read. Values above 10 are divided by ten until at most 10: for
                    // example, 45 becomes "4.50" and 7 prints "7.00".
                    case "TransmitterSoftwareRevision":
                        double dnewvalue;
                        if (!double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dnewvalue))
                            break;
                        if (dnewvalue > 10)
                        {
                            while (dnewvalue > 10)
                            {
                                dnewvalue = dnewvalue / 10.0;
                            }
                            value = dnewvalue.ToString("f2");
                        }
                        else
                            value = dnewvalue.ToString("f2");

                        break;
                }
            }
            else
            {
                value = ResourceProvider.GetString("N/A");
            }
            return value;
        }

        /// <summary>
        /// Gets the value of a data item from the given list, converted to its native type.
        /// </summary>
        /// <param name="mvData">Data items of the report.</param>
        /// <param name="itemName">Item name of the item whose data is to be retrieved.</param>
        /// <param name="dataType">Native data type of the item.</param>
        /// <param name="statusCode">The status code of the read operation.</param>
        /// <returns>The converted data value of the item, or an empty string when it has no value.</returns>
        public string GetDataValueAsLocaleFormat(List<MVData> mvData, string itemName, string dataType, out StatusCode statusCode)
        {
            // statusCode is always Good here. An empty result means the item is missing, null or
            // empty.
            statusCode = StatusCode.Good;
            // Only the first item with the exact name is used, so any later duplicates are
            // ignored.
            var mvDataValue = mvData.Where(x=>x.Name == itemName ).Select(s=> s.Value).FirstOrDefault();
            if (mvDataValue != null && !string.IsNullOrEmpty(mvDataValue))
            {
                if (!string.IsNullOrEmpty(dataType))
                {
                    // dataType names the native type to convert to; the callers here pass "Float",
                    // "UInt16" or "String".
                    DalraLor.LanguageNeutralConvertor.ConvertValueToNativeType(dataType, mvDataValue, out object convertedValue);
                    return convertedValue.ToString();
                }
                else
                {
                    return mvDataValue;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the value of a data item of the report, converted to the data type of its variable definition.
        /// </summary>
        /// <param name="report">The report whose data is to be retrieved.</param>
        /// <param name="itemName">Item name of the item whose data is to be retrieved.</param>
        /// <param name="statusCode">The status code of the read operation.</param>
        /// <returns>The converted data value of the item, or an empty string when the item is missing.</returns>
        public string GetDataItemValue(MVReport report, string itemName, out StatusCode statusCode)
        {
            statusCode = StatusCode.Good;
            MVData mvData = MeterVerificationApplication.MeterVerificationContext.GetMVData(report, itemName);
            // A null report or an empty item name returns "-1" with a Bad status, unlike the empty
            // string returned for a missing item.
            if (report == null || string.IsNullOrEmpty(itemName))
            {
                statusCode = SOLRELIO.Common.StatusCode.Bad;
                return "-1";
            }
            if (mvData != null)
            {
                // The data type comes from the connected device's variable definition; without
                // one, the stored text is returned unconverted.
                VariableDefinition variableDefinition = _Controller.Device.GetVariableDefinition(itemName);

                if (variableDefinition != null)
                {
                    DalraLor.LanguageNeutralConvertor.ConvertValueToNativeType(variableDefinition.DataType, mvData.Value, out object convertedValue);
                    return convertedValue.ToString();
                }
                else
                {
                    return mvData.Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the value of a data item of the report, converted to the data type defined in the device configuration.
        /// </summary>
        /// <param name="report">The report whose data is to be retrieved.</param>
        /// <param name="itemName">Item name of the item whose data is to be retrieved.</param>
        /// <param name="statusCode">The status code of the read operation.</param>
        /// <returns>The converted data value of the item, or an empty string when the item is missing.</returns>
        public string GetDataItemValueAsLocaleFormat(MVReport report, string itemName, out StatusCode statusCode)
        {
            statusCode = StatusCode.Good;
            MVData mvData = MeterVerificationApplication.MeterVerificationContext.GetMVData(report, itemName);
            if (mvData != null)
            {
                // Unlike GetDataItemValue, the data type comes from the variableSection of the FDA
                // configuration, through GetVariableDefinition.
                VariableDefinition variableDefinition = GetVariableDefinition(itemName);
                if (variableDefinition != null)
                {
                    DalraLor.LanguageNeutralConvertor.ConvertValueToNativeType(variableDefinition.DataType, mvData.Value, out object convertedValue);
                    return convertedValue.ToString();
                }
                else
                {
                    return mvData.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns null when the name has no element or the element is not a VariableDefinition. An
        /// exception while reading the section, such as a failed cast, is logged and also gives
        /// null.
        /// </summary>
        public VariableDefinition GetVariableDefinition(string name)
        {
            try
            {
                return (((SOLRELIO.Configuration.ConfigurationElement)FDADeviceConfiguration.GetSection("variableSection")).GetElement(name) as VariableDefinition);
            }
            catch (Exception ex)
            {
                Log.Error("Exception caught in MCMeterHistoryViewModel::GetVariableDefinition" + ex);
            }
            return null;
        }

        /// <summary>
        /// Deletes every file in the target's folder whose full path contains "SMV Export" (a
        /// case-sensitive match), not only the target. The folder is listed outside the try, so a
        /// missing folder throws to ExportToCSV. A failed delete is logged and stops the loop,
        /// leaving later files in place.
        /// </summary>
        private void DeleteExistingCSVFile(string path)
        {
            string[] filePaths = Directory.GetFiles(Path.GetDirectoryName(path));
            try
            {
                foreach (string file in filePaths)
                {
                    if (file.Contains("SMV Export"))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception caught in ExportDataToCSVFile::DeleteExistingCSVFile():  Can't Delete, File May be in Use by other process" + ex);
            }

        }

        /// <summary>
        /// True only for the device type codes 8006, 8007 and 22272 of the connected device's
        /// identity.
        /// </summary>
        private bool CheckIs5700FamilyDevice()
        { return (_Identity.DeviceTypeCode == 8006 || _Identity.DeviceTypeCode == 8007 || _Identity.DeviceTypeCode == 22272); }

        /// <summary>
        /// True only when the report's MC_Support value parses to the integer 1; a missing, null or
        /// non-numeric value gives false.
        /// </summary>
        private bool CheckIsMCSupportedRecord(MVReport mvReport)
        {
            if (mvReport == null)
            {
                return false;
            }
            bool returnValue = false;
            MVData fwRevData = MeterVerificationApplication.MeterVerificationContext.GetMVData(mvReport, "MC_Support");
            if (fwRevData != null && fwRevData.Value != null)
            {
                int isMcSupport;
                int.TryParse(fwRevData.Value, out isMcSupport);
                returnValue = (isMcSupport == 1) ? true : false;

            }
            return returnValue;
        }

        /// <summary>
        /// True when the report's MVStartTypeCode parses to the SYNCED member of SMV_StatusEnum. A
        /// non-numeric value parses to 0 and is compared as 0.
        /// </summary>
        private bool CheckIsSyncedRecord(MVReport report)
        {
            if (report == null)
            {
                return false;
            }
            bool isSynced = false;
            MVData mvData = MeterVerificationApplication.MeterVerificationContext.GetMVData(report, "MVStartTypeCode");

            if (mvData != null)
            {
                int mVStartTypeElementId;
                int.TryParse(mvData.Value, out mVStartTypeElementId);
                isSynced = (mVStartTypeElementId == (int)SMV_StatusEnum.SYNCED) ? true : false;
            }
            return isSynced;
        }

        /// <summary>
        /// Converts an already fetched data item by the device's variable definition for its name.
        /// A null report or item returns an empty string, and the status is always Good.
        /// </summary>
        public string GetDataItemValue(MVReport report, MVData data, out StatusCode statusCode)
        {
            statusCode = StatusCode.Good;
            if (report == null || data == null)
            {
                return string.Empty;
            }
            VariableDefinition variableDefinition = _Controller.Device.GetVariableDefinition(data.Name);

            if (variableDefinition != null)
            {
                DalraLor.LanguageNeutralConvertor.ConvertValueToNativeType(variableDefinition.DataType, data.Value, out object convertedValue);
                return convertedValue.ToString();
            }
            else
            {
                return data.Value;
            }
        }


        /// <summary>
        /// Formats the report time as the current culture's short date, a space and its long time.
        /// Any exception while reading or formatting the time is caught by WriteData, which then
        /// writes N/A.
        /// </summary>
        private string GetInitiatedTime(MVReport mvReport)
        {
            if (mvReport == null)
            {
                return string.Empty;
            }


            DateTime dt = mvReport.DateTime.Value;
            var shortDateFormat = dt.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
            var longTimeFormat = dt.ToString(CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern);

            return shortDateFormat + " " + longTimeFormat;
        }

        private string GetValueSpecificToCurrentReport(List<MVData> currentList, MVReport report)
        {
            if (currentList != null && currentList.Count > 0)
            {
                // If no item has this report's ID, the item is null, and GetDataItemValue turns
                // that into an empty string.
                MVData currentData = currentList.Where(I => I.ReportID == report.ID).FirstOrDefault();
                value = GetDataItemValue(report, currentData, out statusCode);

                string temp = currentList[0].Name;
                switch (temp)
                {
                    case "FRF_MV_OUTPUT":
                        _mvOutputCode = value;
                        value = GetSMVResult(currentList, report);
                        break;
                    case "AbortCode":
                        _abortCode = value;

                        //In case it's 4200 fetch from Enum section of the config file
                        if (_Identity.DeviceTypeCode == 8011)
                        {
                            value = GetEnumStringForCode("4200AbortCodeMessages", value);
                        }
                        else
                        {
                            value = GetEnumStringForCode("AbortCodeMessage", value);
                        }
                        break;
                    case "FCFVDatalog_LPONormalizedData":
                    case "FCFVDatalog_RPONormalizedData":
                        SaveRpoLpoValue(currentList[0].Name, value);
                        break;
                    case "MVStartTypeCode":
                        value = string.IsNullOrEmpty(value) ? "9" : value;
                        break;
                    case "TransmitterSoftwareRevision":
                        double newvalue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                        if (newvalue > 10)
                        {
                            while (newvalue > 10)
                            {
                                newvalue = newvalue / 10.0;
                            }
                            value = newvalue.ToString("f2");
                        }
                        else
                            value = newvalue.ToString("f2");

                        break;
                }
            }
            else
            {
                value = ResourceProvider.GetString("N/A");
            }
            return value;
        }

        /// <summary>
        /// Returns the localized label of the item matching the code, or the localized "unknown"
        /// when the enumeration exists but lacks that item. It returns an empty string when the
        /// enumeration is missing, and AppendValueToRow then writes N/A.
        /// </summary>
        private string GetEnumStringForCode(string enumName, string code)
        {
            String str = "";
            if (FDADeviceConfiguration != null)
            {
                EnumerationDefinition mvStatusEnumeration = FDADeviceConfiguration.GetEnumeration(enumName);
                if (mvStatusEnumeration != null)
                {
                    EnumItemDefinition mvStatusMsgEnumItem = mvStatusEnumeration.GetItemMatchingValue(code);
                    if (mvStatusMsgEnumItem != null)
                    {
                        str = ResourceProvider.GetString(mvStatusMsgEnumItem.Label);
                    }
                    else
                    {
                        str = ResourceProvider.GetString("unknown");
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Derives the pass, fail or aborted text for one report from its data items. Devices
        /// outside the 5700 family and the 8011 and 8012 types decode FCFVDatalog_Status; the
        /// others use the abort code, the state at abort and the report result. Convert.ToInt32
        /// throws on non-numeric text, which ends WriteData's loop through its catch.
        /// </summary>
        private string GetSMVResult(List<MVData> mvData, MVReport report)
        {
            StatusCode statusCode = StatusCode.Good;

            UInt16 smvResult;
            string value = string.Empty;
            var MVStateobj = false;
            int MV_Abort_Code = -1, MV_MVState = -1, MV_FlowCalAbortReason = -1, FCFVStatus = -1;
            string mvResultString = string.Empty;


            value = GetDataValueAsLocaleFormat(mvData, "MVState", "UInt16", out statusCode);
            string temp = value;
            // MVStateobj only records whether an MVState value exists; its content is not
            // examined.
            MVStateobj = (String.IsNullOrEmpty(temp)) ? false : true;

            value = GetDataValueAsLocaleFormat(mvData, "AbortCode", "UInt16", out statusCode);
            MV_Abort_Code = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

            value = GetDataValueAsLocaleFormat(mvData, "StateAtAbort", "UInt16", out statusCode);

            if (!string.IsNullOrEmpty(value))
            {
                MV_MVState = Convert.ToInt32(value);
            }

            // AbortStatus is the fallback state when StateAtAbort is missing; if it does not
            // parse, TryParse sets the state to 0.
            if (MV_MVState == -1)
            {
                int.TryParse(GetDataValueAsLocaleFormat(mvData, "AbortStatus", "UInt16", out statusCode), out MV_MVState);
            }

            string mvOutputValue = GetDataValueAsLocaleFormat(mvData, "FRF_MV_OUTPUT", "UInt16", out statusCode);
            ushort mvOutputCode = 0;
            ushort.TryParse(mvOutputValue, out mvOutputCode);

            if (!CheckIs5700FamilyDevice() && _Identity.DeviceTypeCode != 8011 && _Identity.DeviceTypeCode != 8012)
            {
                value = GetDataValueAsLocaleFormat(mvData, "FCFVDatalog_Status", "UInt16", out statusCode);
                FCFVStatus = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : FCFVStatus;

                // The low four bits give the abort code and bits 4 to 6 the state. A missing
                // status stays -1, whose bits are all set, so the state is 7 and the run counts as
                // aborted.
                MV_Abort_Code = FCFVStatus & 0xF;
                MV_MVState = (FCFVStatus >> 4) & 0x7;

                // For example, status 0x80 has state 0 and bit 7 set, so it is FAILED; 0x00 is
                // PASSED; 0x23 has state 2, so it is ABORTED.
                if (MV_MVState != 0)
                {
                    smvResult = Convert.ToUInt16(DalraLor.SMVResult.ABORTED);
                }
                else
                {
                    smvResult = ((FCFVStatus & 0x80) == 0x80) ? Convert.ToUInt16(DalraLor.SMVResult.FAILED) : Convert.ToUInt16(DalraLor.SMVResult.PASSED);
                }
            }
            else
            {
                // && binds tighter than ||, so this reads: (type 8011 and abort code 0 and state
                // 15) or (abort code 0 and state 16) for any of these devices. Every other
                // combination counts as aborted.
                if (_Identity.DeviceTypeCode == 8011 && MV_Abort_Code == 0 && MV_MVState == 15 || (MV_Abort_Code == 0 && MV_MVState == 16))
                {
                    // A stored report result decides pass or fail. Without one, the mere presence
                    // of an MVState value means pass.
                    if (report.Result != null)
                    {
                        smvResult = (Convert.ToBoolean(report.Result) == true) ? Convert.ToUInt16(DalraLor.SMVResult.PASSED) : Convert.ToUInt16(DalraLor.SMVResult.FAILED);
                    }
                    else
                    {
                        smvResult = Convert.ToBoolean(MVStateobj) == true ? Convert.ToUInt16(DalraLor.SMVResult.PASSED) : Convert.ToUInt16(DalraLor.SMVResult.FAILED);
                    }
                }
                else
                {
                    smvResult = Convert.ToUInt16(DalraLor.SMVResult.ABORTED);
                }
            }

            // A failed run is described by CheckReason from the FRF_MV_OUTPUT bits.
            switch (smvResult)
            {
                case (UInt16)DalraLor.SMVResult.PASSED:
                    mvResultString = ResourceProvider.GetString("MeterStatusPassResult");
                    break;
                case (UInt16)DalraLor.SMVResult.FAILED:
                    mvResultString = CheckReason(mvOutputCode);
                    break;
                case (UInt16)DalraLor.SMVResult.ABORTED:
                    mvResultString = ResourceProvider.GetString("Aborted");
                    break;
            }
            return mvResultString;
        }

        /// <summary>
        /// Pass needs an AbortCode of exactly "0", a report result of true and a true GetMVStatus;
        /// any other outcome with abort code 0 is Fail. Any other abort text, including empty or
        /// "-1", gives Aborted.
        /// </summary>
        private string GetMVResult(MVReport report)
        {
            bool mvStatus = GetMVStatus(report);
            StatusCode statusCode = StatusCode.Good;
            bool? reportResult = report.Result;
            if (GetDataItemValue(report, "AbortCode", out statusCode) == "0")
            {
                if (reportResult != null && reportResult == true && mvStatus)
                {
                    return ResourceProvider.GetString("Pass");
                }
                return ResourceProvider.GetString("Fail");
            }
            else
            {
                return ResourceProvider.GetString("Aborted");
            }
        }

        /// <summary>
        /// Outside the 5700 family, an MVState that parses as a boolean ("True" or "False")
        /// decides. Otherwise FCFVDatalog_Status passes when bit 7 is clear: for example, 0x80
        /// fails and 0x40 passes. With neither value, the status is false.
        /// </summary>
        private bool GetMVStatus(MVReport report)
        {
            bool mvStatus = false;
            StatusCode statusCode = StatusCode.Good;
            if (!CheckIs5700FamilyDevice())
            {
                bool mvStateStatus;
                bool isMVStateParsed = bool.TryParse(GetDataItemValue(report, "MVState", out statusCode), out mvStateStatus);
                string fcfvStatus = GetDataItemValue(report, "FCFVDatalog_Status", out statusCode);
                if (isMVStateParsed)
                {
                    bool.TryParse(GetDataItemValue(report, "MVState", out statusCode), out mvStatus);
                }
                else if (!String.IsNullOrEmpty(fcfvStatus))
                {
                    int value = 0;
                    int.TryParse(fcfvStatus, out value);
                    mvStatus = ((value & 0x80) == 0x80) ? false : true;
                }
            }
            else
            {
                // For the 5700 family, any nonzero StiffnessOutOfLimits count on LPO or RPO fails,
                // for example LPO 0 and RPO 1. Values that do not parse count as 0.
                ushort stfLPO;
                ushort stfRPO;
                ushort.TryParse(GetDataItemValue(report, "StiffnessOutOfLimitsLPO", out statusCode), out stfLPO);
                ushort.TryParse(GetDataItemValue(report, "StiffnessOutOfLimitsRPO", out statusCode), out stfRPO);
                mvStatus = (stfLPO + stfRPO) > 0 ? false : true;
            }
            return mvStatus;
        }

        /// <summary>
        /// Masks the output code with 0x7FC0, keeping bits 6 to 14, and expects exactly one of them
        /// to be set. For example, 0x0083 masks to 0x0080 and gives the FaileBit7 text, while
        /// 0x0140 has two bits set and falls to "unknown", as does a code with none of these bits.
        /// Convert.ToUInt16 throws OverflowException for a negative or too large value.
        /// </summary>
        public string CheckReason(int FailedBit)
        {
            string failureReason = string.Empty;
            switch (Convert.ToUInt16(FailedBit) & 0x7FC0)
            {
                case 0x0040:
                    failureReason = ResourceProvider.GetString("FaileBit6");
                    break;
                case 0x0080:
                    failureReason = ResourceProvider.GetString("FaileBit7");
                    break;
                case 0x0100:
                    failureReason = ResourceProvider.GetString("FaileBit8");
                    break;
                case 0x0200:
                    failureReason = ResourceProvider.GetString("FaileBit9");
                    break;
                case 0x0400:
                    failureReason = ResourceProvider.GetString("FaileBit10");
                    break;
                case 0x0800:
                    failureReason = ResourceProvider.GetString("FaileBit11");
                    break;
                case 0x1000:
                    failureReason = ResourceProvider.GetString("FaileBit12");
                    break;
                case 0x2000:
                case 0x4000:
                case 0x8000:
                    failureReason = ResourceProvider.GetString("FaileBit13");
                    break;
                default:
                    failureReason = ResourceProvider.GetString("unknown");
                    break;
            }
            return failureReason;
        }
        /// <summary>
        /// Wraps the value in double quotes and adds the delimiter; a null or empty value becomes
        /// the localized N/A.
        /// </summary>
        private void AppendValueToRow(string value)
        {
            data.Append("\"" + (String.IsNullOrEmpty(value) ? ResourceProvider.GetString("N/A") : value) + "\"" + DELIMETER);
        }
        /// <summary>
        /// Parses with the current culture into rpoValue or lpoValue according to the item name.
        /// Any other name is ignored, and a failed parse stores 0.
        /// </summary>
        private void SaveRpoLpoValue(string currentListName, string value)
        {
            if (currentListName == "FCFVDatalog_RPONormalizedData")
            {
                float.TryParse(value, out rpoValue);
            }
            else if (currentListName == "FCFVDatalog_LPONormalizedData")
            {
                float.TryParse(value, out lpoValue);
            }
        }
        /// <summary>
        /// Reads six identity items from the device in one call and returns five lines: sensor
        /// type, serial number, UID, tag and time zone, each quoted and followed by a tab. The
        /// string ends with a line break, so the WriteLine in CreateHeader leaves a blank line
        /// before the headers.
        /// </summary>
        private string GetDeviceInfo()
        {
            StringBuilder sb = new StringBuilder();

            DiagnosticInfoCollection diagnosticInfoCollection = new DiagnosticInfoCollection();
            ItemCollection itemCollection = new ItemCollection();
            ItemValueResultCollection resultsCollection = new ItemValueResultCollection();

            string[] sensorArray = { "SensorSerialNumber", "SensorType_Str16", "DeviceUID", "Tag_Str8", "LongTag_Str32", "TimeZone" };
            itemCollection.AddItems(sensorArray);
            string localizedValue = string.Empty;
            _Device.Read(new OperationContext { Priority = 1 }, itemCollection, out resultsCollection, out diagnosticInfoCollection);

            string sensorType = GetSensorType(resultsCollection);
            sb.Append("\"" + sensorType + "\"" + "\t").AppendLine();

            string sensorSerialNum = GetSensorSerialNumber(resultsCollection);
            sb.Append("\"" + sensorSerialNum + "\"" + "\t").AppendLine();

            string deviceUID = GetDeviceUID(resultsCollection);
            sb.Append("\"" + deviceUID + "\"" + "\t").AppendLine();

            string deviceTag = GetDeviceTag(resultsCollection);
            sb.Append("\"" + deviceTag + "\"" + "\t").AppendLine();

            string timeZone = GetTimeZone(resultsCollection);
            sb.Append("\"" + timeZone + "\"" + "\t").AppendLine();

            return sb.ToString();
        }

        private string GetSensorType(ItemValueResultCollection resultsCollection)
        {
            string sensorTypeValue = string.Empty;
            // A missing or null item shows "0"; the serial number and tag readers use the same
            // fallback.
            sensorTypeValue = (resultsCollection.Contains("SensorType_Str16") && resultsCollection["SensorType_Str16"].Value != null)
                          ? resultsCollection["SensorType_Str16"].Value.ToString()
                          : "0";
            sensorTypeValue = ResourceProvider.GetString("SensorType") + ": " + sensorTypeValue;
            return sensorTypeValue;
        }

        private string GetSensorSerialNumber(ItemValueResultCollection resultsCollection)
        {
            string sensorSerialValue = string.Empty;
            sensorSerialValue = (resultsCollection.Contains("SensorSerialNumber") && resultsCollection["SensorSerialNumber"].Value != null)
                          ? resultsCollection["SensorSerialNumber"].Value.ToString()
                          : "0";
            sensorSerialValue = ResourceProvider.GetString("SensorSerialNumber") + ": " + sensorSerialValue;
            return sensorSerialValue;
        }

        private string GetDeviceUID(ItemValueResultCollection resultsCollection)
        {
            // For the 5700 family and the 8011 and 8012 types, a UID of 255 prints as "FF", and a
            // missing UID prints as 0. Other devices show the NotApplicableInSMV text.
            // Convert.ToUInt32 throws for a negative or non-numeric value.
            uint uidInintegerValue = (uint)(resultsCollection.Contains("DeviceUID") && resultsCollection["DeviceUID"].Value != null
                          ? Convert.ToUInt32(resultsCollection["DeviceUID"].Value)
                          : 0);
            string uidFormatValue = _is5700FamilyDevice || _Device.Identity.DeviceTypeCode == 8011 || _Device.Identity.DeviceTypeCode == 8012 ? uidInintegerValue.ToString("X")
                                                                                                   : ResourceProvider.GetString("NotApplicableInSMV");
            uidFormatValue = ResourceProvider.GetString("DeviceUID") + " " + uidFormatValue.Trim();
            return uidFormatValue;
        }

        private string GetDeviceTag(ItemValueResultCollection resultsCollection)
        {
            string tagValue = resultsCollection.Contains("Tag_Str8") && resultsCollection["Tag_Str8"].Value != null
                          ? resultsCollection["Tag_Str8"].Value.ToString()
                          : "0";

            // Type 22272 replaces the short tag with LongTag_Str32, with the same "0" fallback.
            if (_Device.Identity.DeviceTypeCode == 22272)
            {
                tagValue = resultsCollection.Contains("LongTag_Str32") && resultsCollection["LongTag_Str32"].Value != null
                              ? resultsCollection["LongTag_Str32"].Value.ToString()
                              : "0";
            }
            tagValue = ResourceProvider.GetString("DeviceTag") + " " + tagValue.Trim();
            return tagValue;
        }

        private string GetTimeZone(ItemValueResultCollection resultsCollection)
        {
            string timeZone = string.Empty;
            // The time zone code is matched against the device's TimeZoneEnumeration. A missing
            // enumeration or item leaves the text empty after the label.
            if (_is5700FamilyDevice || _Device.Identity.DeviceTypeCode == 8011 || _Device.Identity.DeviceTypeCode == 8012)
            {
                int timeZoneValue = resultsCollection.Contains("TimeZone") && resultsCollection["TimeZone"].Value != null
                        ? Convert.ToInt16(resultsCollection["TimeZone"].Value)
                        : 0;
                var timeZoneEnumDef = _Device.GetEnumeration("TimeZoneEnumeration");
                if (timeZoneEnumDef != null)
                {
                    EnumItemDefinition timeZoneEnumItem = timeZoneEnumDef.GetItemMatchingValue(timeZoneValue);
                    if (timeZoneEnumItem != null)
                    {
                        timeZone = ResourceProvider.GetString(timeZoneEnumItem.Label);
                    }
                }

            }
            else
            {
                timeZone = ResourceProvider.GetString("NotApplicableInSMV");
            }
            timeZone = ResourceProvider.GetString("TimeZone") + ": " + timeZone.Trim();
            return timeZone;
        }

        /// <summary>
        /// Scales TransmitterSoftwareRevision through FormatVersionNumber; a missing item becomes
        /// "0", which prints as "0.00".
        /// </summary>
        private string GetTransmitterRevision(ItemValueResultCollection resultsCollection)
        {
            string transmitterRevision = resultsCollection.Contains("TransmitterSoftwareRevision") && resultsCollection["TransmitterSoftwareRevision"].Value != null
                        ? resultsCollection["TransmitterSoftwareRevision"].Value.ToString()
                        : "0";

            transmitterRevision = FormatVersionNumber(transmitterRevision);
            transmitterRevision = ResourceProvider.GetString("TransmitterSWRev") + ": " + transmitterRevision;
            return transmitterRevision;
        }

        private string GetCoreRevision(ItemValueResultCollection resultsCollection)
        {
            string coreRevision = string.Empty;
            string attachedCoreSoftwareRevisionFormatted = string.Empty;
            coreRevision = resultsCollection.Contains("AttachedCoreSoftwareRevision") && resultsCollection["AttachedCoreSoftwareRevision"].Value != null
                        ? resultsCollection["AttachedCoreSoftwareRevision"].Value.ToString()
                        : "0";

            // Type 8011 divides by 100 and keeps one decimal in the current culture: for example,
            // 304 gives 3.04 and prints "3.0". Types 22272 and 8192 use FormatVersionNumber, and
            // any other type shows the raw text.
            if (_Device.Identity.DeviceTypeCode == 8011)
            {
                coreRevision = string.Format("{0:0.0}", Convert.ToDouble(coreRevision) / 100);
            }
            else if (_Device.Identity.DeviceTypeCode == 22272 || _Device.Identity.DeviceTypeCode == 8192)
            {
                coreRevision = FormatVersionNumber(coreRevision);
            }


            coreRevision = ResourceProvider.GetString("CoreSWRev") + ": " + coreRevision;

            return coreRevision;
        }

        /// <summary>
        /// Uses the same scaling as GetFormattedECPVersion, but blank input returns an empty
        /// string. Text that is not an invariant-culture number throws FormatException instead of
        /// being returned unchanged. For example, 1500 becomes 1.5 and prints "1.50".
        /// </summary>
        private string FormatVersionNumber(string versionToBeFormatted)
        {
            if (string.IsNullOrWhiteSpace(versionToBeFormatted))
            {
                return string.Empty;
            }

            double value = Convert.ToDouble(versionToBeFormatted, CultureInfo.InvariantCulture);

            while (value > 10)
            {
                value = value / 10.0;
            }
            return value.ToString("f2");
        }
    }
}
