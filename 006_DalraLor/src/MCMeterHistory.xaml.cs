/*
 * Shows one device's meter verification history as a grid of past runs, with two header lines
 * naming its transmitter and sensor. InitializeHistoryStatusModel must run first. It stores the
 * device and resource provider, hands the provider to both cell converters, loads the device's
 * reports and passes them to MCMeterHistoryViewModel, which builds rows for at most 20 reports and
 * fills an abort dictionary. The converters underline cell text in blue when it contains none of
 * the known localized result strings. Clicking or selecting a row whose Reason is a key of that
 * dictionary, in the Reason column, shows the stored correction message.
 */
using DPI;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using DPI.Localization;
using SOLRELIO.Network;
using SOLRELIO.DortaTro;
using DPI.Windows;
using SciChart.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DalraLor
{
    public partial class MCMeterHistory : DataControl
    {
        /// <summary>
        /// Holds the abort dictionary that ShowHyperLinkPopUp reads. It is null until
        /// InitializeHistoryStatusModel runs, and the popup check allows for that.
        /// </summary>
        MCMeterHistoryViewModel MeterHistoryModel;
        /// <summary>
        /// Set by InitializeHistoryStatusModel. ApplyLabel, UpdateChartTitles and
        /// ShowHyperLinkPopUp dereference it without a check, so none of them may run earlier.
        /// </summary>
        IResourceProvider _ResourceProvider;
        
        public MVReport mvReport;
        public List<MVReport> _AllReports;
        /// <summary>
        /// Created in InitializeHistoryStatusModel and reused by UpdateChartTitles for its device
        /// info and data item queries.
        /// </summary>
        MeterVerificationContext _dbContext;
        public event PropertyChangedEventHandler PropertyChange;
        AMSDeviceIdentity _Identity;
        private string DELIMETER = string.Empty;
        public FDADeviceConfiguration FDADeviceConfiguration;
        ObservableCollection<HistoryStatusTable> MeterHistory;

        public MCMeterHistory()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The steps run in a needed order. The converters get the resource provider before the
        /// grid gets its items, so their first conversions can look up localized strings.
        /// _dbContext must exist before UpdateChartTitles uses it.
        /// </summary>
        public void InitializeHistoryStatusModel(IDevice device, IResourceProvider resourceProvider)
        {
            this._ResourceProvider = resourceProvider;
            this.Device = device;
            // The identity must be an AMSDeviceIdentity. Otherwise the as-cast yields null and
            // reading DeviceID for the report query throws.
            _Identity = Device.Identity as AMSDeviceIdentity;
            // Passing no view keeps the constructor from calling LoadCollection, so no background
            // worker is created here.
            MeterHistoryModel = new MCMeterHistoryViewModel(null, null);
            if (MeterHistoryModel == null) return;
            // FindResource throws when the key is not found. The as-cast gives null only when a
            // resource of another type is stored under this key.
            TextDecorationsConverter ct = FindResource("TextDecorationsConverter") as TextDecorationsConverter;
            if (ct != null)
            {
                ct.ResourceProvider = _ResourceProvider;
            }
            // Inside namespace DalraLor this name binds to the BrushConverter class below, not the
            // one in System.Windows.Media, because types of the enclosing namespace are found
            // before the using directives.
            BrushConverter bct = FindResource("BrushConverter") as BrushConverter;
            if (bct != null)
            {
                bct.ResourceProvider = _ResourceProvider;
            }

            _dbContext = new MeterVerificationContext();
            // Reports are selected by device ID, sensor serial number and device type code
            // together.
            List<MVReport> mvReportCollection = _dbContext.GetReportCollection(_Identity.DeviceID, _Identity.SensorSerialNumber, _Identity.DeviceTypeCode);
            // The id "MeterStatus" turns off the skip-until-ID filter in RetrievePreviousMVData,
            // and 20 caps how many reports it examines. With no reports it returns null, and the
            // grid then shows nothing.
            grdMeterHistory.ItemsSource = MeterHistoryModel.RetrievePreviousMVData("MeterStatus", 20, mvReportCollection, _ResourceProvider, this.Device.FDADeviceConfiguration);
            grdMeterHistory.Visibility = System.Windows.Visibility.Visible;
            ApplyLabel();
            // Gets the same list the query returned, so its last element in that order supplies
            // the header data.
            UpdateChartTitles(mvReportCollection);
        }

        public void ApplyLabel()
        {
            RunNumber.Header = _ResourceProvider.GetString("RunNumber");
            DateTime.Header = _ResourceProvider.GetString("DateTime");
            Result.Header = _ResourceProvider.GetString("Result");
            Reason.Header = _ResourceProvider.GetString("Reason");
        }

        /// <summary>
        /// Builds both sub-header lines from the last report in the list. With a null or empty
        /// list, both headers keep their previous text. Example with localized labels L1 to L4,
        /// transmitter model A, an empty transmitter serial, sensor model C and sensor serial D:
        /// SubHeader1 reads "L1: A, L2: , L3: C" and SubHeader2 reads "L4: D".
        /// </summary>
        private void UpdateChartTitles(List<MVReport> reportCollection)
        {
            String sName = String.Empty;
            if (reportCollection == null || reportCollection.Count == 0)
            {
                return;
            }
            MVReport lastReport = reportCollection.Last();
            // The device info is dereferenced without a check, so GetDeviceInfo must return an
            // object for this report.
            MVDeviceInfo deviceInfoRepot = _dbContext.GetDeviceInfo(lastReport);
            String sensormodel1 = deviceInfoRepot.SensorModel;
            String senserialnum1 = _Identity.SensorSerialNumber;
            var mvDataList = _dbContext.GetMVDataListForReport(lastReport.ID);
            // A sensor serial number stored with the report replaces the one from the current
            // device identity whenever the report has one.
            var Data = mvDataList.Where(I => I.Name == "FCFVDatalog_SensorSerialNumber").FirstOrDefault();
            if (Data != null)
            {
                senserialnum1 = Data.Value.ToString();
            }
            // Likewise, a stored sensor type replaces the sensor model taken from the device info.
            Data = mvDataList.Where(I => I.Name == "FCFVDatalog_SensorType").FirstOrDefault();
            if (Data != null)
            {
                sensormodel1 = Data.Value.ToString();
            }
            sName = _ResourceProvider.GetString("TransModel") + ": ";
            if (!String.IsNullOrEmpty(deviceInfoRepot.TransmitterModel))
            {
                sName = sName + deviceInfoRepot.TransmitterModel;
            }

            sName = sName + ", " + _ResourceProvider.GetString("TranSerialNum") + ": ";
            if (!String.IsNullOrEmpty(deviceInfoRepot.TransmitterSerialNumber))
            {
                sName = sName + deviceInfoRepot.TransmitterSerialNumber;
            }

            sName = sName + ", " + _ResourceProvider.GetString("SensorModel") + ": ";
            if (!String.IsNullOrEmpty(sensormodel1))
            {
                sName = sName + sensormodel1;
            }
            string serial = _ResourceProvider.GetString("SensorSerialNum") + ": ";
            if (!String.IsNullOrEmpty(senserialnum1))
            {
                serial = serial + senserialnum1;
            }


            SubHeader1.Text = sName;
            SubHeader2.Text = serial;
        }

        /// <summary>
        /// Raises PropertyChange only for a non-empty name and only when a handler is attached.
        /// </summary>
        public virtual void OnPropertyChange(string propertyName)
        {
            if (String.IsNullOrEmpty(propertyName))
                return;

            if (this.PropertyChange != null)
            {
                this.PropertyChange(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public delegate void UpdatedataSourceDelegate();
        /// <summary>
        /// A mouse press runs the popup check directly, while a selection change runs it through
        /// the dispatcher.
        /// </summary>
        private void grdMeterHistory_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowHyperLinkPopUp();
        }

        /// <summary>
        /// Shows the correction message only when all of these hold: a row is selected, the abort
        /// dictionary is not empty, the row's Reason is one of its keys, and the current cell is in
        /// the Reason column. Pass and fail rows, and rows for abort codes 0 or 1, never become
        /// keys, so they show nothing.
        /// </summary>
        public void ShowHyperLinkPopUp()
        {
            object selectedItem = grdMeterHistory.SelectedItem;
            if (selectedItem != null)
            {
                // The cast throws if the grid holds items of another type. RetrievePreviousMVData
                // fills it only with HistoryStatusTable rows.
                HistoryStatusTable consoleObj = (HistoryStatusTable)selectedItem;
                if (consoleObj != null)
                {
                    if (MeterHistoryModel != null && MeterHistoryModel.HistoryAbortDictionary.Count > 0)
                    {
                        if (MeterHistoryModel.HistoryAbortDictionary.ContainsKey(consoleObj.Reason))
                        {
                            if (grdMeterHistory.CurrentCell.Column != null)
                            {
                                // The column is recognised by its header text. This works because
                                // ApplyLabel set that header from the same resource key.
                                if (grdMeterHistory.CurrentCell.Column.Header.ToString() == _ResourceProvider.GetString("Reason"))
                                {
                                    DPIMessageBox.Show(MeterHistoryModel.HistoryAbortDictionary[consoleObj.Reason],
                                       _ResourceProvider.GetString("SmartMeterVerification"), DPIMessageBoxButtons.Ok, System.Windows.MessageBoxImage.Warning);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void grdMeterHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // BeginInvoke queues the check to run on the UI thread after this handler returns,
            // rather than inside the selection change itself.
            Dispatcher.BeginInvoke(new System.Action(ShowHyperLinkPopUp));
        }
    }

    /// <summary>
    /// Returns no decorations for empty text, when no resource provider is set, or when the text
    /// contains any of the localized pass, unknown, listed failure reason, MCError or ManualAbort
    /// strings. Any other text is underlined, including the MV_FAIL_UNDEF_13_14_15 text, which is
    /// not in the list. Matching uses Contains, so a longer text that merely includes one of these
    /// strings is also left plain.
    /// </summary>
    public class TextDecorationsConverter : IValueConverter
    {
        public IResourceProvider ResourceProvider { get; set; }
        TextDecorationCollectionConverter tdc = new TextDecorationCollectionConverter();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String s = value as string;
            if (!String.IsNullOrEmpty(s))
            {
                if (ResourceProvider != null)
                {
                    if (s.Contains(ResourceProvider.GetString("MeterStatusPassResult")) ||
                        s.Contains(ResourceProvider.GetString("unknown")) ||
                        s.Contains(ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_TOO_HIGH)) ||
                        s.Contains(ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_COAT_CORR)) ||
                        s.Contains(ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_CORR)) ||
                        s.Contains(ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_DAMAGE)) ||
                        s.Contains(ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_COAT_DAMAGE)) ||
                        s.Contains(ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_CORR_ER)) ||
                        s.Contains(ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_COAT)) ||
                        s.Contains(ResourceProvider.GetString("MCError")) ||
                        s.Contains(ResourceProvider.GetString("ManualAbort")))
                    {
                        return new TextDecorationCollection();
                    }
                    return TextDecorations.Underline;
                }
            }
            return new TextDecorationCollection();
        }
        public object ConvertBack(object value,
        Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Uses the same string list as TextDecorationsConverter. Matching or empty text returns
    /// DependencyProperty.UnsetValue, so the binding falls back to its fallback value or the
    /// property's default brush; any other text gets blue.
    /// </summary>
    public class BrushConverter : IValueConverter
    {
        public IResourceProvider ResourceProvider { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String s = value as string;
            if (!String.IsNullOrEmpty(s))
            {
                if (ResourceProvider != null)
                {
                    if (s.Contains(ResourceProvider.GetString("MeterStatusPassResult")) ||
                                            s.Contains(ResourceProvider.GetString("unknown")) ||
                                            s.Contains(ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_TOO_HIGH)) ||
                                            s.Contains(ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_COAT_CORR)) ||
                                            s.Contains(ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_CORR)) ||
                                            s.Contains(ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_DAMAGE)) ||
                                            s.Contains(ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_COAT_DAMAGE)) ||
                                            s.Contains(ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_CORR_ER)) ||
                                            s.Contains(ResourceProvider.GetString(MV_Fail_Reasons.MV_FAIL_COAT)) ||
                                            s.Contains(ResourceProvider.GetString("MCError")) ||
                                            s.Contains(ResourceProvider.GetString("ManualAbort")))
                    {
                        return DependencyProperty.UnsetValue;
                    }
                    return Brushes.Blue;
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// One grid row, built by ProcessData. SMVResult receives the result image URI and ResultText
    /// the localized Pass, Fail or Abort word. Reason holds the status text, which for abort rows
    /// is also the key into HistoryAbortDictionary.
    /// </summary>
    public class HistoryStatusTable
    {
        public int RunNumber
        {
            get;
            set;
        }

        public DateTime DateTime
        {
            get;
            set;
        }

        public String SMVResult
        {
            get;
            set;
        }

        public String Reason
        {
            get;
            set;
        }

        public Boolean IsReportExist
        {
            get;
            set;
        }

        public String ResultText
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Resource keys for failure reasons. CheckReason picks one from the masked failure bits, and
    /// both converters look up the same keys to leave those texts plain.
    /// </summary>
    public class MV_Fail_Reasons
    {
        public const string MV_FAIL_TOO_HIGH = "FaileBit6";
        public const string MV_FAIL_COAT_CORR = "FaileBit7";
        public const string MV_FAIL_CORR = "FaileBit8";
        public const string MV_FAIL_DAMAGE = "FaileBit9";
        public const string MV_FAIL_COAT_DAMAGE = "FaileBit10";
        public const string MV_FAIL_CORR_ER = "FaileBit11";
        public const string MV_FAIL_COAT = "FaileBit12";
        public const string MV_FAIL_UNDEF_13_14_15 = "FaileBit13";

    }
}
