/*
 * Drives the device information page of a meter verification wizard. On construction it reads
 * feature flags from the device and starts a background loop that polls link status every 2 s and
 * toggles the status and progress text. Initialize fills in the device name and tag fields.
 * AfterSubscribe then runs once: it builds the MVHistoryDataLog that the sync code depends on,
 * reads extra device items and, for online verification, starts one of two worker threads that
 * pull up to 20 stored verification runs from the device into the local store. The worker sets
 * SyncCompleted when it ends, which the status loop reads, and it stops early when StopSync or
 * MeterVerificationApplication.Exit is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using DPI;
using SOLRELIO.UI;
using SOLRELIO.DortaTro;
using SOLRELIO.Common;
using DPI.DeviceUI.Mediators;
using SOLRELIO.Data;
using SOLRELIO.Controls;
using DalraLor;
using System.Threading;

namespace MeterVerification
{
    /// <summary>
    /// Holds per-page state shared by the UI callbacks, the status thread and the sync worker
    /// thread; Dispose is used here only to stop the status thread.
    /// </summary>
    public class DeviceInfoPageMediator : WidgetMediatorBase, IDisposable
    {
        #region Private Variables
        /// <summary>
        /// Device definitions from this registry give the transmitter descriptor, which is used as
        /// the page title in Initialize and as TransmitterModel on each synced report.
        /// </summary>
        private DeviceRegistry deviceRegistry { get; set; }
        /// <summary>
        /// Created in AfterSubscribe, so both sync methods, which move through and read the device
        /// data log with it, can only run after that call.
        /// </summary>
        private MVHistoryDataLog _DBData;
        private IWizard _Wizard;
        private bool IsOnlineMV;
        private bool Is8XX;
        private bool IsFFDevice;
        private bool Is2700FFDevice;
        private bool IsHARTDevice;
        private bool IsMCSupported;
        private SnapOnDevice _Device;
        /// <summary>
        /// Set from outside this class and tested by both sync loops before each run; when it is
        /// set, both methods skip the View previous results update, and the legacy sync also skips
        /// saving.
        /// </summary>
        public bool StopSync;
        private AMSDeviceIdentity _Identity;
        /// <summary>
        /// Filled by SyncGen5HistoryData; SyncLegacyHistoryData collects into a local list of the
        /// same name instead.
        /// </summary>
        private List<MVReport> lstReport = new List<MVReport>();
        /// <summary>
        /// Starts as the ERROR name and is replaced in the constructor by the device's value; only
        /// a value that is neither null nor Basic enables the previous-results button.
        /// </summary>
        private String SMVLicenseType = AppConstants.SMVLicenseType.ERROR.ToString();
        /// <summary>
        /// Set true by either sync method when it ends, whether or not it failed; while it is
        /// false, the status loop may hide or re-show the sync progress text.
        /// </summary>
        public bool SyncCompleted;
        /// <summary>
        /// Makes AfterSubscribe act only on the first subscription update, so the device reads and
        /// the sync thread start once per page.
        /// </summary>
        private bool _UpdatedOnce;
        /// <summary>
        /// Runs UpdateCommunicationStatus from construction until it is aborted or the application
        /// exits.
        /// </summary>
        private Thread Communicationstatuscheck;
        #endregion

        /// <summary>
        /// Intialize members
        /// </summary>
        /// <param name="name"></param>
        /// <param name="controller"></param>
        /// <param name="widgetDefinition"></param> 
        public DeviceInfoPageMediator(string name, IWidgetController controller, WidgetDefinition widgetDefinition) : base(name, controller, widgetDefinition)
        {
            _Device = _DeviceWidget.Device as SnapOnDevice;
            _Identity = _Device.Identity as AMSDeviceIdentity;
            _Wizard = _DeviceWidget.Widget as IWizard;
            // The feature flags are read once here and then decide every branch in this class.
            IsOnlineMV = _Device.IsFeatureEnabled("IsOnlineMV");
            Is8XX = _Device.IsFeatureEnabled("Is8XX");
            IsFFDevice = _Device.IsFeatureEnabled("IsFFDevice");
            Is2700FFDevice = _Device.IsFeatureEnabled("Is2700FFDevice");
            IsHARTDevice = _Device.IsFeatureEnabled("IsHARTDevice");
            IsMCSupported = _Device.IsFeatureEnabled("IsMCSupported");
            // The status thread starts before Initialize has run, which is why
            // UpdateCommunicationStatus looks up the status control again on each pass while it is
            // still null.
            Communicationstatuscheck = new Thread(UpdateCommunicationStatus);
            Communicationstatuscheck.Start();
            SMVLicenseType = _Device.SMVLicenseType;
            deviceRegistry = new DeviceRegistry();
        }

        /// <summary>
        /// Initializes the contents of the widget.
        /// </summary>
        public override void Initialize()
        {
            // The definition is looked up by vendor code, device type code, software revision and
            // lower-cased device type; its Descriptor becomes the DeviceName shown on the page.
            DeviceDefinition CurrentDevice = deviceRegistry.Configuration.GetDeviceDefinition(_Identity.VendorCode.ToString(),
                                               _Identity.DeviceTypeCode.ToString(), _Identity.SoftwareRevision.ToString(), _Identity.DeviceType.ToLower());
            _DeviceWidget.SetValue("DeviceName", CurrentDevice.Descriptor);
            // The wizard buttons stay hidden until AfterSubscribe has read the device and switches
            // them to Back enabled, Continue disabled.
            _Wizard.SetButtonState(MethodPageButtonState.NoButtons);
            CustomizeTagField();
        }

        /// <summary>
        /// Operates on separate thread. Bgaund task of checking communication status
        /// if communiocatrion is lost Communication status dialog is displayed
        /// </summary>
        private void UpdateCommunicationStatus()
        {
            StaticTextBlock devicecommunicationstatus = _DeviceWidget.GetControl("CommunicationStatusDevicePage") as StaticTextBlock;
            // commstats records that the progress text was hidden because of status 1 during an
            // online sync, so the text can be shown again when the status changes.
            bool commstats = false;
            // Loops every 2 s until MeterVerificationApplication.Exit is set or the thread is
            // aborted by HideCommunicationsStatus or Dispose.
            while (!MeterVerificationApplication.Exit)
            {
                try
                {
                    if(devicecommunicationstatus == null)
                        devicecommunicationstatus = _DeviceWidget.GetControl("CommunicationStatusDevicePage") as StaticTextBlock;
                    // Exceptions are logged and the loop continues after the same delay.
                    if (_Device.DataSource.GetCommunicationStatus() == 1)
                    {
                        if (devicecommunicationstatus != null)
                        {
                            // On status 1 the status text is shown and the page wait text hidden;
                            // during an unfinished online sync the progress text is hidden too and
                            // commstats is set.
                            devicecommunicationstatus.Visible = true;
                            _DeviceWidget.HideControl(_DeviceWidget.GetControl("ScreenWaitTxt"));
                            if (IsOnlineMV && !SyncCompleted)
                            {
                                _DeviceWidget.HideControl(_DeviceWidget.GetControl("SyncDataWait"));
                                commstats = true;
                            }
                        }
                    }
                    else
                    {
                        if (devicecommunicationstatus != null)
                        {
                            devicecommunicationstatus.Visible = false;
                            // commstats is never reset, so once set it makes the progress text
                            // reappear on every later pass where the link is not 1, until the
                            // sync has completed.
                            if (commstats && !SyncCompleted)
                            {
                                _DeviceWidget.ShowControl(_DeviceWidget.GetControl("SyncDataWait"));
                            }
                        }
                    }
                    Thread.Sleep(2000);
                }
                catch (Exception Ex)
                {
                    Log.Error("DeviceInfoPageMediator:UpdateCommunicationStatus - Exception message - ", Ex);
                    Thread.Sleep(2000);
                }
            }
        }

        /// <summary>
        /// Controls visiability of tag field in recomended combinations
        /// </summary>
        public void CustomizeTagField()
        {
            // The checks run in order, and for each field the last matching check wins; for
            // example, a device that is HART and has type code 22272 ends with LongTag_Str32 shown
            // but disabled and Tag_Str8 hidden.
            if (IsHARTDevice)
            {
                _DeviceWidget.HideItem("LongTag_Str32");
            }

            // For 2700 FF devices, revision 7 and later keep only the long tag, while earlier
            // revisions keep only the short tag, enabled for editing.
            if (Is2700FFDevice && Device.Identity.SoftwareRevision >= 7)
            {
                _DeviceWidget.HideItem("Tag_Str8");
            }

            if (Is2700FFDevice && Device.Identity.SoftwareRevision < 7)
            {
                _DeviceWidget.HideItem("LongTag_Str32");
                _DeviceWidget.EnableItem("Tag_Str8");
            }

            // Type code 22272 shows the long tag read-only and hides the short one, whatever the
            // checks above did.
            if (Device.Identity.DeviceTypeCode == 22272)
            {
                _DeviceWidget.ShowItem("LongTag_Str32");
                _DeviceWidget.DisableItem("LongTag_Str32");
                _DeviceWidget.HideItem("Tag_Str8");
            }

            // When the store already holds a run for this device ID, sensor serial number and type
            // code, the short tag is prefilled from the device info saved with the latest report;
            // if the report or its device info is missing, the tag is left unchanged.
            if (MeterVerificationApplication.MeterVerificationContext.ISMVDataExist(_Identity.DeviceID, _Identity.SensorSerialNumber, Device.Identity.DeviceTypeCode))
            {
                MVReport PreviousMVReport = MeterVerificationApplication.MeterVerificationContext.GetLatestReport(_Identity.DeviceID, _Identity.SensorSerialNumber, Device.Identity.DeviceTypeCode);
                if (PreviousMVReport != null)
                {
                    MVDeviceInfo lasteInfo = MeterVerificationApplication.MeterVerificationContext.GetDeviceInfo(PreviousMVReport);
                    if (lasteInfo != null)
                    {
                        _DeviceWidget.SetValue("Tag_Str8", lasteInfo.Tag);
                    }
                }
            }
        }

        /// <summary>
        /// Setting previous MV Zero Value
        /// </summary>
        /// <param name="mvReport">Previous session details</param>
        public void SetPreviousZeroVal(MVReport mvReport)
        {
            //Condition to prevous test zero value visibility
            if (mvReport.SourceType != (int)MeterVerificationHelpers.MVReportSource.MVReportSourceType.MVVerReportSource_Online)
            {
                // Reports imported by online sync are skipped; for the others, the stored
                // FlowSignalOffsetAtZeroFlow value is shown in PrevTestZero only when it is
                // present and not empty.
                MVData mvData = MeterVerificationApplication.MeterVerificationContext.GetMVData(mvReport, "FlowSignalOffsetAtZeroFlow");
                if (mvData != null && !string.IsNullOrEmpty(mvData.Value))
                {
                    _DeviceWidget.ShowControl(_DeviceWidget.GetControl("PrevTestZero"));
                    _DeviceWidget.SetUserValue("PrevTestZero", mvData.Value);
                    _DeviceWidget.ClearHotItem("PrevTestZero");
                }
            }
        }

        /// <summary>
        /// Hide Communication Status dialog if it is visible
        /// </summary>
        private void HideCommunicationsStatus()
        {
            StaticTextBlock devicecommunicationstatus;
            try
            {
                // Called from the sync worker threads when a sync ends, so the status text is
                // hidden and the polling thread is aborted from another thread; any exception here
                // is only logged.
                devicecommunicationstatus = _DeviceWidget.GetControl("CommunicationStatusDevicePage") as StaticTextBlock;
                if (devicecommunicationstatus != null)
                {
                    devicecommunicationstatus.Visible = false;
                }
                // Thread.Abort raises ThreadAbortException inside the status loop; that loop's
                // catch block logs it, and the runtime raises the abort again at the end of the
                // catch, so the loop ends.
                Communicationstatuscheck.Abort();
            }
            catch (Exception Ex)
            {
                Log.Error("DeviceInfoPageMediator:HideCommunicationsStatus - Exception message - ", Ex);
            }
        }

        /// <summary>
        /// Ends the status thread when the widget is disposed, for devices without online sync and
        /// syncs that ended before HideCommunicationsStatus.
        /// </summary>
        public void Dispose()
        {
            Communicationstatuscheck.Abort();
        }

        /// <summary>
        /// Calculates flow cal factor
        /// </summary>
        /// <param name="results">List produced device data subscription</param>
        public void SetFlowCalValfor2700FF(ItemValueResultCollection results)
        {
            // FLOCAL1 and FLOCAL2 must both be in the subscription results, and a Float formatter
            // must exist; otherwise the field is left as it was.
            if (results.Contains("FLOCAL1") && results.Contains("FLOCAL2"))
            {
                IValueFormatter ValueFormatter = _DeviceWidget.Device.GetFormatter("Float");
                if (ValueFormatter != null)
                {
                    string decimalFormat = "0.0000";
                    string fLOCAL1 = ValueFormatter.Format(results["FLOCAL1"].Value, decimalFormat);
                    decimalFormat = "0.00";
                    string fLOCAL2 = Convert.ToString(results["FLOCAL2"].Value);
                    // The factor is FLOCAL1's formatted text followed directly by FLOCAL2's
                    // default string, with no separator: if the formatter writes 1.23456 as 1.2346
                    // and FLOCAL2 is 4.44, the field reads 1.23464.44.
                    _DeviceWidget.SetValue("FlowCalFactor_Str10", fLOCAL1 + fLOCAL2);
                }
            }
        }

        /// <summary>
        /// Invoked after Subscription updated, non mandatory values are read using this function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        public override void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
        {
            if (_UpdatedOnce)
                return;
            _UpdatedOnce = true;
            try
            {
                // This runs for every FF device, not only 2700 FF, and uses this update's results.
                if (IsFFDevice)
                {
                    SetFlowCalValfor2700FF(eventArgs.Response.ResultCollection);
                }
                // The history log is built here because both sync threads and the button check
                // below read OnlineMaxRunNumber from it; a value of 0 is treated as no earlier run
                // to load.
                _DBData = new MVHistoryDataLog(MeterVerificationApplication.MeterVerificationContext, Device, false);
                if (_DBData.OnlineMaxRunNumber != 0)
                {
                    // The report for that run number is passed to SetPreviousZeroVal.
                    MVReport mvReport = MeterVerificationApplication.MeterVerificationContext.GetReport(_Identity.DeviceID, _Identity.SensorSerialNumber, _DBData.OnlineMaxRunNumber, _Identity.DeviceTypeCode);
                    SetPreviousZeroVal(mvReport);

                    // Offline verification enables View previous results right away; online
                    // verification waits until its sync thread has finished.
                    if (!IsOnlineMV && SMVLicenseType != null)
                    {
                        if (SMVLicenseType != AppConstants.SMVLicenseType.Basic.ToString())
                        {
                            (_DeviceWidget.GetControl("ViewPreviousButtonResults") as ButtonControl).Enabled = true;
                        }
                    }
                }
                ReadStaticItems();
            }
            catch (Exception Ex)
            {
                Log.Error("DeviceInfoPageMediator:AfterSubscribe - Exception message - ", Ex);
            }
            // Runs whether or not the steps above failed: the cursor is reset on the UI thread
            // through the dispatcher, the wait text is hidden, and Back is enabled with Continue
            // left disabled.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }));
            _DeviceWidget.HideControl(_DeviceWidget.GetControl("ScreenWaitTxt"));
            _Wizard.SetButtonState(MethodPageButtonState.BackEnabledContinueDisabled);
            if (IsOnlineMV)
            {
                Log.Debug("DeviceInfoPageMediator:AfterSubscribe - Start worker thread to sync device data");
                _DeviceWidget.ShowControl(_DeviceWidget.GetControl("SyncDataWait"));
                Thread SyncThread = null;
                // These Gen5 type codes, including the literal 0x5700, take the Gen5 sync; every
                // other device uses the legacy log walk.
                if (_Device.Identity.DeviceTypeCode == (int)AppConstants.DeviceType.CODE_5700 ||
                    _Device.Identity.DeviceTypeCode == (int)AppConstants.DeviceType.CODE_Special5700 ||
                    _Device.Identity.DeviceTypeCode == 0x5700 ||
                    _Device.Identity.DeviceTypeCode == (int)AppConstants.DeviceType.CODE_5700HART ||
                    _Device.Identity.DeviceTypeCode == (int)AppConstants.DeviceType.CODE_5700PA)
                {
                    SyncThread = new Thread(this.SyncGen5HistoryData);
                }
                else
                {
                    SyncThread = new Thread(this.SyncLegacyHistoryData);
                }
                // A new GUID gives each worker thread a distinct name.
                SyncThread.Name = "SynchornizeMVDataThread:" + Guid.NewGuid().ToString();
                SyncThread.Start();
            }
        }

        /// <summary>
        /// Reads non mandatory items
        /// </summary>
        private void ReadStaticItems()
        {
            // These items are read once per page, outside the subscription, in a single
            // synchronous Read call.
            ItemCollection ReadItems = new ItemCollection();
            ReadItems.Add(new Item("DensityTemperatureCoefficient"));
            ReadItems.Add(new Item("DensityFDCalibration"));
            ReadItems.Add(new Item("FlowSignalOffsetAtZeroFlow")); //Previous Zero Flow value
            ReadItems.Add(new Item("DensityValueForFDCal"));
            ReadItems.Add(new Item("PressureCorrectionFactorForFlow"));
            ReadItems.Add(new Item("PressureCorrectionFactorForDensity"));
            // With the above, the ConfigChangeVars items MVStartPage compares with the last run's.
            ReadItems.Add(new Item("FactoryFlowSignalOffsetAtZeroFlow"));
            ReadItems.Add(new Item("StiffnessLimitSetpoint"));
            ReadItems.Add(new Item("OutputStateDuringFCFV"));
            foreach (Item Items in ReadItems)
            {
                _DeviceWidget.GetOrCreateBindableDataItem(Items.Name);
            }

            //Read call
            OperationContext context = new OperationContext();
            ItemValueResultCollection results;
            DiagnosticInfoCollection diagnosticInfos;
            // The items are registered as bindable first so that SetValue below has somewhere
            // to bind each result.
            _Device.Read(context, ReadItems, out results, out diagnosticInfos);
            // Each returned value is written to the widget under its item name.
            foreach (ItemValueResult Items in results)
            {
                _DeviceWidget.SetValue(Items.Name, Items.Value);
            }
        }

        /// <summary>
        /// Importing history records
        /// </summary>
        private void SyncLegacyHistoryData()
        {
            Log.Debug("DeviceInfoPageMediator:SyncDataThread Worker thread entry");
            AMSDeviceIdentity _Identity = _Device.Identity as AMSDeviceIdentity;
            try
            {
                // This local list and the local identity above hide the class fields of the same
                // names for the rest of the method.
                List<MVReport> lstReport = new List<MVReport>();
                StaticTextBlock MVReadingProgress = _DeviceWidget.GetControl("SyncDataWait") as StaticTextBlock;
                string formatter = _DeviceWidget.ResourceProvider.GetString("SyncData");
                int counter = 0;
                int RunCount = 0;
            
                // Limited to 20 log slots and stops early when StopSync or MeterVerificationApplication.Exit is set. It
                // also stops on a failed index write (including the Modbus index on MC devices
                // that are not FF), on a run the store already has, or on run number 0.
                for (counter = 0; counter < 20 && !StopSync && !MeterVerificationApplication.Exit; counter++)
                {
                    // Each pass first points the device log at slot counter, so slot 0 is read
                    // first, then slot 1, and so on.
                    if ((!StatusCode.IsGood(_DBData.SetDataLogIndex(counter))) ||
                    (IsMCSupported && !IsFFDevice && (!StatusCode.IsGood(_DBData.SetDataLogLegacyIndexModbus(counter)))))
                    {
                        break;
                    }
                    if (IsFFDevice)
                    {
                        // FF devices wait 4 s between the index write and the read.
                        System.Threading.Thread.Sleep(4000);
                    }
                    // The tests below use RunNumber and IsReportExists as _DBData holds them after
                    // this read.
                    MVReport uploadedReportWithData = _DBData.SyncData();
                    uploadedReportWithData.AMSTag = _Identity.AMSTag;
                    if (_DBData.IsReportExists || _DBData.RunNumber == 0)
                        break;

                    //This logic calculates number of runs need to import from device based on availability in device
                    if (0 == counter)
                    {
                        // RunCount is set from the first slot: its run number, minus the highest
                        // stored run when that lies between 1 and the run number, capped at 20.
                        // For example, run 35 with 30 stored gives 5, and run 35 with none stored
                        // gives 35, capped to 20.
                        RunCount = _DBData.RunNumber;
                        int oldMVRun = _DBData.OnlineMaxRunNumber;
                        if (oldMVRun < RunCount && oldMVRun > 0)
                        {
                            RunCount -= oldMVRun;
                        }
                        if (RunCount > 20)
                            RunCount = 20;
                    }

                    //Uploaded records older than 07/2010 missing primary variables would have null value for, CPHartUniqueID and SensorSerialNumber
                    //These records will not be inletd to the DB
                    if ((uploadedReportWithData.CPHartUniqueID != null) && (uploadedReportWithData.SensorSerialNumber != null))
                    {
                        lstReport.Add(uploadedReportWithData);
                        // The progress format gets the slot number counting from 1 and RunCount as
                        // its two arguments.
                        MVReadingProgress.SetLabelText(string.Format(formatter, counter + 1, RunCount));
                    }
                    // Stops after RunCount slots; with RunCount 5, the pass with counter 4 is the
                    // last.
                    if (counter == RunCount - 1)
                        break;
                }
                if ((lstReport.Count > 0) && (!StopSync))
                {
                    // Reports are saved oldest first, ordered by RunNumber parsed as an integer,
                    // and Save is called once per report after its device info is added.
                    foreach (MVReport mvReport in lstReport.OrderBy(Run => Convert.ToInt32(Run.RunNumber)).ToList())
                    {
                        //This is resiquired to differentiate online synced reports
                        mvReport.SourceType = (int)MeterVerificationHelpers.MVReportSource.MVReportSourceType.MVVerReportSource_Online;
                        MeterVerificationApplication.MeterVerificationContext.AddReport(mvReport);
                        // The descriptor is looked up again for each report; serial number, sensor
                        // model and tag come from the values now on the page, with trailing spaces
                        // trimmed from the sensor model.
                        string DeviceDiscription = deviceRegistry.Configuration.GetDeviceDefinition(_Device.Identity.VendorCode.ToString(),
                                           _Device.Identity.DeviceTypeCode.ToString(), _Device.Identity.SoftwareRevision.ToString(), _Device.Identity.DeviceType.ToLower()).Descriptor;
                        MVDeviceInfo deviceInfo = new MVDeviceInfo()
                        {
                            ReportID = mvReport.ID,
                            TransmitterRevision = _Identity.SoftwareRevision,
                            TransmitterModel = DeviceDiscription,
                            TransmitterSerialNumber = Convert.ToString(_DeviceWidget.GetValue("FinalAssemblyNumber")),
                            SensorModel = Convert.ToString(_DeviceWidget.GetValue("SensorType_Str16")).TrimEnd(),
                            Tag = Convert.ToString(_DeviceWidget.GetValue("Tag_Str8")),
                            Manufacturer = _Identity.VendorName,
                            Protocol = _Identity.DeviceType,
                        };
                        //Save device information to device info table in DB
                        MeterVerificationApplication.MeterVerificationContext.AddDeviceInfo(deviceInfo);
                        MeterVerificationApplication.MeterVerificationContext.Save();
                    }
                }
                if (!StopSync)
                {
                    // View previous results is enabled if the store held runs before or this sync
                    // added some, unless the licence type is null or Basic.
                    if ((_DBData.OnlineMaxRunNumber != 0) || (lstReport.Count > 0))
                    {
                        if (SMVLicenseType != null)
                        {
                            if (SMVLicenseType != AppConstants.SMVLicenseType.Basic.ToString())
                            {
                                (_DeviceWidget.GetControl("ViewPreviousButtonResults") as ButtonControl).Enabled = true;
                            }
                        }
                    }
                }
                //Sync MV Data points completion UI screen update
                _DeviceWidget.HideControl(_DeviceWidget.GetControl("SyncDataWait"));
                // Once the sync ends, the status thread is aborted, so it no longer toggles the
                // status or progress text.
                HideCommunicationsStatus();
                if (IsOnlineMV)
                {
                    // The device log index is set back to slot 0, and on MC-supported devices that
                    // are not FF the Modbus index is reset too; these write statuses are not
                    // checked.
                    _DBData.SetDataLogIndex(0);
                    if (IsMCSupported && !IsFFDevice)
                    {
                        _DBData.SetDataLogLegacyIndexModbus(0);
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.Error("DeviceInfoPageMediator:SyncDataThread - Exception message - ", Ex);
            }
            // Reached after normal completion, an early break or a logged exception.
            SyncCompleted = true;
            Log.Debug("DeviceInfoPageMediator:SyncDataThread Worker thread exit");
        }

        /// <summary>
        /// Importing history records
        /// </summary>
        private void SyncGen5HistoryData()
        {
            Log.Debug("DeviceInfoPageMediator:SyncGen5HistoryData Worker thread entry");
            try
            {
                AMSDeviceIdentity _Identity = _Device.Identity as AMSDeviceIdentity;
                StaticTextBlock MVReadingProgress = _DeviceWidget.GetControl("SyncDataWait") as StaticTextBlock;  
                string formatter = _DeviceWidget.ResourceProvider.GetString("SyncData");
                // The walk starts at the device's last run index; ChangedIndex keeps that value so
                // the index can be restored when the walk ends.
                ushort InitialIndex = _Device.ReadValue<ushort>("LastMVRunIndexNumber");
                ushort ChangedIndex = InitialIndex;
                int RunCount = 0;
                int CountOfRuns = 20;
                int i;
                StatusCode status1;

                // Up to 20 passes walk backwards through a 20-slot ring from the last index, so
                // the newest runs are read first.
                for (i = 0; i <= 19; i++)
                {
                    if (StopSync || MeterVerificationApplication.Exit)
                    {
                        break;
                    }
                    // Index wraps the start into 0 to 19: a start of 3 gives slots 3, 2, 1, 0, 19,
                    // 18 and so on, and a start of 25 gives 45 % 20 = 5. Decrementing a ushort 0
                    // gives 65535, which is mapped back to 19.
                    int Index = (CountOfRuns + InitialIndex) % CountOfRuns;
                    InitialIndex--;
                    if (InitialIndex == 65535)
                    {
                        InitialIndex = (ushort)(CountOfRuns - 1);
                    }
                    // Meter has to sync data log index first only then we can read the data
                    if ((_Identity.DeviceTypeCode == (int)AppConstants.DeviceType.CODE_5700) ||
                        (_Identity.DeviceTypeCode == (int)AppConstants.DeviceType.CODE_Special5700) ||
                        (_Identity.DeviceTypeCode == (int)AppConstants.DeviceType.CODE_5700HART) ||
                        (_Identity.DeviceTypeCode == (int)AppConstants.DeviceType.CODE_5700PA))
                    {
                        // The named 5700 codes use the Modbus index write; all others, including a
                        // literal 0x5700 that matches none of them, use SetDataLogIndex.
                        _DBData.SetDataLogIndexModbus(Index);
                    }
                    else
                    {
                        _DBData.SetDataLogIndex(Index);
                    }
                    // Each index write is followed by a 1 s pause before the read.
                    System.Threading.Thread.Sleep(1000);

                    MVReport uploadedReportWithData = _DBData.SyncGen5Data();
                    uploadedReportWithData.AMSTag = _Identity.AMSTag;

                    if (0 == i)
                    {
                        // RunCount is worked out as in the legacy sync, but here it only feeds the
                        // progress text; the walk ends on a stored run, a zero run number, or
                        // after 20 passes.
                        RunCount = _DBData.RunNumber;
                        int oldMVRun = _DBData.OnlineMaxRunNumber;
                        if (oldMVRun < RunCount && oldMVRun > 0)
                        {
                            RunCount -= oldMVRun;
                        }
                        if (RunCount > 20)
                            RunCount = 20;
                    }

                    //As per GAP-406-FIND-MV-Gen5 history log does not clear when user cancels the Sync operation
                    if (_DBData.IsReportExists || Convert.ToInt32(uploadedReportWithData.RunNumber) == 0)
                    {
                        break;
                    }

                    //Set MODBUS var for SPecial 5700, 5700, 5700HART, Need to set after report get Created
                    _DBData.SyncGen5DataModbusOvrHARTVars(uploadedReportWithData);
                    if ((uploadedReportWithData.CPHartUniqueID != null) && (uploadedReportWithData.SensorSerialNumber != null))
                    {
                        lstReport.Add(uploadedReportWithData);
                        MVReadingProgress.SetLabelText(string.Format(formatter, i + 1, RunCount));
                    }
                }

                if (lstReport.Count > 0)
                {
                    try
                    {
                        string FinalAssemblyNumber = _Device.ReadValue<string>("FinalAssemblyNumber");
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Exception Captured", ex);
                    }

                    // Reports are saved oldest first as in the legacy sync, but with no StopSync
                    // check, so runs read before a stop are still stored; the sensor model is not
                    // trimmed here.
                    foreach (MVReport mvReport in lstReport.OrderBy(Run => Convert.ToInt32(Run.RunNumber)).ToList())
                    {
                        //This is resiquired to differentiate online synced reports
                        mvReport.SourceType = (int)MeterVerificationHelpers.MVReportSource.MVReportSourceType.MVVerReportSource_Online;
                        MeterVerificationApplication.MeterVerificationContext.AddReport(mvReport);

                        string DeviceDiscription = deviceRegistry.Configuration.GetDeviceDefinition(_Device.Identity.VendorCode.ToString(),
                                            _Device.Identity.DeviceTypeCode.ToString(), _Device.Identity.SoftwareRevision.ToString(), _Device.Identity.DeviceType.ToLower()).Descriptor;
                        MVDeviceInfo deviceInfo = new MVDeviceInfo()
                        {
                            ReportID = mvReport.ID,
                            TransmitterRevision = _Identity.SoftwareRevision,
                            TransmitterModel = DeviceDiscription,
                            TransmitterSerialNumber = Convert.ToString(_DeviceWidget.GetValue("FinalAssemblyNumber")),
                            SensorModel = Convert.ToString(_DeviceWidget.GetValue("SensorType_Str16")),
                            Tag = Convert.ToString(_DeviceWidget.GetValue("Tag_Str8")),
                            Manufacturer = _Identity.VendorName,
                            Protocol = _Identity.DeviceType,
                        };
                        //Save device information to device info table in DB
                        MeterVerificationApplication.MeterVerificationContext.AddDeviceInfo(deviceInfo);
                        MeterVerificationApplication.MeterVerificationContext.Save();
                    }
                }

                if (!StopSync)
                {
                    if ((_DBData.OnlineMaxRunNumber != 0) || (lstReport.Count > 0))
                    {
                        if (SMVLicenseType != null)
                        {
                            if (SMVLicenseType != AppConstants.SMVLicenseType.Basic.ToString())
                            {
                                (_DeviceWidget.GetControl("ViewPreviousButtonResults") as ButtonControl).Enabled = true;
                            }
                        }
                    }
                }
                _DeviceWidget.HideControl(_DeviceWidget.GetControl("SyncDataWait"));
                HideCommunicationsStatus();
                // Set Back the address to Initial, so that user see the same screen before importing data
                status1 = StatusCode.Bad;
                // For 5700, special 5700 and 5700 HART
                if ((_Identity.DeviceTypeCode == (int)AppConstants.DeviceType.CODE_5700) ||
                    (_Identity.DeviceTypeCode == (int)AppConstants.DeviceType.CODE_Special5700) || 
                    (_Identity.DeviceTypeCode == (int)AppConstants.DeviceType.CODE_5700HART) ||
                    (_Identity.DeviceTypeCode == (int)AppConstants.DeviceType.CODE_5700PA))
                {
                    // The index is restored to the value read at the start, using the same
                    // register choice as in the loop; only the resulting status is logged.
                    status1 = _DBData.SetDataLogIndexModbus((int)ChangedIndex);
                }
                // For 2400, 2700 and 2500
                else
                {
                    status1 = _DBData.SetDataLogIndex((int)ChangedIndex);
                }
                Log.Info("DeviceInfoPageMediator:: SyncGen5HistoryData()()-> FCFVDatalog_Index Setting Status: " + status1);
            }
            catch (Exception Ex)
            {
                Log.Error("DeviceInfoPageMediator:SyncGen5HistoryData - Exception message - ", Ex);
            }
            // Set even when an exception occurred, as in the legacy sync.
            SyncCompleted = true;
            Log.Debug("DeviceInfoPageMediator:SyncGen5HistoryData Worker thread exit");
        }
    }
}
