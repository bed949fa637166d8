/*
 * Wizard page that shows the outcome of the run just finished: a result icon and text, the
 * transmitter and sensor header, the wizard buttons and a note on reaching the report. Enter and
 * ReEnter both call LoadUI, which caches the identity, the IsOnlineMV flag and the widget's
 * previous run state, then runs the four setters. Three setters branch only on that run state,
 * while SetSubHeader reads the latest stored report through MeterVerificationContext. Online runs
 * treat Passed and Failed alike, whereas offline runs treat only Passed as reportable.
 */
using System;
using System.Windows.Media.Imaging;
using DalraLor;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DPI;
using SOLRELIO.Controls;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;

namespace MeterVerification
{
    internal class TestResultPage : MethodPage
    {
        #region MethodPage Members

        public override void Enter()
        {
            base.Enter();
            LoadUI();
        }

        public override void ReEnter()
        {
            base.ReEnter();
            LoadUI();
        }

        private void LoadUI()
        {
            _Identity = Controller.Device.Identity as AMSDeviceIdentity;
            IsOnlineMV = Controller.Device.IsFeatureEnabled("IsOnlineMV");

            MethodWidget activeWidget = Controller.Widget as MethodWidget;
            // Read afresh on every visit, so returning to the page reflects the most recent run.
            MVRunState = activeWidget.GetPreviousRunState();

            SetLastMVResultStatus();
            SetSubHeader();
            SetButtonState();
            SetReportAvailStatus();
        }
        #endregion MethodPage Members
        private bool IsOnlineMV = false;
        private AMSDeviceIdentity _Identity;
        private MVState MVRunState;
        private string subtleTransmodel = string.Empty;
        private string subtleTranserialno = string.Empty;
        private string subtleSensmodel = string.Empty;
        private string subtleSenserialno = string.Empty;

        public string SubHeader1 = string.Empty;
        public string SubHeader2 = string.Empty;


        /// <summary>
        /// Online, any state other than Passed, Failed or DeviceAbort (DeviceAbortAtStart, for
        /// example) leaves the text empty. Offline, every state except Passed gets the
        /// not-available text.
        /// </summary>
        private void SetReportAvailStatus()
        {
            string txtAvailStatus = "";
            if (Controller.Device.IsFeatureEnabled("IsOnlineMV"))
            {
                if (MVRunState == MVState.Passed || MVRunState == MVState.Failed)
                {
                    txtAvailStatus = Controller.ResourceProvider.GetString("ReportBackButtonAvail_Txt");
                }
                else if (MVRunState == MVState.DeviceAbort)
                {
                    txtAvailStatus = Controller.ResourceProvider.GetString("ReportNotBackBtnAvail_Txt");
                }
            }
            else
            {
                if (MVRunState == MVState.Passed)
                {
                    txtAvailStatus = Controller.ResourceProvider.GetString("ReportBackButtonAvail_Txt");
                }
                else
                {
                    txtAvailStatus = Controller.ResourceProvider.GetString("ReportNotBackBtnAvail_Txt");
                }
            }

            ((Controller.GetControl("ReportBAckBtnAvailTxt") as StaticTextBlock)).SetLabelText(txtAvailStatus);
        }

        /// <summary>
        /// Starts from NextFinish and then overrides it. Online, Passed or Failed gives Next and
        /// DeviceAbort gives Cancel, while any other state keeps NextFinish. Offline, only Passed
        /// gives Next and everything else gives Cancel.
        /// </summary>
        private void SetButtonState()
        {
            this.Wizard.SetButtonState(MethodPageButtonState.NextFinish);

            if (Controller.Device.IsFeatureEnabled("IsOnlineMV"))
            {
                if (MVRunState == MVState.Passed || MVRunState == MVState.Failed)
                {
                    Wizard.SetButtonState(MethodPageButtonState.Next);
                }
                if (MVRunState == MVState.DeviceAbort)
                {
                    Wizard.SetButtonState(MethodPageButtonState.Cancel);
                }
            }
            else
            {
                if (MVRunState == MVState.Passed)
                {
                    Wizard.SetButtonState(MethodPageButtonState.Next);
                }
                else
                {
                    Wizard.SetButtonState(MethodPageButtonState.Cancel);
                }
            }

        }

        private void SetLastMVResultStatus()
        {
            string resultTxt = "";
            ImageControl image = Controller.GetControl("LastMVResultImg") as ImageControl;
            BitmapImage logo = new BitmapImage();
            logo.BeginInit();

            StaticTextBlock stTxtLastMVResult = (Controller.GetControl("LastMVResultTxt") as StaticTextBlock);

            // DeviceAbort and DeviceAbortAtStart share the abort text. Any other state leaves
            // resultTxt empty and sets no UriSource.
            if (MVRunState == MVState.Passed)
            {
                resultTxt = Controller.ResourceProvider.GetString("MV_Passed_Text");
                logo.UriSource = new Uri("/MeterVerification;component/AppData/Images/TickMark.ico", UriKind.Relative);
            }
            else if (MVRunState == MVState.Failed)
            {
                resultTxt = Controller.ResourceProvider.GetString("MV_Failed_Resut_Text");
                logo.UriSource = new Uri("/MeterVerification;component/AppData/Images/ErrorIcon.png", UriKind.Relative);
            }
            else if (MVRunState == MVState.DeviceAbort || MVRunState == MVState.DeviceAbortAtStart)
            {
                resultTxt = Controller.ResourceProvider.GetString("Meter_Abort_Result_Text");
                // Aborts use the error icon here, whereas the previous-result page uses the
                // exclamation icon.
                logo.UriSource = new Uri("/MeterVerification;component/AppData/Images/ErrorIcon.png", UriKind.Relative);
            }

            logo.EndInit();
            image.Source = logo;
            stTxtLastMVResult.SetLabelText(resultTxt);
        }

        /// <summary>
        /// Assembled the same way as the previous-result page's header, except that each displayed
        /// line puts the serial number before the model.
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
            // Fallback serial taken from the context's current Report, replaced below by the
            // report's FCFVDatalog_SensorSerialNumber item when present.
            string sensserialno = MeterVerificationApplication.MeterVerificationContext.Report.SensorSerialNumber.Trim();

            List<MVData> reportDatalist = MeterVerificationApplication.MeterVerificationContext.GetMVDataListForReport(report.ID);
            MVData data = reportDatalist.Where(I => I.Name == "FCFVDatalog_SensorSerialNumber").FirstOrDefault();
            if (data != null)
                sensserialno = data.Value.ToString();

            data = reportDatalist.Where(I => I.Name == "FCFVDatalog_SensorType").FirstOrDefault();
            if (data != null)
                sensmodel = data.Value.ToString();

            string subheader = Controller.ResourceProvider.GetString("TransModel") + ": ";//"Transmitter Model: ";
            if (!string.IsNullOrEmpty(mvReportDeviceInfo.TransmitterModel))
                subheader += mvReportDeviceInfo.TransmitterModel;
            // The subtle fields persist across visits, so an empty value on a later visit leaves
            // the earlier serial or sensor text in place.
            subtleTransmodel = subheader;

            subheader = subheader + ", " + Controller.ResourceProvider.GetString("TranSerialNum") + ": ";//"Tranmsitter Serial No: ";
            if (!string.IsNullOrEmpty(mvReportDeviceInfo.TransmitterSerialNumber))
            {
                subheader = subheader + mvReportDeviceInfo.TransmitterSerialNumber;
                subtleTranserialno = " " + Controller.ResourceProvider.GetString("TranSerialNum") + ": " + mvReportDeviceInfo.TransmitterSerialNumber.ToString().Trim();
            }

            subheader = subheader + ", " + Controller.ResourceProvider.GetString("SensorModel") + ": ";//"Sensor Model: ";
            if (!string.IsNullOrEmpty(sensmodel))
            {
                subheader = subheader + sensmodel;
                subtleSensmodel = " " + Controller.ResourceProvider.GetString("SensorModel") + ": " + sensmodel.ToString().Trim();
            }

            if (MeterVerificationApplication.MeterVerificationContext.Report != null)
            {
                subheader = subheader + ", " + Controller.ResourceProvider.GetString("SensorSerialNum") + ": ";//"Sensor Serial No: ";
                if (!string.IsNullOrEmpty(sensserialno))
                {
                    subheader = subheader + sensserialno;
                    subtleSenserialno = " " + Controller.ResourceProvider.GetString("SensorSerialNum") + ": " + sensserialno.Trim();
                }

                // For example, serial 7 and model A give " [TranSerialNum]: 7, [TransModel]: A";
                // the leading space comes from the serial piece.
                string SubHeader1 = subtleTranserialno + ", " + subtleTransmodel;
                string SubHeader2 = subtleSenserialno + ", " + subtleSensmodel;

                if (HeadertTxt != null)
                    HeadertTxt.SetLabelText(Controller.ResourceProvider.GetString("MVGraphTitle"));
                if (SubHeadertTxt1 != null)
                    SubHeadertTxt1.SetLabelText(SubHeader1);
                if (SubHeadertTxt2 != null)
                    SubHeadertTxt2.SetLabelText(SubHeader2);
            }


        }

        /// <summary>
        /// Sets Cancel, then hands the callback to the base OnNext to load the next page.
        /// </summary>
        public override void OnNext(LoadNextCallback callback)
        {
            this.Wizard.SetButtonState(MethodPageButtonState.Cancel);
            base.OnNext(callback);
        }

        /// <summary>
        /// Sets the button state to Next without calling the base handler.
        /// </summary>
        public override void OnBack()
        {
            this.Wizard.SetButtonState(MethodPageButtonState.Next);
        }

        private void ChartControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public override void OnFinish()
        {
            CloseMVReport();
            base.OnFinish();
        }

        #region WidgetBase Members

        public override void WidgetClosing()
        {
            CloseMVReport();
            base.WidgetClosing();
        }

        #endregion WidgetBase Members

        public override void OnCancel()
        {
            CloseMVReport();
            base.OnCancel();
        }

        /// <summary>
        /// Each control is closed only if found. Exceptions are logged, so Cancel, Finish and
        /// widget closing still reach their base handlers.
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
                Log.Error("TestResultPage:CloseMVReport - Exception message - ", ex);
            }

        }

    }
}
