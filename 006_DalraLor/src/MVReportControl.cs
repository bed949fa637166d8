using System;
using System.Windows;
using MVSnapOnApp.UI;
using SOLRELIO.Controls;
using SOLRELIO.DortaTro;

namespace DalraLor
{
    /// <summary>
    /// The wizard's report page control ("MVReport"): once shown it loads the device's latest stored
    /// run (highest ROWID), shows it (MVReportView) and raises OnMVReportControlLoaded; the page then
    /// saves it with ExportCSV and SaveReportToPDF into the report folder it builds from DeviceInfo,
    /// MeterVerificationContext.Report and RunNumber.
    /// </summary>
    public class MVReportControl : DataControl
    {
        /// <summary>File name (without extension) of the report's CSV and PDF in the report folder.</summary>
        public const string ReportFileName = "MVReport";

        private readonly MVReportView _View = new MVReportView();
        private MVReportDocument _Document;

        public event EventHandler OnMVReportControlLoaded;

        public MVReportControl()
        {
            Content = _View;
        }

        /// <summary>The store the report is read from; its Report is the shown run.</summary>
        public MeterVerificationContext MeterVerificationContext { get; set; }

        /// <summary>Device details stored with the shown run (empty when none were stored).</summary>
        public MVDeviceInfo DeviceInfo { get; private set; }

        public int RunNumber { get; private set; }

        public override void Initialize()
        {
            base.Initialize();
            Loaded -= MVReportControl_Loaded;
            Loaded += MVReportControl_Loaded;
        }

        private void MVReportControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadReport();
            }
            catch (Exception ex)
            {
                DPI.Log.Error("MVReportControl: the report could not be loaded", ex);
                return;
            }
            EventHandler handler = OnMVReportControlLoaded;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void LoadReport()
        {
            AMSDeviceIdentity identity = Device.Identity as AMSDeviceIdentity;
            if (MeterVerificationContext == null)
                MeterVerificationContext = new MeterVerificationContext();

            MVReport report = MeterVerificationContext.GetLatestReport(identity.DeviceID, identity.SensorSerialNumber, identity.DeviceTypeCode);
            if (report == null)
                throw new InvalidOperationException("No stored run for device " + identity.DeviceID + ", sensor " + identity.SensorSerialNumber);
            MeterVerificationContext.Report = report;
            _Document = new MVReportDocument(MeterVerificationContext, report, Device.ResourceProvider);
            DeviceInfo = _Document.DeviceInfo ?? new MVDeviceInfo();
            RunNumber = report.RunNumber ?? 0;

            _View.Show(_Document, MeterVerificationContext,
                MeterVerificationContext.GetReportCollection(identity.DeviceID, identity.SensorSerialNumber, identity.DeviceTypeCode),
                Device.IsFeatureEnabled("IsOnlineMV"), Device.ResourceProvider, Device.FDADeviceConfiguration);
        }

        /// <summary>Writes &lt;path&gt;\MVReport.csv.</summary>
        public void ExportCSV(string path)
        {
            _Document.WriteCsv(path + "\\" + ReportFileName + ".csv");
        }

        /// <summary>Writes &lt;path&gt;\MVReport.pdf with the chart drawn on the page.</summary>
        public void SaveReportToPDF(string path)
        {
            _Document.WritePdf(path + "\\" + ReportFileName + ".pdf", SnapOnApplication.GetCommonAppDataPath(MVGraphSetting.ChartImageFileName));
        }

        public override void Close()
        {
            base.Close();
            try
            {
                _View.CloseGraph();
            }
            catch (Exception ex)
            {
                DPI.Log.Error("MVReportControl: error while disposing the report chart", ex);
            }
        }
    }
}
