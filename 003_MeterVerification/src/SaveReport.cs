/*
 * Saves the verification report held in a named report control to a per-device folder under the
 * common application data path. The control writes CSV and PDF there, and a separate CSV export is
 * made of the named widget's data. The constructor binds to the control and subscribes to its
 * loaded event; when that event fires, the folder is shown in the print note and hyperlink and
 * Save runs. Pages may also call Save directly, and errors during binding or saving are logged,
 * not rethrown.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.IO;
using System.Globalization;
using DalraLor;
using DPI;
using SOLRELIO.UI;
using SOLRELIO.Controls;
using SOLRELIO.DortaTro;

namespace MeterVerification
{
    public class SaveReport
    {
        private IWidgetController _Controller = null;
        private string _Wizardname = string.Empty;
        private string _Controlname = string.Empty;
        private IWidgetController _IDeviceWidget = null;
        private MVReportControl _MvReport = null;

        public SaveReport(string Wizardname, string ControlName,IWidgetController Controller)
        {
            _Wizardname = Wizardname;
            _Controlname = ControlName;
            _Controller = Controller;

            try
            {
                InitializeReportControl(_Controlname);
            }
            catch (Exception ex)
            {
                // If binding fails, _MvReport can stay null, so later Save calls fail inside their
                // own try block and are only logged.
                Log.Error("SaveReport:Save - Exception message - " + (ex?.ToString()));
            }
        }

        private void InitializeReportControl(string controlname)
        {
            if (_Controller == null)
                throw new NullReferenceException("Controller is Null");

            IControl mvReportControl = _Controller.GetControl(controlname);
            _MvReport = mvReportControl as MVReportControl;
            // The handler is attached per SaveReport instance, so every instance bound to this
            // control runs its own Save when the control loads.
            _MvReport.OnMVReportControlLoaded += MvReport_OnMVReportControlLoaded;
        }

        private void MvReport_OnMVReportControlLoaded(object sender, EventArgs e)
        {
            // Only builds the path for display; Save below creates the folder.
            string filepath = GetFolderPath();
            StaticTextBlock txtPrintNote = _Controller.GetControl("PrintNoteWithSavedPath") as StaticTextBlock;
            // Set HyperLink
            string displayMsg = _Controller.ResourceProvider.GetString("PrintNoteWithSavedPath") + " \n" + filepath;
            txtPrintNote.SetLabelText(displayMsg);
            HyperLinkControl hyperlinkToReport = _Controller.GetControl("hyperlinkToReport") as HyperLinkControl;
            if (hyperlinkToReport != null)
            {
                hyperlinkToReport.SetNavigationURL(filepath);
            }
            Save();
        }

        public void Save()
        {
            try
            {
                // The widget is looked up on every Save, so the export uses the widget registered
                // at that moment.
                _IDeviceWidget = _Controller.Device.GetWidget(_Wizardname);

                string path = GetOrCreateFolderPath();

                _MvReport.ExportCSV(path);
                _MvReport.SaveReportToPDF(path);
               
                string csvDataName = _Controller.ResourceProvider.GetString("CSVReportDefaultName");
                // The name combines the localised format, the default name and the local time as
                // yyyy_MMM_dd_HHmm: four-digit year, the culture's abbreviated month, two-digit
                // day, then hours and minutes with no separator.
                string fileName = String.Format(_Controller.ResourceProvider.GetString("CSVReportNameFormat"), csvDataName, DateTime.Now.ToString("yyyy_MMM_dd_HHmm", System.Globalization.CultureInfo.CurrentCulture)) + ".csv";
                string completeFilePath = path + "\\" + fileName;
                ExportDataToCSVfile ExportOperation = new ExportDataToCSVfile(_IDeviceWidget);
                // The async export runs on a thread-pool task and Wait blocks until it completes,
                // so Save returns only after the CSV is written.
                Task.Run(async () => { await ExportOperation.ExportToCSV(completeFilePath, true); }).Wait();
                // Set only after all three exports succeed; any exception before this point leaves
                // it unset.
                _Controller.Device.IsSMVReportExported = true;

            }
            catch (Exception ex)
            {
                Log.Error("SaveReport:Save - Exception message - " + (ex?.ToString()));
            }
        }

        internal string GetOrCreateFolderPath()
        {
            string path = GetFolderPath();

            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            return path;
        }
        private string GetFolderPath()
        {
            // An empty Tag falls back to LongTag, and a null result becomes an empty string. For
            // example, Tag "" and LongTag "FT-101 " give "FT-101" after Trim below.
            string tag = !String.IsNullOrEmpty(_MvReport.DeviceInfo.Tag) ? _MvReport.DeviceInfo.Tag : _MvReport.DeviceInfo.LongTag;
            tag = (tag == null) ? string.Empty : tag;

            // The folder is the common data path, the localised Reports name, then tag-serial-run.
            // For example, tag FT1, sensor serial 123 and run 4 end in "\FT1-123-4".
            var Reportpath = SnapOnApplication.GetCommonAppDataPath("") + "\\" + _Controller.ResourceProvider.GetString("Reports") +
                             "\\" + tag.Trim() + "-" +
                             _MvReport.MeterVerificationContext.Report.SensorSerialNumber + "-" + _MvReport.RunNumber;
            return Reportpath;
        }
    }
}
