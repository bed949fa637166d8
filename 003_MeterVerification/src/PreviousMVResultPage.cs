/*
 * Wizard page that shows the latest stored verification report for the connected device: a result
 * icon and text, a transmitter and sensor header, a history table or result chart, and whether an
 * earlier report can be viewed. Enter caches the identity and two feature flags, then calls the
 * four setters. Those setters look reports up through the shared MeterVerificationContext, keyed
 * by the identity's DeviceID, SensorSerialNumber and DeviceTypeCode. The Back or Cancel state
 * chosen in SetReportAvailStatus decides where the user can go next. Cancel, Finish and widget
 * closing all close the report and chart controls.
 */
using System;
using System.Windows.Media.Imaging;
using DalraLor;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using DPI;
using SOLRELIO.Controls;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;

namespace MeterVerification
{
    internal class PreviousMVResultPage : MethodPage
    {
        private bool IsOnlineMV;
        private AMSDeviceIdentity _Identity;
        private bool IsMCSupported;
        public string SubHeader1 =string.Empty;
        public string SubHeader2 =string.Empty;
        #region MethodPage Members

        public override void Enter()
        {
            base.Enter();
            _Identity = Controller.Device.Identity as AMSDeviceIdentity;
            IsOnlineMV = Controller.Device.IsFeatureEnabled("IsOnlineMV");
            IsMCSupported = Controller.Device.IsFeatureEnabled("IsMCSupported");
            // These run only after the identity and flags are cached, because each of them reads
            // those fields.
            SetLastMVResultStatus();
            SetSubHeader();
            SetReportAvailStatus();
            LoadGraph();
        }

        /// <summary>
        /// IsMCSupported chooses the display. If set, the history table is initialised from the
        /// device and resource provider. Otherwise an MVTestResult is built from the chart
        /// control's GetPego() result, the MeterWidgetVerification widget, and the device ID and
        /// sensor serial number, then loaded. A missing control is logged and the page carries on
        /// without it.
        /// </summary>
        private void LoadGraph()
        {
            IWidgetController activeWidget = Controller.Device.GetWidget("MeterWidgetVerification");
            IControl tablecontrol = Controller.GetControl("MVHistoryTable");
            IControl control = Controller.GetControl("MVGraphImg");
            if (IsMCSupported)
            {
                if (tablecontrol != null)
                {
                    (tablecontrol as MCMeterHistory).InitializeHistoryStatusModel(Controller.Device, Controller.ResourceProvider);
                }
                else
                    Log.Error("MVStartPage:tablecontrol is null  ");
            }
            else
            {
                if (control != null)
                {
                    var mvGraph = new MVTestResult((control as MVChartControl).GetPego(),
                        Controller.Device,
                        activeWidget,
                        _Identity.DeviceID,
                        _Identity.SensorSerialNumber,
                        MeterVerificationApplication.MeterVerificationContext);

                    mvGraph.Load();
                }
                else
                    Log.Error("MVStartPage:control is null  ");
            }
        }

        /// <summary>
        /// Sets the wizard button state to Cancel before invoking the callback that loads the next
        /// page.
        /// </summary>
        public override void OnNext(LoadNextCallback callback)
        {
            var bindableItemCollection = (Controller as WidgetController).BindableItemCollection;
            this.Wizard.SetButtonState(MethodPageButtonState.Cancel);
            callback.Invoke();
        }

        public override void OnCancel()
        {
            CloseMVReport();
            base.OnCancel();

        }

        public override void OnFinish()
        {
            CloseMVReport();
            base.OnFinish();
        }

        public override void WidgetClosing()
        {
            CloseMVReport();
            base.WidgetClosing();
        }
        #endregion MethodPage Members
        #region Private methods
        /// <summary>
        /// Pieces of the two displayed sub-header lines, each a localised label plus its value.
        /// SetSubHeader refreshes the serial and sensor pieces only when their value is non-empty,
        /// so an empty value leaves the earlier text, which starts out empty.
        /// </summary>
        private string subtleTransmodel = string.Empty;
        private string subtleTranserialno = string.Empty;
        private string subtleSensmodel = string.Empty;
        private string subtleSenserialno = string.Empty;
        /// <summary>
        /// Upper bound handed to GetReportCollection when searching for a viewable earlier report.
        /// </summary>
        private int _numberOfReportsToFetch = 20;
        #endregion
        /// <summary>
        /// Each control is closed only if it is found. Any exception is logged and swallowed, so
        /// Cancel, Finish and widget closing still reach their base handlers.
        /// </summary>
        private void CloseMVReport()
        {
            try
            {
                IControl printReport = Controller.GetControl("MVReport");
                IControl graphImg = Controller.GetControl("MVGraphImg");
                if (printReport != null)
                    (printReport as MVReportControl).Close();
                if (graphImg != null)
                    (graphImg as MVChartControl).Close();
            }
            catch (Exception ex)
            {
                Log.Error("PreviousMVResultPage:CloseMVReport - Exception message - ", ex);
            }
        }
        /// <summary>
        /// If the device has no stored report, the method returns early and the result image and
        /// text keep whatever they held.
        /// </summary>
        private void SetLastMVResultStatus()
        {
            MVReport report = MeterVerificationApplication.MeterVerificationContext.GetLatestReport(_Identity.DeviceID,
                _Identity.SensorSerialNumber,
                _Identity.DeviceTypeCode);

            if (report == null)
                return;

            // A non-zero AbortCode takes precedence over pass or fail. For example, abort 3 with
            // Result true still shows the abort text and the exclamation icon.
            short abort = Convert.ToInt16(MeterVerificationApplication.MeterVerificationContext.GetMVData(report, "AbortCode").Value);
            bool? mvResult = report.Result;

            string resultTxt = "";
            ImageControl image = Controller.GetControl("PrevLastMVResultImg") as ImageControl;
            BitmapImage logo = new BitmapImage();
            // BeginInit and EndInit bracket the UriSource assignment, so the bitmap loads once
            // with its final source.
            logo.BeginInit();
            var stTxtLastMVResult = (Controller.GetControl("PrevLastMVResultTxt") as StaticTextBlock);
            if (abort == 0)
            {
                // With AbortCode 0 the nullable Result is cast to bool, which requires it to have
                // a value.
                if ((bool)mvResult)
                {
                    resultTxt = Controller.ResourceProvider.GetString((bool)mvResult == true ? "MV_Passed_Text" : "MV_Failed_Resut_Text");
                    logo.UriSource = new Uri("/MeterVerification;component/AppData/Images/TickMark.ico", UriKind.Relative);
                }
                else
                {
                    resultTxt = Controller.ResourceProvider.GetString((bool)mvResult == true ? "MV_Passed_Text" : "MV_Failed_Resut_Text");
                    logo.UriSource = new Uri("/MeterVerification;component/AppData/Images/ErrorIcon.png", UriKind.Relative);
                }
            }
            else
            {
                resultTxt = Controller.ResourceProvider.GetString("Meter_Abort_Result_Text");
                logo.UriSource = new Uri("/MeterVerification;component/AppData/Images/ExlamatoryMark.ico", UriKind.Relative);
            }
            logo.EndInit();
            image.Source = logo;
            stTxtLastMVResult.SetLabelText(resultTxt);
        }

        /// <summary>
        /// Builds the header lines from the latest report's device info. The sensor serial number
        /// and sensor type recorded in the report's own data items take priority over the device
        /// info and the context's current Report.
        /// </summary>
        private void SetSubHeader()
        {
            StaticTextBlock HeadertTxt = (Controller.GetControl("HeadertTxt") as StaticTextBlock);
            StaticTextBlock SubHeadertTxt1 = (Controller.GetControl("SubHeadertTxt1") as StaticTextBlock);
            StaticTextBlock SubHeadertTxt2 = (Controller.GetControl("SubHeadertTxt2") as StaticTextBlock);

            MVReport report = MeterVerificationApplication.MeterVerificationContext.GetLatestReport(_Identity.DeviceID,
                _Identity.SensorSerialNumber,
                _Identity.DeviceTypeCode);

            if (report == null)
                return;

            MVDeviceInfo mvReportDeviceInfo = MeterVerificationApplication.MeterVerificationContext.GetDeviceInfo(report);
            string sensmodel = mvReportDeviceInfo.SensorModel;
            // This is only the starting value, read from the context's current Report. It is
            // replaced below when the report holds an FCFVDatalog_SensorSerialNumber item.
            string sensserialno = MeterVerificationApplication.MeterVerificationContext.Report.SensorSerialNumber.Trim();

            List<MVData> reportDatalist = MeterVerificationApplication.MeterVerificationContext.GetMVDataListForReport(report.ID);
            MVData data = reportDatalist.Where(I => I.Name == "FCFVDatalog_SensorSerialNumber").FirstOrDefault();
            if (data != null)
                sensserialno = data.Value.ToString();

            data = reportDatalist.Where(I => I.Name == "FCFVDatalog_SensorType").FirstOrDefault();
            if (data != null)
                sensmodel = data.Value.ToString();

            // subtleTransmodel always receives the label and ": ", with the transmitter model
            // appended only when it is non-empty.
            string subheader = Controller.ResourceProvider.GetString("TransModel") + ": ";
            if (!string.IsNullOrEmpty(mvReportDeviceInfo.TransmitterModel))
                subheader += mvReportDeviceInfo.TransmitterModel;
            subtleTransmodel = subheader;

            subheader = subheader + ", " + Controller.ResourceProvider.GetString("TranSerialNum") + ": ";
            if (!string.IsNullOrEmpty(mvReportDeviceInfo.TransmitterSerialNumber))
            {
                subheader = subheader + mvReportDeviceInfo.TransmitterSerialNumber;
                // Unlike the model piece, this piece starts with a space, holds a trimmed value,
                // and is refreshed only when the serial number is non-empty.
                subtleTranserialno = " " + Controller.ResourceProvider.GetString("TranSerialNum") + ": " + mvReportDeviceInfo.TransmitterSerialNumber.ToString().Trim();
            }

            subheader = subheader + ", " + Controller.ResourceProvider.GetString("SensorModel") + ": ";
            if (!string.IsNullOrEmpty(sensmodel))
            {
                subheader = subheader + sensmodel;
                subtleSensmodel = " " + Controller.ResourceProvider.GetString("SensorModel") + ": " + sensmodel.ToString().Trim();
            }

            // The header controls are set only when the context has a current Report; otherwise
            // they keep their previous text.
            if (MeterVerificationApplication.MeterVerificationContext.Report != null)
            {
                subheader = subheader + ", " + Controller.ResourceProvider.GetString("SensorSerialNum") + ": ";
                if (!string.IsNullOrEmpty(sensserialno))
                {
                    subheader = subheader + sensserialno;
                    subtleSenserialno = " " + Controller.ResourceProvider.GetString("SensorSerialNum") + ": " + sensserialno.Trim();
                }

                // Line one pairs transmitter model with serial, line two sensor model with serial.
                // For example, model A and serial 7 give "[TransModel]: A,  [TranSerialNum]: 7",
                // with two spaces because the serial piece carries its own leading space.
                string SubHeader1 = subtleTransmodel + ", " + subtleTranserialno;
                string SubHeader2 = subtleSensmodel + ", " + subtleSenserialno;

                if (HeadertTxt != null)
                    HeadertTxt.SetLabelText(Controller.ResourceProvider.GetString("MVGraphTitle"));
                if (SubHeadertTxt1 != null)
                    SubHeadertTxt1.SetLabelText(SubHeader1);
                if (SubHeadertTxt2 != null)
                    SubHeadertTxt2.SetLabelText(SubHeader2);
            }
        }

        //Method to check any previous run status available if not the Report button functionality would be disabled
        private void SetReportAvailStatus()
        {
            // Searches up to _numberOfReportsToFetch stored reports for one that counts as
            // viewable, then sets the button state and status text from the outcome.
            bool reportavail = false;
            short mvRuncount = Convert.ToInt16(Controller.GetValue(IsOnlineMV ? "FCFVDatalog_RunNumber" : "FCFValidationCounter"));
            List<MVReport> reportCollection = MeterVerificationApplication.MeterVerificationContext.GetReportCollection(_Identity.DeviceID, _Identity.SensorSerialNumber, _Identity.DeviceTypeCode, _numberOfReportsToFetch);
            List<MVData> mvdataAbortCollection = MeterVerificationApplication.MeterVerificationContext.GetMVDataListForName("AbortCode");
            foreach (var mvReport in reportCollection)
            {
                // Reports with SourceType 0 are skipped, and so are reports with no matching
                // AbortCode item.
                if (mvReport.SourceType != 0)
                {
                    MVData mvDataabort = null;
                    // All AbortCode items are fetched once for the whole loop and matched to each
                    // report by ReportID.
                    if (mvdataAbortCollection != null && mvdataAbortCollection.Count > 0)
                        mvDataabort = mvdataAbortCollection.Where(m => m.ReportID == mvReport.ID).FirstOrDefault();
                    if (mvDataabort != null)
                    {
                        int abort = Convert.ToInt16(mvDataabort.Value);
                        bool? mvResult = mvReport.Result;
                        // Online, any report with abort 0 qualifies, whether it passed or failed.
                        // Offline, the report must also have passed, so an offline report with
                        // abort 0 and Result false or null is skipped.
                        if (IsOnlineMV)
                        {
                            if (abort == 0)
                            {
                                reportavail = true;
                                break;
                            }
                        }
                        else
                        {
                            if (abort == 0 && mvResult == true)
                            {
                                reportavail = true;
                                break;
                            }
                        }
                    }
                }
            }

            string txtAvailStatus = "";
            // With a viewable report the Back state is set. Without one, the Cancel state is set
            // and the widget's back button is also switched off.
            if (reportavail)
            {
                Wizard.SetButtonState(MethodPageButtonState.Back);
                txtAvailStatus = Controller.ResourceProvider.GetString("ReportAvail_Txt");
            }
            else
            {
                Wizard.SetButtonState(MethodPageButtonState.Cancel);
                // BackButtonState is run through the application dispatcher so it executes on the
                // UI thread; Invoke waits until it has finished.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {

                    (Controller.Widget as MethodWidget).BackButtonState(false);
                }));
                txtAvailStatus = Controller.ResourceProvider.GetString("ReportNotAvail_Txt");
            }
            ((Controller.GetControl("ReportAvailTxt") as StaticTextBlock)).SetLabelText(txtAvailStatus);
        }
    }
}
