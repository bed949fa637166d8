/*
 * Runs one meter verification from a wizard page. Enter reads device features, shows whether
 * configuration or zero values differ from the newest stored report, and starts a background
 * thread that polls the device. That thread moves _MVState from Idle through Started and
 * InProgress to a result state by reading AlgorithmProgress and the run counter, then classifies
 * the outcome from the abort code, the abort state and the two stiffness flags. Depending on state
 * and device, the result states store a report with its device, test and data rows in
 * MeterVerificationApplication.MeterVerificationContext, show a message box through the WPF
 * dispatcher, set the wizard buttons and return the machine to Idle. _MVState, _AbortCode,
 * _AbortState, _Report and the start operation's MVStarted flag are shared between the thread and
 * the page's UI callbacks.
 */
using DalraLor;
using DPI;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using DPI.Localization;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;
using DPI.Windows;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MVScheduler;

namespace MeterVerification
{
    internal class MVStartPage : MethodPage
    {
        /// <summary>
        /// Current step of the run state machine. The polling thread and the completion handlers
        /// write it, and ChangeMVButtonState and IsSMVRunning read it, so the buttons and widget
        /// closing follow the run.
        /// </summary>
        private MVState _MVState;

        /// <summary>
        /// Abort code from the last GetMVResultStatus call. 0 with a finished state means
        /// completed, 1 means manual abort and any other positive value means device abort.
        /// SetMVAbortedActions turns it into the reason and recommendation text.
        /// </summary>
        private int _AbortCode;

        /// <summary>
        /// State reported by the device at abort, read together with the abort code. 16, or 15 on
        /// type 8011, counts as a completed run when the abort code is 0.
        /// </summary>
        private int _AbortState;

        /// <summary>
        /// Run counter recorded at thread start or after an abort at start. A different value read
        /// while waiting in Started ends the wait and fetches the result.
        /// </summary>
        private int _RunNumber;

        /// <summary>
        /// History log helper, created anew on each Enter. It supplies the live MV values for the
        /// database, the Modbus data log index write and the FF data set sync.
        /// </summary>
        private MVHistoryDataLog _SyncLiveData;

        private SnapOnDevice _Device;

        /// <summary>
        /// Set in Enter from the IsFFDevice feature. FF devices have their diagnostic target mode
        /// reset after every result and get separate start button handling.
        /// </summary>
        private bool IsFFDevice;

        /// <summary>
        /// Set in Enter. It chooses between the FCFVDatalog_ items and the offline
        /// FCFValidationCounter and AbortCode items throughout the page, and it decides which
        /// results are saved.
        /// </summary>
        private bool IsOnlineMV;

        /// <summary>
        /// IsZeroChanged and IsConfigChanged are set only by SetConfigurationChangeStatus.
        /// AddMVDataToDB stores both, so the report records what the indicators showed.
        /// </summary>
        private bool IsZeroChanged;

        private bool IsConfigChanged;

        /// <summary>
        /// Set in Enter. When true, the factory zero offset is not added to the zero change
        /// details.
        /// </summary>
        private bool Is8XX;

        private IResourceProvider _ResourceProvider;

        // The wizard hosting the page (the controller's widget); no field of the WPF type, so the page
        // also loads where WPF is missing.
        private MethodWidget _MethodWidget
        {
            get { return base.Controller.Widget as MethodWidget; }
        }

        /// <summary>
        /// Start operation fetched by name from the controller. Its MVStarted flag moves the thread
        /// out of Idle, and the completion and abort handlers clear it.
        /// </summary>
        private MVStartOperation _MVOPeration;

        /// <summary>
        /// Fixed culture used by AddDataItem, so stored numbers keep a period as decimal separator
        /// whatever the user's locale.
        /// </summary>
        private CultureInfo Info = new CultureInfo("en-US");

        private AMSDeviceIdentity _Identity;

        private bool IsMCSupported;

        /// <summary>
        /// Report built by UpdateDatabase. Every MVData, device info and test info row takes its
        /// ReportID, so it must be set before any AddDataItem call.
        /// </summary>
        private MVReport _Report;

        public override void Enter()
        {
            // The wait cursor set here is switched back to the arrow by the polling thread once it
            // has read the run counter.
            Mouse.OverrideCursor = Cursors.Wait;
            base.Enter();
            ChangeMVButtonState();
            // Both save indicators start hidden; ShoworHideLoadingImage shows them only while
            // UpdateDatabase runs.
            base.Controller.HideControl(base.Controller.GetControl("LoadingImage"));
            base.Controller.HideControl(base.Controller.GetControl("SavingMVDatatoDB"));
            // The start operation supplies MVStarted and MVOutputState, which the polling thread,
            // ChangeMVButtonState and GetTestInfo read.
            _MVOPeration = ((base.Controller as WidgetController).GetOrCreateOperation("MVStartOperation") as MVStartOperation);
            _Device = (base.Controller.Device as SnapOnDevice);
            _Identity = (base.Controller.Device.Identity as AMSDeviceIdentity);
            IsMCSupported = base.Controller.Device.IsFeatureEnabled("IsMCSupported");
            _ResourceProvider = _Device.ResourceProvider;
            IsOnlineMV = _Device.IsFeatureEnabled("IsOnlineMV");
            Is8XX = _Device.IsFeatureEnabled("Is8XX");
            IsFFDevice = _Device.IsFeatureEnabled("IsFFDevice");
            // Must follow the assignments above, because SetConfigurationChangeStatus reads
            // _Identity, _ResourceProvider and Is8XX to compare current values against the newest
            // stored report.
            SetConfigurationChangeStatus();
            _SyncLiveData = new MVHistoryDataLog(MeterVerificationApplication.MeterVerificationContext, base.Controller.Device, false);
            DataItem testNameItem = base.Controller.GetItem("TestName");
            DataItem noteItem = base.Controller.GetItem("NoteText");
            DataItem readOnlyTestNameItem = base.Controller.GetItem("ReadOnlyTestName");
            DataItem readOnlyNoteItem = base.Controller.GetItem("ReadOnlyNoteText");
            // A blank test name or note is shown as the NotConfigured resource string in the
            // read-only copies; the editable items keep their own values.
            if (testNameItem != null)
            {
                string testNameText = Convert.ToString(testNameItem.Value);
                if (string.IsNullOrWhiteSpace(testNameText))
                {
                    testNameText = base.Controller.ResourceProvider.GetString("NotConfigured");
                }
                if (readOnlyTestNameItem != null)
                {
                    readOnlyTestNameItem.SetValue(testNameText);
                }
            }
            if (noteItem != null)
            {
                string noteText = Convert.ToString(noteItem.Value);
                if (string.IsNullOrWhiteSpace(noteText))
                {
                    noteText = base.Controller.ResourceProvider.GetString("NotConfigured");
                }
                if (readOnlyNoteItem != null)
                {
                    readOnlyNoteItem.SetValue(noteText);
                }
            }
            // Each call to Enter starts its own polling thread, which runs until
            // MeterVerificationApplication.Exit becomes true. The Guid keeps thread names
            // distinct.
            new Thread(RunMVThread)
            {
                Name = "Run MV Thread:" + Guid.NewGuid().ToString()
            }.Start();
        }

        public override void ReEnter()
        {
            // Coming back to the page only refreshes the change indicators; no second polling
            // thread is started here.
            base.ReEnter();
            SetConfigurationChangeStatus();
        }

        /// <summary>
        /// Polling loop of the run state machine. Idle waits for MVStarted. Started confirms that
        /// the algorithm is running or fetches an early result. InProgress mirrors
        /// AlgorithmProgress into the bar until it reads 0. The result states save data where
        /// required, show the outcome and call the completion or abort handler, which sets _MVState
        /// back to Idle or, on a rerun, to Started. UI work goes through the dispatcher because
        /// this runs off the UI thread.
        /// </summary>
        private void RunMVThread()
        {
            // Records the current run counter as the baseline that the Started wait compares
            // against.
            UpdateRunCounter();

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            });

            // Every new thread starts from Idle regardless of an earlier run, then shows the start
            // button.
            _MVState = MVState.Idle;
            ChangeMVButtonState();
            int progress = 0;
            int retries = 0;
            while (!MeterVerificationApplication.Exit)
            {
                switch (_MVState)
                {
                    // States without their own case sleep 100 ms per pass; the Idle case below
                    // checks MVStarted on each pass without sleeping.
                    default:
                        Thread.Sleep(100);
                        break;

                    case MVState.Idle:
                        if (_MVOPeration.MVStarted)
                        {
                            _MVState = MVState.Started;
                        }
                        break;

                    case MVState.Started:
                        {
                            // Gives the device 3 seconds after the start request before the first
                            // progress read; a non-zero value means the algorithm is running.
                            Thread.Sleep(3000);
                            if (ReadAlgorithmProgress() != 0)
                            {
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                                {
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                });

                                ChangeMVButtonState();
                                _MethodWidget.SetMVProgressState(true);
                                _MVState = MVState.InProgress;
                                // Only an FFLicense gets Close as the wizard state; a null or any
                                // other license type gets Back. The back button itself is disabled
                                // right after, for the length of the run.
                                if (_Device.SMVLicenseType != null)
                                {
                                    if (_Device.SMVLicenseType == AppConstants.SMVLicenseType.FFLicense.ToString())
                                    {
                                        base.Wizard.SetButtonState(MethodPageButtonState.Close);
                                    }
                                    else
                                    {
                                        base.Wizard.SetButtonState(MethodPageButtonState.Back);
                                    }
                                }
                                else
                                {
                                    base.Wizard.SetButtonState(MethodPageButtonState.Back);
                                }

                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                                {
                                    _MethodWidget.BackButtonState(false);
                                });
                            }
                            else
                            {
                                // Progress is still 0, so polling goes on every 3 s. Trace: after
                                // the first 0, the loop reads progress with retries at 0, 1, 2 and
                                // 3. At retries 3, or as soon as the run counter differs from
                                // _RunNumber, it waits 3 s more and takes the result. That comes
                                // to about 15 s after the start request, plus the result read
                                // itself.
                                retries = 0;
                                while (true)
                                {
                                    if (ReadAlgorithmProgress() != 0)
                                    {
                                        break;
                                    }
                                    if (3 == retries || _RunNumber != ReadRunCounter())
                                    {
                                        Thread.Sleep(3000);
                                        _MVState = GetMVResultStatus();
                                        // A device abort seen before progress ever rose is
                                        // recorded as DeviceAbortAtStart, which skips the database
                                        // save and refreshes the run counter baseline.
                                        if (_MVState == MVState.DeviceAbort)
                                        {
                                            _MVState = MVState.DeviceAbortAtStart;
                                        }
                                        _MethodWidget.SaveMVRunState(_MVState);
                                        break;
                                    }
                                    Thread.Sleep(3000);
                                    retries++;
                                }
                            }
                            // Output type choices are locked whichever branch leaves Started. The
                            // completion and abort handlers unlock them, except when a failed run
                            // is restarted.
                            EnableOrDisableOutputTypes(false);
                            break;
                        }

                    case MVState.InProgress:
                        progress = ReadAlgorithmProgress();
                        // Progress 0 means finished, but a failed read also returns 0 and ends the
                        // run the same way. The 5 s wait comes before the result items are read.
                        // ChangeMVButtonState runs while the state is still InProgress, so both
                        // buttons end up disabled.
                        if (progress == 0)
                        {
                            Thread.Sleep(5000);
                            ChangeMVButtonState();
                            _MVState = GetMVResultStatus();
                            _MethodWidget.SaveMVRunState(_MVState);
                            _MethodWidget.SetMVProgressState(false);
                        }
                        else
                        {
                            UpdateProgressCtrl(progress);
                            // Otherwise the bar follows the reported value, read again about every
                            // 50 ms plus the read time.
                            Thread.Sleep(50);
                        }
                        break;

                    // A pass is always saved. Failed and DeviceAbort are saved only in online
                    // mode, ManualAbort only for the five listed device type codes, and
                    // DeviceAbortAtStart never.
                    case MVState.Passed:
                        UpdateProgressCtrl(100);
                        UpdateDatabase();

                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                        });

                        SetMVCompletedActions();
                        break;

                    case MVState.Failed:
                        UpdateProgressCtrl(100);
                        if (IsOnlineMV)
                        {
                            UpdateDatabase();
                        }

                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                        });

                        SetMVCompletedActions();
                        break;

                    case MVState.ManualAbort:
                        // The same five type codes also pick the data log handling in
                        // ReadRunCounter, GetMVResultStatus and AddMVDataToDB.
                        if (_Device.Identity.DeviceTypeCode == 8006 || _Device.Identity.DeviceTypeCode == 8007 || _Device.Identity.DeviceTypeCode == 22272 || _Device.Identity.DeviceTypeCode == 8011 || _Device.Identity.DeviceTypeCode == 8012)
                        {
                            UpdateDatabase();
                        }

                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                        });

                        SetMVAbortedActions();
                        break;

                    case MVState.DeviceAbort:
                        if (IsOnlineMV)
                        {
                            UpdateDatabase();
                        }

                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                        });

                        SetMVAbortedActions();
                        break;

                    case MVState.DeviceAbortAtStart:

                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                        });

                        // Refreshes _RunNumber and the counter item, so a later start compares
                        // against the current device value.
                        UpdateRunCounter();
                        SetMVAbortedActions();
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the start and abort buttons from _MVState; both the UI thread and the polling
        /// thread call it. Idle shows only the start button. Started normally swaps to the abort
        /// button. Any other state disables both without changing which one is visible. A missing
        /// control raises an exception that is logged, and the buttons stay as they were.
        /// </summary>
        private void ChangeMVButtonState()
        {
            try
            {
                ButtonControl buttonControl = base.Controller.GetControl("StartMV") as ButtonControl;
                ButtonControl buttonControl2 = base.Controller.GetControl("AbortMV") as ButtonControl;
                switch (_MVState)
                {
                    case MVState.Idle:
                        buttonControl.Visible = true;
                        buttonControl.Enabled = true;
                        buttonControl2.Visible = false;
                        break;

                    case MVState.Started:
                        // An FF device that keeps measuring cannot be aborted (MVStartOperation
                        // ignores the click): the start button stays shown but disabled and the
                        // abort button never shows.
                        if (IsFFDevice && _MVOPeration.MVOutputState == AppConstants.MVOutputState.MaintainOutput)
                        {
                            buttonControl.Enabled = false;
                        }
                        else
                        {
                            buttonControl.Visible = false;
                            buttonControl2.Visible = true;
                            buttonControl2.Enabled = true;
                        }
                        break;

                    default:
                        buttonControl.Enabled = false;
                        buttonControl2.Enabled = false;
                        break;
                }
            }
            catch (Exception exception)
            {
                Log.Error("MVStartPage:ChangeMVButtonState - Exception message - ", exception);
            }
        }

        /// <summary>
        /// Looks the bar up on the calling thread, then sets it through Dispatcher.Invoke, which
        /// returns only after the UI thread has applied the value.
        /// </summary>
        private void UpdateProgressCtrl(int value)
        {
            ProgressBar PrgCtrl = base.Controller.GetControl("AlgorithmProgress") as ProgressBar;

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                PrgCtrl.SetValue(value);
            });
        }

        /// <summary>
        /// Writes the index through the device's FCFVDatalog_Index item and returns the write
        /// status. When the write throws, the error is logged and Good is returned.
        /// </summary>
        public StatusCode SetDataLogIndex(int index)
        {
            Log.Debug(string.Format("MVStartPage->SetDataLogIndex: Index = {0}", index));
            StatusCode result = StatusCode.Good;
            try
            {
                result = _Device.MsgWrite("FCFVDatalog_Index", index);
            }
            catch (Exception exception)
            {
                Log.Error("MVStartPage:SetDataLogIndex - unable to SetDataLogIndex", exception);
            }
            return result;
        }

        /// <summary>
        /// Same as SetDataLogIndex but through the FCFVDatalog_Index_Modbus item. ReadRunCounter
        /// uses it for the listed type codes other than 22272.
        /// </summary>
        public StatusCode SetDataLogIndexModbus(int index)
        {
            Log.Debug(string.Format("MVStartPage->SetDataLogIndexModbus: Index = {0}", index));
            StatusCode result = StatusCode.Good;
            try
            {
                result = _Device.MsgWrite("FCFVDatalog_Index_Modbus", index);
            }
            catch (Exception arg)
            {
                Log.Error(string.Format("MVTaskExecuter->SetDataLogIndexModbus: Exception occurred.", arg));
            }
            return result;
        }

        /// <summary>
        /// Keeps the field and the controller's counter item (online or offline name) in step. It
        /// is called at thread start and after DeviceAbortAtStart.
        /// </summary>
        private void UpdateRunCounter()
        {
            _RunNumber = ReadRunCounter();
            base.Controller.SetValue(IsOnlineMV ? "FCFVDatalog_RunNumber" : "FCFValidationCounter", _RunNumber);
        }

        /// <summary>
        /// Online mode sets the data log index before reading the run number. The five listed type
        /// codes use the device's LastMVRunIndexNumber, written through FCFVDatalog_Index for 22272
        /// and through the Modbus item for the other four. Every other online device writes 0. The
        /// write status is only logged. Offline mode reads FCFValidationCounter directly.
        /// </summary>
        private int ReadRunCounter()
        {
            object value = null;
            if (IsOnlineMV)
            {
                StatusCode status = StatusCode.Bad;

                if (_Device.Identity.DeviceTypeCode == 8006 || _Device.Identity.DeviceTypeCode == 8007 || _Device.Identity.DeviceTypeCode == 22272 || _Device.Identity.DeviceTypeCode == 8011 || _Device.Identity.DeviceTypeCode == 8012)
                {
                    int lastRunIndex = _Device.ReadValue<int>("LastMVRunIndexNumber");
                    Log.Info("Setting Index: " + lastRunIndex + " for FCFVDatalog_Index.");
                    if (_Device.Identity.DeviceTypeCode == 22272)
                    {
                        status = SetDataLogIndex(lastRunIndex);
                    }
                    else
                    {
                        status = SetDataLogIndexModbus(lastRunIndex);
                    }
                }
                else
                {
                    status = SetDataLogIndex(0);
                }
                Log.Info("ReadRunCounter()-> FCFVDatalog_Index Setting Status: " + status);
            }
            _Device.Read(IsOnlineMV ? "FCFVDatalog_RunNumber" : "FCFValidationCounter", out value);
            // A null reading counts as run 0. Convert.ToInt16 throws OverflowException for values
            // above 32767, and this method does not catch it.
            if (value == null)
            {
                return 0;
            }
            return Convert.ToInt16(value);
        }

        /// <summary>
        /// Reads AlgorithmProgress as a one-item MsgRead. Any bad status or null value logs an
        /// error and yields 0, the same value RunMVThread takes as not running or finished.
        /// </summary>
        private int ReadAlgorithmProgress()
        {
            ItemCollection itemCollection = new ItemCollection();
            itemCollection.Add(new Item("AlgorithmProgress"));
            ItemValueResultCollection output = new ItemValueResultCollection();
            DiagnosticInfoCollection diag = null;
            StatusCode statusCode = _Device.MsgRead(new OperationContext(), itemCollection, out output, out diag);
            if (output[0].Value == null || !StatusCode.IsGood(statusCode))
            {
                Log.Error("Failed to Read AlgorithmProgress!!");
                return 0;
            }
            Log.Debug(string.Format("Algorithm Progress val = {0}", Convert.ToInt16(output[0].Value).ToString()));
            return Convert.ToInt16(output[0].Value);
        }

        /// <summary>
        /// Classifies the finished run. For the five listed type codes it reads
        /// LastMVRunIndexNumber twice, 3 s apart, keeps the second value, points the data log at it
        /// and reads FCFVDatalog_AbortCode; other devices read AbortCode. StateAtAbort and both
        /// stiffness flags are then read in the same request.
        /// </summary>
        private MVState GetMVResultStatus()
        {
            MVState result = MVState.Idle;
            try
            {
                ItemCollection itemCollection = new ItemCollection();
                if (_Device.Identity.DeviceTypeCode == 8006 || _Device.Identity.DeviceTypeCode == 8007 || _Device.Identity.DeviceTypeCode == 22272 || _Device.Identity.DeviceTypeCode == 8011 || _Device.Identity.DeviceTypeCode == 8012)
                {
                    int lastRunIndex = 0;
                    int reads = 0;
                    do
                    {
                        lastRunIndex = _Device.ReadValue<ushort>("LastMVRunIndexNumber");
                        Thread.Sleep(3000);
                        reads++;
                    } while (reads < 2);
                    if (_Device.Identity.DeviceTypeCode == 8006 || _Device.Identity.DeviceTypeCode == 8007 || _Device.Identity.DeviceTypeCode == 8011 || _Device.Identity.DeviceTypeCode == 8012)
                    {
                        _SyncLiveData.SetDataLogIndexModbus(lastRunIndex);
                    }
                    else
                    {
                        SetDataLogIndex(lastRunIndex);
                    }
                    itemCollection.Add(new Item("FCFVDatalog_AbortCode"));
                }
                else
                {
                    itemCollection.Add(new Item("AbortCode"));
                }
                itemCollection.Add(new Item("StateAtAbort"));
                itemCollection.Add(new Item("StiffnessOutOfLimitsLPO"));
                itemCollection.Add(new Item("StiffnessOutOfLimitsRPO"));
                ItemValueResultCollection output = null;
                DiagnosticInfoCollection diag = null;
                // A failed read, an exception or an outcome matching none of the rules below gives
                // Idle and clears MVStarted, so the thread waits for the next start.
                if (!StatusCode.IsGood(_Device.MsgRead(new OperationContext(), itemCollection, out output, out diag)))
                {
                    Log.Error("Failed to read MV result status items!!");
                    _MVOPeration.MVStarted = false;
                    return MVState.Idle;
                }
                if (_Device.Identity.DeviceTypeCode == 8006 || _Device.Identity.DeviceTypeCode == 8007 || _Device.Identity.DeviceTypeCode == 22272 || _Device.Identity.DeviceTypeCode == 8011 || _Device.Identity.DeviceTypeCode == 8012)
                {
                    _AbortCode = Convert.ToInt16(output["FCFVDatalog_AbortCode"].Value);
                }
                else
                {
                    _AbortCode = Convert.ToInt16(output["AbortCode"].Value);
                }
                _AbortState = Convert.ToInt16(output["StateAtAbort"].Value);
                int lpoOutOfLimits = Convert.ToInt16(output["StiffnessOutOfLimitsLPO"].Value);
                int rpoOutOfLimits = Convert.ToInt16(output["StiffnessOutOfLimitsRPO"].Value);
                // Completed means abort code 0 with state 16, or state 15 on type 8011. Example:
                // type 8011 reporting code 0 and state 15 with both flags 0 is Passed; another
                // type with the same values stays Idle.
                bool completedAtState15 = _Identity.DeviceTypeCode == 8011 && _AbortCode == 0 && _AbortState == 15;
                if ((_AbortCode == 0 && _AbortState == 16) || completedAtState15)
                {
                    if (_Device.Identity.DeviceTypeCode == 8006 || _Device.Identity.DeviceTypeCode == 8007 || _Device.Identity.DeviceTypeCode == 22272 || _Device.Identity.DeviceTypeCode == 8011 || _Device.Identity.DeviceTypeCode == 8012)
                    {
                        // For these codes the flags are summed, so any positive total fails; other
                        // devices pass only when both flags are exactly 0. Flags 1 and 0 fail on
                        // both paths.
                        if (lpoOutOfLimits + rpoOutOfLimits > 0)
                        {
                            result = MVState.Failed;
                        }
                        else
                        {
                            result = MVState.Passed;
                        }
                    }
                    else if (lpoOutOfLimits == 0 & rpoOutOfLimits == 0)
                    {
                        result = MVState.Passed;
                    }
                    else
                    {
                        result = MVState.Failed;
                    }
                }
                // The abort code checks run last and override the pass or fail result: 1 is
                // ManualAbort, and 2 or higher is DeviceAbort. A negative code matches nothing and
                // gives Idle.
                if (_AbortCode == 1)
                {
                    result = MVState.ManualAbort;
                }
                if (_AbortCode > 0 && _AbortCode != 1)
                {
                    result = MVState.DeviceAbort;
                }
            }
            catch (Exception exception)
            {
                Log.Error("MVStartPage:GetMVResultStatus - Exception message - ", exception);
            }
            if (result == MVState.Idle)
            {
                _MVOPeration.MVStarted = false;
            }
            return result;
        }

        /// <summary>
        /// Handles Passed and Failed on the polling thread. Message boxes are shown through a
        /// synchronous dispatcher call, so the thread waits for the user. FF devices have their
        /// diagnostic target mode reset first. Unless a rerun starts, it ends by clearing
        /// MVStarted, returning to Idle, unlocking the output types and refreshing the buttons.
        /// </summary>
        private void SetMVCompletedActions()
        {
            if (IsFFDevice)
            {
                _MVOPeration.ResetDiagnosticTargetModeToOOS();
            }
            string ResultText = base.Controller.ResourceProvider.GetString((_MVState == MVState.Passed) ? "MV_Passed_Text" : "MV_Failed_Text");
            if (_MVState == MVState.Passed)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                {
                    DPIMessageBox.Show(ResultText, base.Controller.ResourceProvider.GetString("MVSnapOnVersion"), DPIMessageBoxButtons.OK, MessageBoxImage.Asterisk);
                });

                // An FF license moves the wizard to Run; a null or any other license moves it to
                // Next.
                if (_Device.SMVLicenseType != null)
                {
                    if (_Device.SMVLicenseType == AppConstants.SMVLicenseType.FFLicense.ToString())
                    {
                        base.Wizard.SetButtonState(MethodPageButtonState.Run);
                    }
                    else
                    {
                        base.Wizard.SetButtonState(MethodPageButtonState.Next);
                    }
                }
                else
                {
                    base.Wizard.SetButtonState(MethodPageButtonState.Next);
                }
                AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", ResultText);
            }
            else
            {
                // Failed asks Yes or No. Yes restarts through StartMV, and only when that returns
                // true does the thread go straight back to Started, with the output types still
                // locked.
                DPIMessageBoxResults result = DPIMessageBoxResults.No;
                
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                {
                    result = DPIMessageBox.Show(ResultText, base.Controller.ResourceProvider.GetString("MVSnapOnVersion"), DPIMessageBoxButtons.YesNo, MessageBoxImage.Hand);
                });

                AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", ResultText);
                if (result == DPIMessageBoxResults.Yes && _MVOPeration.StartMV())
                {
                    _MVOPeration.MVStarted = true;
                    _MVState = MVState.Started;
                    ChangeMVButtonState();
                    return;
                }
                // No rerun: online mode goes forward (Run for an FF license, Next otherwise, as
                // for a pass), and offline mode goes Back and re-enables the back button.
                if (IsOnlineMV)
                {
                    if (_Device.SMVLicenseType != null)
                    {
                        if (_Device.SMVLicenseType != AppConstants.SMVLicenseType.FFLicense.ToString())
                        {
                            base.Wizard.SetButtonState(MethodPageButtonState.Next);
                        }
                        else
                        {
                            base.Wizard.SetButtonState(MethodPageButtonState.Run);
                        }
                    }
                    else
                    {
                        base.Wizard.SetButtonState(MethodPageButtonState.Next);
                    }
                }
                else
                {
                    base.Wizard.SetButtonState(MethodPageButtonState.Back);

                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                    {
                        _MethodWidget.BackButtonState(true);
                    });
                }
            }
            _MVOPeration.MVStarted = false;
            _MVState = MVState.Idle;
            EnableOrDisableOutputTypes(true);
            ChangeMVButtonState();
        }

        /// <summary>
        /// Handles ManualAbort, DeviceAbort and DeviceAbortAtStart. The reason and recommendation
        /// texts come from enumerations keyed by _AbortCode, with separate groups for type 8011; an
        /// unknown code leaves empty text in the message.
        /// </summary>
        public void SetMVAbortedActions()
        {
            if (IsFFDevice)
            {
                _MVOPeration.ResetDiagnosticTargetModeToOOS();
            }
            string enumStringForCode = _Device.Identity.DeviceTypeCode == 8011 ? GetEnumStringForCode("4200AbortCodeMessages", _AbortCode.ToString()) : GetEnumStringForCode("AbortCodeMessage", _AbortCode.ToString());
            string enumStringForCode2 = _Device.Identity.DeviceTypeCode == 8011 ? GetEnumStringForCode("4200AbortCodeCorrectionMessages", _AbortCode.ToString()) : GetEnumStringForCode("AbortCodeCorrectionMessage", _AbortCode.ToString());
            // Aborted_Msg is formatted with five arguments: the abort title, the reason label, the
            // reason text, the recommendation label and the recommendation text.
            string abortMsg = string.Format(base.Controller.ResourceProvider.GetString("Aborted_Msg"), base.Controller.ResourceProvider.GetString("Abort_Text"), base.Controller.ResourceProvider.GetString("Reason"), enumStringForCode, base.Controller.ResourceProvider.GetString("Recommendation_Label"), enumStringForCode2);

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                DPIMessageBox.Show(abortMsg, base.Controller.ResourceProvider.GetString("MVSnapOnVersion"), DPIMessageBoxButtons.OK, MessageBoxImage.Hand);
                // This already runs on the UI thread, so the nested Invoke inside
                // UpdateProgressCtrl completes before returning, and the bar resets after the Show
                // call returns.
                UpdateProgressCtrl(0);
            });

            AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", abortMsg);
            // Only an online DeviceAbort moves the wizard forward. Manual aborts, aborts at start
            // and all offline aborts re-enable the back button instead.
            if (IsOnlineMV && _MVState == MVState.DeviceAbort)
            {
                if (_Device.SMVLicenseType != null)
                {
                    if (_Device.SMVLicenseType == AppConstants.SMVLicenseType.FFLicense.ToString())
                    {
                        base.Wizard.SetButtonState(MethodPageButtonState.Run);
                    }
                    else
                    {
                        base.Wizard.SetButtonState(MethodPageButtonState.Next);
                    }
                }
                else
                {
                    base.Wizard.SetButtonState(MethodPageButtonState.Next);
                }
            }
            else
            {
                MethodWidget methodWidget = base.Wizard as MethodWidget;

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                {
                    methodWidget.BackButtonState(true);
                });
            }
            EnableOrDisableOutputTypes(true);
            _MVState = MVState.Idle;
            _MVOPeration.MVStarted = false;
            ChangeMVButtonState();
        }

        /// <summary>
        /// The three output behaviour choices are disabled together when a run leaves Started and
        /// enabled again by the completion and abort handlers.
        /// </summary>
        private void EnableOrDisableOutputTypes(bool bEnable)
        {
            if (bEnable)
            {
                base.Controller.EnableControl(base.Controller.GetControl("ContinueMeasuring"));
                base.Controller.EnableControl(base.Controller.GetControl("OutputsHeldatLMV"));
                base.Controller.EnableControl(base.Controller.GetControl("OutputsatFault"));
            }
            else
            {
                base.Controller.DisableControl(base.Controller.GetControl("ContinueMeasuring"));
                base.Controller.DisableControl(base.Controller.GetControl("OutputsHeldatLMV"));
                base.Controller.DisableControl(base.Controller.GetControl("OutputsatFault"));
            }
        }

        /// <summary>
        /// Finds the enumeration item whose value matches the code, compared as a string, and
        /// returns its localised label. A missing group or value gives an empty string.
        /// </summary>
        private string GetEnumStringForCode(string groupName, string code)
        {
            EnumerationDefinition enumeration = _Device.FDADeviceConfiguration.GetEnumeration(groupName);
            if (enumeration != null)
            {
                EnumItemDefinition itemMatchingValue = enumeration.GetItemMatchingValue(code);
                if (itemMatchingValue != null)
                {
                    return base.Controller.ResourceProvider.GetString(itemMatchingValue.Label);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The callback runs first, then the result view is filled. Devices with the IsMCSupported
        /// feature load the history table; others build an MVTestResult on the chart control's Pego
        /// and load it. A missing control is only logged.
        /// </summary>
        public override void OnNext(LoadNextCallback callback)
        {
            callback.Invoke();
            IWidgetController widget = base.Controller.Device.GetWidget("MeterWidgetVerification");
            if (IsMCSupported)
            {
                IControl control = base.Controller.GetControl("MVHistoryTable");
                if (control != null)
                {
                    MCMeterHistory mCMeterHistory = control as MCMeterHistory;
                    mCMeterHistory.InitializeHistoryStatusModel(base.Controller.Device, base.Controller.ResourceProvider);
                }
                else
                {
                    Log.Error("MVStartPage: table Control is null  ");
                }
            }
            else
            {
                IControl control2 = base.Controller.GetControl("MVGraphImg");
                if (control2 != null)
                {
                    new MVTestResult((control2 as MVChartControl).GetPego(), base.Controller.Device, widget, _Device.Identity.DeviceID, _Identity.SensorSerialNumber, MeterVerificationApplication.MeterVerificationContext).Load();
                }
                else
                {
                    Log.Error("MVStartPage: graphControl is null  ");
                }
            }
        }

        public override void OnCancel()
        {
            base.OnCancel();
        }

        public override void WidgetClosing()
        {
            // Closing is passed to the base only when no run is active; during Started or
            // InProgress the call returns without closing the widget.
            if (!IsSMVRunning())
            {
                base.WidgetClosing();
            }
        }

        private bool IsSMVRunning()
        {
            if (_MVState != MVState.Started && _MVState != MVState.InProgress)
            {
                return false;
            }
            return true;
        }

        public override void OnBack()
        {
            // Only sets the wizard's buttons to Next.
            base.Wizard.SetButtonState(MethodPageButtonState.Next);
        }

        /// <summary>
        /// Show loads loading.gif from the application's AppData/Images folder each time and starts
        /// its animation before revealing both controls; hide stops and collapses it. A missing
        /// file makes the Bitmap constructor throw, which is logged and leaves the controls as they
        /// were.
        /// </summary>
        private void ShoworHideLoadingImage(bool show)
        {
            try
            {
                IControl control = base.Controller.GetControl("LoadingImage");
                IControl control2 = base.Controller.GetControl("SavingMVDatatoDB");
                AnimatedImage animatedImage = control as AnimatedImage;
                if (show)
                {
                    Bitmap image = new Bitmap(SnapOnApplication.Path + "//AppData//Images//loading.gif");
                    if (image != null)
                    {
                        animatedImage.LoadImage(image);
                        animatedImage.StartAnimate();
                        animatedImage.SetVisibility(Visibility.Visible);
                        base.Controller.ShowControl(control);
                        base.Controller.ShowControl(control2);
                    }
                }
                else
                {
                    animatedImage.StopAnimate();
                    animatedImage.SetVisibility(Visibility.Collapsed);
                    base.Controller.HideControl(control);
                    base.Controller.HideControl(control2);
                }
            }
            catch (Exception exception)
            {
                Log.Error("MVStartPage:ShoworHideLoadingImage - Exception message - ", exception);
            }
        }

        /// <summary>
        /// Saves one run. After a 5 s wait it creates the report and adds the test info, device
        /// info and MV data rows, then adds the report and saves the context. Exceptions are
        /// logged, written to the audit trail with the DataFailedToSaveDB text, and return false.
        /// On success the change indicators are recomputed.
        /// </summary>
        private bool UpdateDatabase()
        {
            ShoworHideLoadingImage(show: true);
            _MethodWidget.SetDataSavingState(isSaving: true);
            try
            {
                Thread.Sleep(5000);
                // The report must exist first, because each Add step stamps its rows with
                // _Report.ID.
                _Report = CreateMVReport();
                AddTestInfoToDB();
                AddDeviceInfoToDB();
                AddMVDataToDB();
                if (_Report == null)
                {
                    return false;
                }
                // AddReport and Save come after all rows are added, so the context is saved once
                // for the whole run.
                MeterVerificationApplication.MeterVerificationContext.AddReport(_Report);
                MeterVerificationApplication.MeterVerificationContext.Save();
                ShoworHideLoadingImage(show: false);
            }
            catch (Exception arg)
            {
                Log.Error("Failed to save Data to DB", arg);
                _MethodWidget.SetDataSavingState(isSaving: false);
                string ResultText = _ResourceProvider.GetString("DataFailedToSaveDB");
                AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", ResultText);
                return false;
            }
            _MethodWidget.SetDataSavingState(isSaving: false);
            // When GetLatestReport returns the report just saved, the indicators now compare
            // current values against this run.
            SetConfigurationChangeStatus();
            return true;
        }

        private void AddDeviceInfoToDB()
        {
            MeterVerificationApplication.MeterVerificationContext.AddDeviceInfo(GetDeviceInfo());
        }

        private void AddTestInfoToDB()
        {
            MeterVerificationApplication.MeterVerificationContext.AddTestInfo(GetTestInfo());
        }

        /// <summary>
        /// Fills the data rows of _Report: identity items, the change flags, every MVScreenVars
        /// item with a cached value, and every non-null value returned by SyncLiveData. It then
        /// derives the abort code, abort state, pass flag and run number from the synced values,
        /// with source items that depend on online mode and type code. Finally it syncs FF data
        /// sets, adds device details and writes the run number back to the controller.
        /// </summary>
        private bool AddMVDataToDB()
        {
            ItemCollection itemCollectionFromGroup = _Device.GetItemCollectionFromGroup("MVScreenVars");
            AddDataItem("DeviceTypeCode", _Device.Identity.DeviceTypeCode.ToString());
            AddDataItem("Transmitter Revision", _Device.Identity.SoftwareRevision.ToString());
            // MVCalType is always 1 on this path; ConfigChanged and ZeroChanged store the flags as
            // "True" or "False".
            AddDataItem("MVCalType", 1);
            AddDataItem("ConfigChanged", IsConfigChanged.ToString());
            AddDataItem("ZeroChanged", IsZeroChanged.ToString());
            if (_Device.Identity.DeviceTypeCode == 8006 || _Device.Identity.DeviceTypeCode == 8007 || _Device.Identity.DeviceTypeCode == 22272 || _Device.Identity.DeviceTypeCode == 8011 || _Device.Identity.DeviceTypeCode == 8012)
            {
                AddDataItem("FCFVDatalog_SensorType", _Identity.SensorModel);
                AddDataItem("FCFVDatalog_SensorSerialNumber", _Identity.SensorSerialNumber);
            }
            foreach (Item item in itemCollectionFromGroup)
            {
                if (base.Controller.GetValue(item.Name) != null)
                {
                    AddDataItem(item.Name, base.Controller.GetValue(item.Name));
                }
            }
            // Null synced entries are logged and skipped, so a missing value leaves no row rather
            // than an empty one.
            ItemValueResultCollection itemValueResultCollection = _SyncLiveData.SyncLiveData();
            if (itemValueResultCollection != null)
            {
                foreach (ItemValueResult syncedItem in itemValueResultCollection)
                {
                    if (syncedItem != null && syncedItem.Value != null)
                    {
                        AddDataItem(syncedItem.Name, syncedItem.Value);
                    }
                    else if (syncedItem != null && syncedItem.Name != null)
                    {
                        Log.Error(string.Format("MVStartPage->CollectMVData: Value of {0} not added to dataBase because of null value", syncedItem.Name));
                    }
                    else
                    {
                        Log.Error("MVStartPage->CollectMVData: Value not added to dataBase because of null value");
                    }
                }
            }
            if (IsOnlineMV)
            {
                if (_Device.Identity.DeviceTypeCode == 8006 || _Device.Identity.DeviceTypeCode == 8007 || _Device.Identity.DeviceTypeCode == 22272 || _Device.Identity.DeviceTypeCode == 8011 || _Device.Identity.DeviceTypeCode == 8012)
                {
                    // For these codes the run number comes from a second ReadRunCounter call,
                    // which also rewrites the data log index, rather than from the synced value.
                    // The pass flag uses the summed rule of GetMVResultStatus.
                    if (itemValueResultCollection.Contains("FCFVDatalog_RunNumber"))
                    {
                        _Report.RunNumber = ReadRunCounter();
                    }
                    if (itemValueResultCollection.Contains("FCFVDatalog_AbortCode"))
                    {
                        int abortCode = 0;
                        if (int.TryParse(Convert.ToString(itemValueResultCollection["FCFVDatalog_AbortCode"].Value), out abortCode))
                        {
                            AddDataItem("AbortCode", abortCode.ToString());
                        }
                    }
                    if (itemValueResultCollection.Contains("StateAtAbort"))
                    {
                        int stateAtAbort = 0;
                        if (int.TryParse(Convert.ToString(itemValueResultCollection["StateAtAbort"].Value), out stateAtAbort))
                        {
                            AddDataItem("AbortStatus", stateAtAbort.ToString());
                        }
                    }
                    if (itemValueResultCollection.Contains("StiffnessOutOfLimitsLPO") && itemValueResultCollection.Contains("StiffnessOutOfLimitsRPO"))
                    {
                        int lpoOutOfLimits;
                        if (int.TryParse(Convert.ToString(itemValueResultCollection["StiffnessOutOfLimitsLPO"].Value), out lpoOutOfLimits))
                        {
                            int rpoOutOfLimits;
                            if (int.TryParse(Convert.ToString(itemValueResultCollection["StiffnessOutOfLimitsRPO"].Value), out rpoOutOfLimits))
                            {
                                bool passed = lpoOutOfLimits + rpoOutOfLimits <= 0;
                                _Report.Result = passed;
                                AddDataItem("MVState", passed.ToString());
                            }
                        }
                    }
                }
                else
                {
                    // Other online devices pack the outcome in FCFVDatalog_Status: bits 0-3 hold
                    // the abort code, bits 4-6 the abort state, and a set bit 7 means failed.
                    // Example: 0x93 (147) gives abort code 3, state 1 and failed; 0x25 (37) gives
                    // code 5, state 2 and passed.
                    if (itemValueResultCollection.Contains("FCFVDatalog_Status"))
                    {
                        int statusWord = 0;
                        if (int.TryParse(Convert.ToString(itemValueResultCollection["FCFVDatalog_Status"].Value), out statusWord))
                        {
                            int statusAbortCode = statusWord & 0xF;
                            AddDataItem("AbortCode", statusAbortCode.ToString());
                            int statusStateAtAbort = statusWord >> 4;
                            statusStateAtAbort &= 7;
                            AddDataItem("AbortStatus", statusStateAtAbort.ToString());
                            bool passed = (statusWord & 0x80) != 0x80;
                            _Report.Result = passed;
                            AddDataItem("MVState", passed.ToString());
                        }
                    }
                    if (itemValueResultCollection.Contains("FCFVDatalog_RunNumber"))
                    {
                        int runNumber = 0;
                        if (int.TryParse(Convert.ToString(itemValueResultCollection["FCFVDatalog_RunNumber"].Value), out runNumber))
                        {
                            _Report.RunNumber = runNumber;
                        }
                    }
                }
                // MC_Support is recorded as 1 or 0, and only for online runs.
                if (_Device.IsFeatureEnabled("IsMCSupported"))
                {
                    AddDataItem("MC_Support", 1);
                }
                else
                {
                    AddDataItem("MC_Support", 0);
                }
            }
            else
            {
                // Offline runs read the plain AbortCode, StateAtAbort and stiffness items. A pass
                // requires both flags to be 0, and the run number comes from FCFValidationCounter.
                if (itemValueResultCollection.Contains("AbortCode"))
                {
                    int offlineAbortCode = 0;
                    if (int.TryParse(Convert.ToString(itemValueResultCollection["AbortCode"].Value), out offlineAbortCode))
                    {
                        AddDataItem("AbortCode", offlineAbortCode.ToString());
                    }
                }
                if (itemValueResultCollection.Contains("StateAtAbort"))
                {
                    int offlineStateAtAbort = 0;
                    if (int.TryParse(Convert.ToString(itemValueResultCollection["StateAtAbort"].Value), out offlineStateAtAbort))
                    {
                        AddDataItem("AbortStatus", offlineStateAtAbort.ToString());
                    }
                }
                if (itemValueResultCollection.Contains("StiffnessOutOfLimitsLPO") && itemValueResultCollection.Contains("StiffnessOutOfLimitsRPO"))
                {
                    int offlineLpoOutOfLimits;
                    if (int.TryParse(Convert.ToString(itemValueResultCollection["StiffnessOutOfLimitsLPO"].Value), out offlineLpoOutOfLimits))
                    {
                        int offlineRpoOutOfLimits;
                        if (int.TryParse(Convert.ToString(itemValueResultCollection["StiffnessOutOfLimitsRPO"].Value), out offlineRpoOutOfLimits))
                        {
                            bool passed = offlineLpoOutOfLimits == 0 && offlineRpoOutOfLimits == 0;
                            _Report.Result = passed;
                            AddDataItem("MVState", passed.ToString());
                        }
                    }
                }
                if (itemValueResultCollection.Contains("FCFValidationCounter"))
                {
                    int validationCounter = 0;
                    if (int.TryParse(Convert.ToString(itemValueResultCollection["FCFValidationCounter"].Value), out validationCounter))
                    {
                        _Report.RunNumber = validationCounter;
                    }
                }
            }
            // FF devices also sync their MV data set into the report, and type 22272 uses its own
            // routine for this.
            if (IsFFDevice)
            {
                if (_Device.Identity.DeviceTypeCode == 22272)
                {
                    _SyncLiveData.Sync5700FFMVDataSet(_Report);
                }
                else
                {
                    _SyncLiveData.SyncLiveFFMVDataSetData(_Report);
                }
            }
            AddAdditionalDeviceSpecificDetailsToDB();
            // The controller's counter item (online or offline name) receives the report's run
            // number, so the page shows the number that was stored.
            base.Controller.SetValue(IsOnlineMV ? "FCFVDatalog_RunNumber" : "FCFValidationCounter", _Report.RunNumber);
            return true;
        }

        private void AddAdditionalDeviceSpecificDetailsToDB()
        {
            // AttachedCore stores the localised label for the IntegralEcp or 800ECP key returned
            // by FindAttachedECPType.
            AddDataItem("MVStartTypeCode", _Device.MVStartTypeCode);
            AddDataItem("AttachedCore", _ResourceProvider.GetString(FindAttachedECPType()));
            if (_Device.Identity.DeviceTypeCode == 8011)
            {
                // Type 8011 reports the revision scaled by 100: "123" becomes 1.23 and is stored
                // as "1.2". The parse and the interpolation both use the current culture, so a
                // comma locale gives "1,2".
                string value = $"{Convert.ToDouble(_Device.ReadValue<string>("AttachedCoreSoftwareRevision")) / 100.0:0.0}";
                AddDataItem("AttachedCoreSoftwareRevision", value);
            }
            else
            {
                AddDataItem("AttachedCoreSoftwareRevision", _Device.ReadValue<string>("AttachedCoreSoftwareRevision"));
            }
            AddDataItem("SensorType_Str16", _Device.ReadValue<string>("SensorType_Str16"));
            AddDataItem("SnapOnVersion", _ResourceProvider.GetString("SnapOnVersionInfo"));
            if (_Device.Identity.DeviceTypeCode == 8011 || _Device.Identity.DeviceTypeCode == 8012 || _Device.Identity.DeviceTypeCode == 8006 || _Device.Identity.DeviceTypeCode == 8007 || _Device.Identity.DeviceTypeCode == 22272)
            {
                // For the five listed type codes, DeviceUID is stored in upper-case hexadecimal
                // (255 gives "FF") and TimeZone as its enumeration label, which is empty when the
                // code has no match.
                AddDataItem("DeviceUID", _Device.ReadValue<uint>("DeviceUID").ToString("X"));
                string code = _Device.ReadValue<string>("TimeZone");
                AddDataItem("TimeZone", GetEnumStringForCode("TimeZoneEnumeration", code));
            }
        }

        /// <summary>
        /// Returns a resource key, not display text: IntegralEcp with the Is8XX feature, 800ECP
        /// otherwise.
        /// </summary>
        private string FindAttachedECPType()
        {
            if (_Device.IsFeatureEnabled("Is8XX"))
            {
                return "IntegralEcp";
            }
            return "800ECP";
        }

        /// <summary>
        /// Writes IndexCodeToRead and returns its status. FF devices in offline mode return Good
        /// without writing, and an exception is logged and also returns Good.
        /// </summary>
        public StatusCode SetMVIndex(int index)
        {
            if (IsFFDevice && !IsOnlineMV)
            {
                return StatusCode.Good;
            }
            StatusCode result = StatusCode.Good;
            try
            {
                result = _Device.Write("IndexCodeToRead", index);
            }
            catch (Exception exception)
            {
                Log.Error("unable to SetDataLogIndex", exception);
            }
            return result;
        }

        /// <summary>
        /// Adds one MVData row for the current report. Values are converted with the en-US culture,
        /// so 1.5 is stored as "1.5"; null stays null.
        /// </summary>
        private void AddDataItem(string itemName, object value)
        {
            MVData mVData = new MVData();
            mVData.Name = itemName;
            mVData.Value = ((value == null) ? null : Convert.ToString(value, Info));
            mVData.ReportID = _Report.ID;
            MeterVerificationApplication.MeterVerificationContext.AddMVData(mVData);
        }

        /// <summary>
        /// Builds the report header. DateTime keeps the current time down to the second, dropping
        /// fractions. ReportFormat comes from ReportSettings.ReportType: null or empty gives 0, "3"
        /// gives 3, and a non-numeric value makes the method return null.
        /// </summary>
        private MVReport CreateMVReport()
        {
            MVReport mVReport = new MVReport();
            mVReport.CPHartUniqueID = _Device.Identity.DeviceID;
            mVReport.SensorSerialNumber = _Identity.SensorSerialNumber;
            mVReport.Result = false;
            mVReport.ID = Guid.NewGuid().ToString();
            mVReport.DateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            mVReport.SourceType = 2;
            mVReport.AMSTag = _Identity.AMSTag;
            mVReport.IsOffline = !IsOnlineMV;
            string reportType = ReportSettings.ReportType;
            int result = 0;
            if (!string.IsNullOrEmpty(reportType) && !int.TryParse(reportType, out result))
            {
                return null;
            }
            mVReport.ReportFormat = result;
            return mVReport;
        }

        public MVDeviceInfo GetDeviceInfo()
        {
            MVDeviceInfo mVDeviceInfo = new MVDeviceInfo();
            mVDeviceInfo.ReportID = _Report.ID;
            mVDeviceInfo.TransmitterRevision = _Device.Identity.SoftwareRevision;
            // The model descriptor is looked up in the device registry by vendor code, type code,
            // software revision and the lower-cased device type.
            string descriptor = new DeviceRegistry().Configuration.GetDeviceDefinition(_Device.Identity.VendorCode.ToString(), _Device.Identity.DeviceTypeCode.ToString(), _Device.Identity.SoftwareRevision.ToString(), _Device.Identity.DeviceType.ToLower()).Descriptor;
            mVDeviceInfo.TransmitterModel = descriptor;
            // The short and long tags are filled only when the matching feature is enabled;
            // otherwise this method leaves them unset.
            if (_Device.IsFeatureEnabled("IsShortTagAvailable"))
            {
                mVDeviceInfo.Tag = _Device.Identity.DeviceTag;
            }
            if (_Device.IsFeatureEnabled("IsLongTagAvailable"))
            {
                mVDeviceInfo.LongTag = _Identity.LongTag;
            }
            // TrimEnd with an empty character array removes trailing white space, so a
            // space-padded sensor type string is stored without the padding.
            mVDeviceInfo.SensorModel = Convert.ToString(base.Controller.GetValue("SensorType_Str16")).TrimEnd(new char[0]);
            mVDeviceInfo.TransmitterSerialNumber = Convert.ToString(base.Controller.GetValue("FinalAssemblyNumber"));
            mVDeviceInfo.Manufacturer = _Device.Identity.VendorName;
            mVDeviceInfo.Protocol = _Device.Identity.DeviceType;
            return mVDeviceInfo;
        }

        /// <summary>
        /// Copies the test details from the controller's cached items, plus the chosen output state
        /// as its integer value, into a test info row for the current report.
        /// </summary>
        public MVTestInfo GetTestInfo()
        {
            return new MVTestInfo
            {
                ReportID = _Report.ID,
                InstrumentOwner = Convert.ToString(base.Controller.GetValue("InstrumentOwner")),
                Company = Convert.ToString(base.Controller.GetValue("CompanyName")),
                Telephone = Convert.ToString(base.Controller.GetValue("Telephone")),
                TestName = Convert.ToString(base.Controller.GetValue("TestName")),
                TestedBy = Convert.ToString(base.Controller.GetValue("ContactName")),
                Note = Convert.ToString(base.Controller.GetValue("NoteText")),
                AppService = Convert.ToString(base.Controller.GetValue("ApplicationService")),
                Location = Convert.ToString(base.Controller.GetValue("Location")),
                MVDeviceOutput = (int)_MVOPeration.MVOutputState
            };
        }

        /// <summary>
        /// Compares the current value of each ConfigChangeVars item with the value stored in the
        /// newest report for this device, sensor and type code, then updates the configuration and
        /// zero indicators. It returns early when there is no report, its SourceType is 0 or it has
        /// no data rows; both flags then stay false and the indicators are left untouched. An
        /// exception is only logged.
        /// </summary>
        public void SetConfigurationChangeStatus()
        {
            IsConfigChanged = false;
            IsZeroChanged = false;
            string configChanges = "";
            string zeroChanges = "";
            try
            {
                MVReport latestReport = MeterVerificationApplication.MeterVerificationContext.GetLatestReport(_Identity.DeviceID, _Identity.SensorSerialNumber, _Identity.DeviceTypeCode);
                if (latestReport == null)
                {
                    return;
                }
                if (latestReport.SourceType == 0)
                {
                    return;
                }
                List<MVData> mVDataListForReport = MeterVerificationApplication.MeterVerificationContext.GetMVDataListForReport(latestReport.ID);
                if (mVDataListForReport == null || mVDataListForReport.Count == 0)
                {
                    return;
                }
                string format = _ResourceProvider.GetString("TestValChangeFormat");
                foreach (Item item in _Device.GetItemCollectionFromGroup("ConfigChangeVars"))
                {
                    // Items without a stored row are skipped and count as unchanged.
                    MVData storedItem = mVDataListForReport.Where((MVData I) => I.Name == item.Name).FirstOrDefault();
                    if (storedItem != null)
                    {
                        VariableDefinition variableDefinition = _Device.GetVariableDefinition(storedItem.Name);
                        if (variableDefinition != null && variableDefinition.DataType != null)
                        {
                            object result;
                            // The stored text and the current value both pass through the same
                            // native-type conversion and ToString before the string comparison.
                            // The converted text also replaces the in-memory stored value used in
                            // the message.
                            LanguageNeutralConvertor.ConvertValueToNativeType(variableDefinition.DataType, storedItem.Value, out result);
                            storedItem.Value = result.ToString();
                            LanguageNeutralConvertor.ConvertValueToNativeType(variableDefinition.DataType, base.Controller.GetValue(item.Name), out result);
                            string currentValue = result.ToString();
                            if (storedItem.Value != currentValue)
                            {
                                string itemLabel = _ResourceProvider.GetString(item.Name);
                                string unitforItem = GetUnitforItem(item.Name);
                                // The change text is built from TestValChangeFormat with the
                                // label, current value and unit, then the stored value and unit.
                                // FlowSignalOffsetAtZeroFlow counts as a zero change, the factory
                                // offset is left for the check below, and every other item is a
                                // configuration change. Each entry ends with a newline.
                                string change = string.Format(format, itemLabel, currentValue, unitforItem, storedItem.Value, unitforItem);
                                if (storedItem.Name == "FlowSignalOffsetAtZeroFlow")
                                {
                                    IsZeroChanged = true;
                                    zeroChanges = zeroChanges + change + Environment.NewLine;
                                }
                                else if (storedItem.Name != "FactoryFlowSignalOffsetAtZeroFlow")
                                {
                                    IsConfigChanged = true;
                                    configChanges = configChanges + change + Environment.NewLine;
                                }
                            }
                        }
                    }
                }
                // When the zero changed and the device lacks Is8XX, the factory offset is also
                // listed if its stored and current text differ. That comparison is on raw strings
                // without conversion, and it adds no trailing newline.
                if (IsZeroChanged && !Is8XX)
                {
                    MVData storedFactoryOffset = mVDataListForReport.Where((MVData I) => I.Name == "FactoryFlowSignalOffsetAtZeroFlow").FirstOrDefault();
                    string factoryOffset = Convert.ToString(base.Controller.GetValue("FactoryFlowSignalOffsetAtZeroFlow"));
                    // Without a factory offset item in the newest report, storedFactoryOffset is
                    // null and the factory offset is not listed.
                    if (storedFactoryOffset != null && storedFactoryOffset.Value != null && !string.IsNullOrEmpty(factoryOffset) && storedFactoryOffset.Value != factoryOffset)
                    {
                        string label = _ResourceProvider.GetString("FactoryFlowSignalOffsetAtZeroFlow");
                        string factoryOffsetUnit = GetUnitforItem("FactoryFlowSignalOffsetAtZeroFlow");
                        string factoryOffsetChange = string.Format(format, label, factoryOffset, factoryOffsetUnit, storedFactoryOffset.Value, factoryOffsetUnit);
                        zeroChanges += factoryOffsetChange;
                    }
                }
                // Both indicators are refreshed even when nothing changed, so a later call clears
                // earlier warnings.
                ConfigChanged(IsConfigChanged, configChanges);
                ZeroChanged(IsZeroChanged, zeroChanges);
            }
            catch (Exception exception)
            {
                Log.Error("MVStartPage:SetConfigurationcChangeStatus - Exception Captured", exception);
            }
        }

        /// <summary>
        /// Returns the localised unit of an item. It gives an empty string when the device has no
        /// definition, the raw unit when that is null or empty, and otherwise the unit's resource
        /// string.
        /// </summary>
        private string GetUnitforItem(string item)
        {
            VariableDefinition variableDefinition = _Device.GetVariableDefinition(item);
            string result = "";
            if (variableDefinition != null)
            {
                result = variableDefinition.Unit;
                if (result != null && result != "")
                {
                    result = _ResourceProvider.GetString(result);
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the configuration label text, enables the details button only when something
        /// changed, and switches the state icon between the exclamation and tick images from the
        /// assembly's resources.
        /// </summary>
        private void ConfigChanged(bool changed, string cfgChangeDetails)
        {
            string newValue = changed ? _ResourceProvider.GetString("ConfigChanged") : _ResourceProvider.GetString("ConfigUnchanged");
            (base.Controller.GetControl("ConfigStateLabel") as StaticTextBlock).SetLabelText(newValue);
            (base.Controller.GetControl("ConfigChangedDetails") as ButtonControl).Enabled = changed;
            string imagePath = changed ? "pack://application:,,,/MeterVerification;component/AppData/Images/ExlamatoryMark.ico" : "pack://application:,,,/MeterVerification;component/AppData/Images/TickMark.ico";
            ImageControl obj = base.Controller.GetControl("ConfigStateImg") as ImageControl;
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri(imagePath);
            bitmapImage.EndInit();
            obj.SetImage(bitmapImage);
            // On a change, the details go to the ViewConfigChanges operation, and an audit entry
            // is written with the line breaks removed, so the entries run together on one line.
            if (changed)
            {
                (((base.Controller as WidgetController).GetOrCreateOperation("ViewConfigChanges") as ViewConfigChanges)).ConfigChangeDetails = cfgChangeDetails;
                string text = _ResourceProvider.GetString("ConfigurationChangeText") + cfgChangeDetails;
                text = text.Replace(Environment.NewLine, "");
                AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A794-91C7-11d5-A5B6-006008AF8E7D", text);
            }
        }

        /// <summary>
        /// Mirrors ConfigChanged for the zero indicator and uses ViewZeroChanges for the details;
        /// its audit text also starts with ConfigurationChangeText.
        /// </summary>
        private void ZeroChanged(bool changed, string zeroChangeDetails)
        {
            string newValue = changed ? _ResourceProvider.GetString("ZeroChanged") : _ResourceProvider.GetString("ZeroUnchanged");
            (base.Controller.GetControl("ZeroStateLabel") as StaticTextBlock).SetLabelText(newValue);
            (base.Controller.GetControl("ZeroChangedDetails") as ButtonControl).Enabled = changed;
            string imagePath = changed ? "pack://application:,,,/MeterVerification;component/AppData/Images/ExlamatoryMark.ico" : "pack://application:,,,/MeterVerification;component/AppData/Images/TickMark.ico";
            ImageControl obj = base.Controller.GetControl("ZeroStateImg") as ImageControl;
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri(imagePath);
            bitmapImage.EndInit();
            obj.SetImage(bitmapImage);
            if (changed)
            {
                (((base.Controller as WidgetController).GetOrCreateOperation("ViewZeroChanges") as ViewZeroChanges)).ZeroChangeDetails = zeroChangeDetails;
                string text = _ResourceProvider.GetString("ConfigurationChangeText") + zeroChangeDetails;
                text = text.Replace(Environment.NewLine, "");
                AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A794-91C7-11d5-A5B6-006008AF8E7D", text);
            }
        }
    }
}
