/*
 * Runs the meter verification wizard page where the user describes a test run: owner, contact,
 * company, telephone, test name, note and, for one report type, location and application service.
 * Enter caches the method widget, device and licence type and fills the fields, and ReEnter
 * refills them. OnNext clears the edit marks, sets the wizard buttons from the licence, the online
 * feature and the previous run's outcome, copies the test name and note into read-only items, and
 * then hands control back through the callback. OnBack shows the previous run's zero-flow offset
 * when an online run exists. OnNext relies on Enter having set the widget and licence fields.
 */
using System;

using SOLRELIO.UI;
using SOLRELIO.Data;
using SOLRELIO.Controls;
using SOLRELIO.DortaTro;

using NLog;

using System.Windows.Controls;

namespace MeterVerification
{
    class TestDefinitionPage : MethodPage
    {
        private MethodWidget _MethodWidget = null;
        private SnapOnDevice _Device = null;
        private AMSDeviceIdentity _Identity = null;
        /// <summary>
        /// Holds the name of enum value 2 until Enter replaces it with the connected device's
        /// licence type.
        /// </summary>
        string SMVLicenseType = ((AppConstants.SMVLicenseType)2).ToString();
        

        public override void Enter()
        {
            base.Enter();



            _MethodWidget = Controller.Widget as MethodWidget;
            // The wizard starts in the Beginning button state each time the page is entered.
            Wizard.SetButtonState(MethodPageButtonState.Beginning);
            // UpdateScreen reads the identity from Controller itself, so it does not depend on the
            // fields assigned below.
            UpdateScreen();
            _Device = Controller.Device as SnapOnDevice;
            _Identity = Controller.Device.Identity as AMSDeviceIdentity;
            SMVLicenseType = _Device.SMVLicenseType;
        }

        private void UpdateScreen()
        {
            string reportType = DalraLor.ReportSettings.ReportType;

            // An empty or null report type keeps 0, so the location fields are hidden.
            int reportNumber = 0;

            if (!string.IsNullOrEmpty(reportType))
            {
                // A non-numeric report type such as "abc" returns here, which leaves control
                // visibility and field values unchanged.
                if (!int.TryParse(reportType, out reportNumber))
                    return;
            }

            // Only the HMIProcessLocationId report type shows the two location-related controls.
            if (reportNumber == (int)ReportType.HMIProcessLocationId)
            {
                Controller.ShowControl(Controller.GetControl("Location"));
                Controller.ShowControl(Controller.GetControl("ApplicationService"));
            }
            else
            {
                Controller.HideControl(Controller.GetControl("Location"));
                Controller.HideControl(Controller.GetControl("ApplicationService"));
            }

            AMSDeviceIdentity mvDeviceIdentity = Controller.Device.Identity as AMSDeviceIdentity;
            if (null != mvDeviceIdentity)
            {
                // Looks up the customer-info report by device ID, sensor serial number and type
                // code; if there is none, nothing is prefilled.
                DalraLor.MVReport mvo = MeterVerificationApplication.MeterVerificationContext.GetCustomerInfoReport(mvDeviceIdentity.DeviceID, mvDeviceIdentity.SensorSerialNumber, mvDeviceIdentity.DeviceTypeCode);
                if (null == mvo)
                    return;

                // Only reports whose source is an HMI process prefill the fields from stored test
                // info.
                if (mvo.SourceType == (int)ReportSourceType.HMIProcess)
                {
                   
                    DalraLor.MVTestInfo mvti = MeterVerificationApplication.MeterVerificationContext.GetTestInfo(mvo);
                    if (null == mvti)
                        return;

                   
                    // Blank stored values are skipped, so whatever the field already holds stays
                    // in place.
                    if (!string.IsNullOrWhiteSpace(mvti.InstrumentOwner))
                        Controller.SetValue("InstrumentOwner", mvti.InstrumentOwner);
                    if (!string.IsNullOrWhiteSpace(mvti.TestedBy))
                        Controller.SetValue("ContactName", mvti.TestedBy);
                    if (!string.IsNullOrWhiteSpace(mvti.Company))
                        Controller.SetValue("CompanyName", mvti.Company);
                    if (!string.IsNullOrWhiteSpace(mvti.Telephone))
                        Controller.SetValue("Telephone", mvti.Telephone);
                    if (!string.IsNullOrWhiteSpace(mvti.TestName))
                        Controller.SetValue("TestName", mvti.TestName);
                    if (!string.IsNullOrWhiteSpace(mvti.Note))
                        Controller.SetValue("NoteText", mvti.Note);

                    // Location values are written only when the report type makes those controls
                    // visible.
                    if (reportNumber == (int)ReportType.HMIProcessLocationId)
                    {
                        if (!string.IsNullOrWhiteSpace(mvti.Location))
                            Controller.SetValue("Location", mvti.Location);

                        if (!string.IsNullOrWhiteSpace(mvti.AppService))
                            Controller.SetValue("ApplicationService", mvti.AppService);
                    }
                }
            }
        }


        public override void OnNext(LoadNextCallback callback)
        {
            DynamicItemCollection _bindableCollection = (Controller as WidgetController).BindableItemCollection;

            // These are the editable fields; their hot marks are cleared before the page is left.
            string[] hotItems = new string[] { "InstrumentOwner", "ContactName", "CompanyName", "Telephone", "TestName", "NoteText", "Location", "ApplicationService" };
            foreach (string item in hotItems)
            {
                if (Controller.GetItem(item).IsHot)
                    Controller.ClearHotItem(item);
            }

            // End is the default; the branches below may replace it.
            Wizard.SetButtonState(MethodPageButtonState.End);

            MVState previousRunState = _MethodWidget.GetPreviousRunState();
            // Online: a Basic licence disables the buttons, and a Passed, Failed or DeviceAbort
            // previous run gives Beginning. Any other state keeps End.
            if (Controller.Device.IsFeatureEnabled("IsOnlineMV"))
            {
                if (SMVLicenseType == AppConstants.SMVLicenseType.Basic.ToString())
                {
                    Wizard.SetButtonState(MethodPageButtonState.Disabled);
                }
                else if (previousRunState == MVState.Passed || previousRunState == MVState.Failed || previousRunState == MVState.DeviceAbort)
                {
                    Wizard.SetButtonState(MethodPageButtonState.Beginning);
                }
            }
            else
            {
                // Without the online feature, only a Passed previous run returns to Beginning.
                if (previousRunState == MVState.Passed)
                {
                    Wizard.SetButtonState(MethodPageButtonState.Beginning);
                }
                else
                {
                    Wizard.SetButtonState(MethodPageButtonState.End);
                }
            }

            // We need to capture the user value of TestName
            // and set readOnlyTestName (text block) to the same value.
            DataItem Orig_TestName = Controller.GetItem("TestName");
            DataItem Orig_NoteText = Controller.GetItem("NoteText");
            // The read-only items show the entered test name and note on later pages.
            DataItem Test_TestName = Controller.GetItem("ReadOnlyTestName");
            DataItem Note_NoteText = Controller.GetItem("ReadOnlyNoteText");

            if (Orig_TestName != null)
            {
                string currTestName = Convert.ToString(Orig_TestName.Value);

                // A blank or whitespace-only name becomes the localized "NotConfigured" text, for
                // example "  " is replaced.
                if (String.IsNullOrWhiteSpace(currTestName))
                    currTestName = Controller.ResourceProvider.GetString("NotConfigured");

                if (Test_TestName != null)
                    Test_TestName.SetValue(currTestName);
            }


            if (Orig_NoteText != null)
            {
                string currNoteText = Convert.ToString(Orig_NoteText.Value);

                if (String.IsNullOrWhiteSpace(currNoteText))
                    currNoteText = Controller.ResourceProvider.GetString("NotConfigured");

                if (Note_NoteText != null)
                    Note_NoteText.SetValue(currNoteText);
            }


            // The callback runs last, so the wizard moves on only after buttons and mirrored
            // values are set.
            callback();
        }

        public override void ReEnter()
        {
            base.ReEnter();
            // The cached device and licence fields are not refreshed on re-entry; only the screen
            // values are.
            UpdateScreen();
        }

        public override void OnCancel()
        {

           
            base.OnCancel();
        }

        public override void OnBack()
        {
            // Going back puts the wizard in the Cancel button state before the history is checked.
            Wizard.SetButtonState(MethodPageButtonState.Cancel);
            DalraLor.MVHistoryDataLog _mvHistoryLog = new DalraLor.MVHistoryDataLog(MeterVerificationApplication.MeterVerificationContext, Controller.Device, false);
            // A maximum online run number of 0 means no earlier online run is stored, so nothing
            // further is shown.
            if (_mvHistoryLog.OnlineMaxRunNumber != 0)
            {
                // we have a previous test
                AMSDeviceIdentity mvDeviceIdentity = Controller.Device.Identity as AMSDeviceIdentity;

                // Loads the report of the most recent online run for this device and sensor.
                DalraLor.MVReport mvReport = MeterVerificationApplication.MeterVerificationContext.GetReport(mvDeviceIdentity.DeviceID, mvDeviceIdentity.SensorSerialNumber, _mvHistoryLog.OnlineMaxRunNumber, Controller.Device.Identity.DeviceTypeCode);

                SetPreviousZeroVal(mvReport);

                // The results button is only enabled when a previous run exists and a licence
                // other than Basic (no SMV licence) is set.
                if (SMVLicenseType != null)
                {
                    // The previous-results button is enabled only when the licence is not Basic.
                    if(SMVLicenseType != AppConstants.SMVLicenseType.Basic.ToString())
                    (Controller.GetControl("ViewPreviousButtonResults") as ButtonControl).Enabled = true;
                }
            }
        }

        public void SetPreviousZeroVal(DalraLor.MVReport mvReport)
        {
            // Reports whose source is a WAV packet are skipped, so no previous zero value is shown
            // for them.
            if (mvReport.SourceType != (int)(ReportSourceType.WavPacket))
            {
                // Reads the stored flow signal offset at zero flow from the earlier report.
                DalraLor.MVData mvd = MeterVerificationApplication.MeterVerificationContext.GetMVData(mvReport, "FlowSignalOffsetAtZeroFlow");
                if (mvd != null)
                {
                    // An empty value leaves the PrevTestZero control in whatever visibility it
                    // already had.
                    if (!String.IsNullOrEmpty(mvd.Value))
                    {
                        Controller.ShowControl(Controller.GetControl("PrevTestZero"));
                        string val = mvd.Value;
                        Controller.SetUserValue("PrevTestZero", val);
                        // The hot mark is cleared after the value is set, so the loaded value does
                        // not count as a user edit.
                        Controller.ClearHotItem("PrevTestZero");
                    }
                }
            }


        }
    }
}
