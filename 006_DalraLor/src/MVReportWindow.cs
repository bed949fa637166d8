using System;
using System.Windows;
using System.Windows.Controls;
using DPI.Localization;
using MVSnapOnApp.UI;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;

namespace DalraLor
{
    /// <summary>
    /// The scheduler's report window: shows the stored run of an AMS tag at a run time (exact
    /// match, as MeterVerificationContext.GetReport(DateTime, tag)) with the chart of that device's
    /// runs, and saves it as PDF. Set ResourceProvider and FDADeviceConfiguration before showing.
    /// </summary>
    public class MVReportWindow : Window, IDisposable
    {
        private readonly string _AMSTag;
        private readonly DateTime _RunTime;
        private readonly MVReportView _View = new MVReportView();
        private readonly TextBlock _Message = new TextBlock { Margin = new Thickness(5), TextWrapping = TextWrapping.Wrap };
        /// <summary>
        /// Disabled until a report is shown: SavePdf_Click reads _Document, which is set only at
        /// that point.
        /// </summary>
        private readonly Button _SavePdf = new Button { MinWidth = 100, Margin = new Thickness(5), IsEnabled = false };
        private readonly Button _Close = new Button { MinWidth = 100, Margin = new Thickness(5) };
        private MeterVerificationContext _MeterVerificationContext;
        private MVReportDocument _Document;

        /// <summary>
        /// Only the layout is built here; the report is read on Loaded.
        /// </summary>
        public MVReportWindow(string amsTag, DateTime runTime)
        {
            _AMSTag = amsTag;
            _RunTime = runTime;
            Width = 760;
            Height = 800;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(_SavePdf);
            buttons.Children.Add(_Close);
            DockPanel.SetDock(buttons, Dock.Bottom);
            DockPanel.SetDock(_Message, Dock.Top);
            DockPanel root = new DockPanel();
            root.Children.Add(buttons);
            root.Children.Add(_Message);
            // Added last, so it fills the space DockPanel leaves between the bottom buttons and
            // the top message.
            root.Children.Add(_View);
            Content = root;

            _SavePdf.Click += SavePdf_Click;
            _Close.Click += (sender, e) => Close();
            Loaded += MVReportWindow_Loaded;
        }

        public IResourceProvider ResourceProvider { get; set; }

        public FDADeviceConfiguration FDADeviceConfiguration { get; set; }

        /// <summary>
        /// Runs on Loaded rather than in the constructor, so ResourceProvider and
        /// FDADeviceConfiguration set after construction are already in place.
        /// </summary>
        private void MVReportWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Title = GetString("MVGraphTitle") + " - " + _AMSTag;
            _SavePdf.Content = GetString("SaveAs");
            _Close.Content = GetString("Close");
            try
            {
                _MeterVerificationContext = new MeterVerificationContext();
                MVReport report = _MeterVerificationContext.GetReport(_RunTime, _AMSTag);
                // No run at exactly that time: the window shows a hint and Save stays disabled.
                if (report == null)
                {
                    _Message.Text = GetString("SelectTagFromHistoryList");
                    return;
                }
                _Document = new MVReportDocument(_MeterVerificationContext, report, ResourceProvider);
                // A null IsOffline counts as online here; only true passes false.
                _View.Show(_Document, _MeterVerificationContext,
                    _MeterVerificationContext.GetReportCollection(report.CPHartUniqueID, report.SensorSerialNumber, 0),
                    report.IsOffline != true, ResourceProvider, FDADeviceConfiguration);
                _SavePdf.IsEnabled = true;
            }
            catch (Exception ex)
            {
                DPI.Log.Error("MVReportWindow: the report could not be shown", ex);
                // Errors stay in the window as text instead of leaving the Loaded handler.
                _Message.Text = ex.Message;
            }
        }

        private void SavePdf_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog())
            {
                dialog.DefaultExt = "pdf";
                dialog.Filter = "PDF file (*.pdf)|*.pdf";
                dialog.AddExtension = true;
                dialog.RestoreDirectory = true;
                // Tag, sensor serial and run number joined by hyphens; AddExtension appends ".pdf"
                // when the user types no extension.
                dialog.FileName = _AMSTag + "-" + _Document.Report.SensorSerialNumber + "-" + _Document.Report.RunNumber;
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                try
                {
                    // The chart image file under the common application data folder is passed
                    // along with the target path.
                    _Document.WritePdf(dialog.FileName, SnapOnApplication.GetCommonAppDataPath(MVGraphSetting.ChartImageFileName));
                }
                catch (Exception ex)
                {
                    DPI.Log.Error("MVReportWindow: the PDF could not be written", ex);
                    _Message.Text = ex.Message;
                }
            }
        }

        /// <summary>
        /// Falls back to the key itself when there is no provider or the text is missing or empty,
        /// so labels never go blank.
        /// </summary>
        private string GetString(string key)
        {
            string text = ResourceProvider != null ? ResourceProvider.GetString(key) : null;
            return string.IsNullOrEmpty(text) ? key : text;
        }

        /// <summary>
        /// The context is disposed once and set to null, so a second call only closes the graph
        /// again.
        /// </summary>
        public void Dispose()
        {
            _View.CloseGraph();
            if (_MeterVerificationContext != null)
            {
                _MeterVerificationContext.Dispose();
                _MeterVerificationContext = null;
            }
        }
    }
}
