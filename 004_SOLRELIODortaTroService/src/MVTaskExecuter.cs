/*
 * Runs one scheduled meter verification on its own STA worker thread. Run checks the task
 * preconditions, connects through SchedulerService, reads and verifies the device identity and
 * writes the start command. It then polls algorithm progress and abort status in a small state
 * loop until a result, an abort, a time limit or a communication error ends it. Most device reads
 * and writes go through the MsgRead, MsgReadWithoutWait and MsgWrite wrappers, which retry comm
 * errors until the shared _Stop flag, a time limit or a retry limit stops them. MVTaskStatusCode
 * then drives the status callback, the scheduler history row, the audit trail, the mail and, for
 * finished runs, the database records and an external report generator. Result, error and
 * exception paths end in SetThreadExitEvent, which signals the event given to Initialize and
 * disposes the executer; an outside Stop only ends the loop.
 */
using System;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Diagnostics;
using SOLRELIO.Common;
using SOLRELIO.Client;
using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.Data;
using SOLRELIO.Network;
using DPI.Util;
using DPI.Localization;
using DalraLor;
using NLog;
using System.Threading.Tasks;

namespace SOLRELIO.DortaTro.Service
{
    class MVTaskExecuter : SnapOnTask, IDisposable
    {
        private static readonly Logger Log = LogManager.GetLogger("MVTaskExecuter"); //logger

        /// <summary>
        /// Connection identifier returned by Service.Connect. Run uses it to look up the device,
        /// and the completion and error paths pass it to Service.Disconnect. It stays blank when
        /// the connection fails.
        /// </summary>
        private string ConnnectionID = string.Empty;
        /// <summary>
        /// Worker thread created by Start; read-only outside through WorkerThread.
        /// </summary>
        private Thread _TaskThread = null;
        /// <summary>
        /// Event supplied through Initialize. SetThreadExitEvent signals it once the run is over,
        /// just before disposal nulls this reference.
        /// </summary>
        private ManualResetEvent _WorkCompleteEvent = null;
        /// <summary>
        /// Stop flag shared between threads. Stop, FireThreadExitFlag and every exit path set it.
        /// The Run loop ends when it is true, and the retry loops in MsgRead and MsgWrite stop
        /// retrying once it is set.
        /// </summary>
        private bool _Stop = false;
        /// <summary>
        /// Set in Run from the inherited task definition. It holds the device info, output type,
        /// trigger and test info that nearly every step reads, so helpers that touch it are only
        /// valid after that assignment.
        /// </summary>
        public MeterVerificationTaskDefinition MVDefinition = null;
        /// <summary>
        /// Result code of the run, set to 0 when Run starts. Failure points record their own
        /// values: 5, 6, 7, 8, 9, 10, 11, 12, 21, 24 or 25. Finished runs use 1 to 4. The value
        /// then flows into the status callback, the history row, the audit text and the mail.
        /// </summary>
        private int MVTaskStatusCode;
        /// <summary>
        /// Marks the last stage Run reached and is updated before and after each stage. Within this
        /// class, only the log line in FireThreadExitFlag reads it.
        /// </summary>
        private AppConstants.MVStateMachine _MVStateMachine;
        /// <summary>
        /// Device looked up by ConnnectionID in Run. It is null until the connection succeeds, so
        /// every helper that reads Device is only valid after that point.
        /// </summary>
        public SnapOnDevice Device = null;
        /// <summary>
        /// Collects test info, device info, MV data, scheduler history and the report until Save
        /// commits them. UpdateDatabase and UpdateTaskStatus call Save, and Dispose releases the
        /// context.
        /// </summary>
        private MeterVerificationContext MeterVerificationContext = new MeterVerificationContext();
        /// <summary>
        /// Report built by CreateMVReport inside UpdateDatabase. Its ID ties every stored record to
        /// the run, and UpdateTaskStatus and SaveReport read it afterwards. It stays null for runs
        /// that only store task status.
        /// </summary>
        private MVReport _Report = null;
        public Thread WorkerThread
        {
            get { return _TaskThread; }
        }

        /// <summary>
        /// Scheduler service given to Initialize. It is used for the connection, the device lookup,
        /// localized text, status callbacks, mail and settings. Dispose nulls it, so nothing may
        /// use it after SetThreadExitEvent.
        /// </summary>
        private SchedulerService Service = null;
        /// <summary>
        /// Created in Run only after the device identity has been checked, so audit entries carry
        /// that identity. Every method that writes to it runs after that point.
        /// </summary>
        private AuditTrail _AuditTrail = null;
        /// <summary>
        /// Refers to the same object as Device.Identity once BuildDeviceIdentity runs, so the
        /// fields set through it are visible through the device as well.
        /// </summary>
        private AMSDeviceIdentity Identity { get; set; }
        private AMSChannelMaster _Channel = null;
        /// <summary>
        /// Most recent status update built by MVStatusUpdate and handed to the service.
        /// </summary>
        public CallbackMVStatusUpdate CallBackMVStatus = null;
        
        private CultureInfo Info = new CultureInfo("en-US"); //to save value in db in invariant culture

        /// <summary>
        /// Translates the SpecErrorCode of a failed start write into the task status code to
        /// record. It is filled in the constructor and read only by StartMeterVerification.
        /// </summary>
        private Dictionary<int, int> _StartMVResponseToTaskErrCode = new Dictionary<int, int>();

        /// <summary>
        /// Captured when the executer is constructed, not when Run begins.
        /// </summary>
        public DateTime TaskStartTime = DateTime.Now;

        private bool IsCommError = false;//If isCommError is true then Scheduler_Failed_Msg should be updated. This makes sure that if there is a error, Progress bar should not display percentile of progress()
        /// <summary>
        /// Raw FFBlockModeTarget value read by SetDiagnosticTargetModeToOOS. StartMeterVerification
        /// compares it with 0x08 after that call.
        /// </summary>
        private object _ModeVal = null;
        /// <summary>
        /// Block mode saved before the MV so ResetDiagnosticTargetModeToOOS can write it back. It
        /// stays 0 when SetDiagnosticTargetModeToOOS never ran, as for the OOS output type.
        /// </summary>
        private int _FFTargetMode;
        // Device verification process execution state
        private enum MVState
        {
            /// <summary>
            /// Idle moves to Started on the next loop pass. So when GetMVResultStatus returns Idle
            /// during zero progress, the loop goes back to polling through Started. Completed has
            /// no case in the loop and falls to the default wait.
            /// </summary>
            Idle = 0,
            Started = 1,
            InProgress = 2,
            NoProgress = 3,
            Completed = 4,
            Passed = 5,
            Failed = 6,
            ManualAbort = 7,
            DeviceAbort = 8,
            CommError = 9,
            Started_CommErrorOccurred = 10
        }
        private MVState _MVState = MVState.Idle;// Current process state.
        private int _AbortCode = 0;// MV Results abort code
        private int _AbortState = 0; // MV Results abort state
        /// <summary>
        /// Created right after the start command succeeds. GetMVResultStatus hands it the run
        /// index, and AddMVDataToDB takes the run's history data and FF data set sync from it.
        /// </summary>
        private MVHistoryDataLog _SyncLiveData = null;

        /// <summary>
        /// Read from the device features after identification. It selects between the online and
        /// offline storage and result paths and controls when UpdateTaskStatus saves.
        /// </summary>
        bool IsOnlineMV = false;
        /// <summary>
        /// Set by the comparison against the previous report in AddMVDataToDB and stored there as
        /// ZeroChanged and ConfigChanged.
        /// </summary>
        bool IsZeroChanged = false;
        bool IsConfigChanged = false;
        bool Is8XX = false;
        /// <summary>
        /// Set by SetTaskErrorActions so the following UpdateTaskStatus saves at once, even for
        /// online MV. It is cleared after that save.
        /// </summary>
        private bool IsTaskError = false;

        /// <summary>
        /// Six start-failure codes are mapped. For example, a start write rejected with spec code 9
        /// is recorded as task status 17, and spec code 16 as status 20.
        /// </summary>
        public MVTaskExecuter()
        {
            _StartMVResponseToTaskErrCode[6] = 14;
            _StartMVResponseToTaskErrCode[7] = 16;
            _StartMVResponseToTaskErrCode[9] = 17;
            _StartMVResponseToTaskErrCode[10] = 18;
            _StartMVResponseToTaskErrCode[11] = 19;
            _StartMVResponseToTaskErrCode[16] = 20;
        }

        /// <summary>
        /// Must be called before Start. Run uses the service from its first checks, and
        /// SetThreadExitEvent signals the event.
        /// </summary>
        public void Initialize(SchedulerService schedulerService, ManualResetEvent workCompleteEvent)
        {
            Service = schedulerService;
            _WorkCompleteEvent = workCompleteEvent;
        }

        /// <summary>
        /// Starts Run on a new STA thread and returns true at once. The outcome arrives later
        /// through MVTaskStatusCode, the status callbacks and the work-complete event.
        /// </summary>
        public override bool Start()
        {
            _TaskThread = new Thread(Run);
            _TaskThread.SetApartmentState(ApartmentState.STA);
            _TaskThread.Start();
            return true;
        }

        /// <summary>
        /// Only sets the flag. The loop sees it on its next pass and the retry loops stop retrying,
        /// but this path does no disconnect, no history update and no work-complete signal.
        /// </summary>
        public override bool Stop()
        {
            _Stop = true;
            return true;
        }

        /// <summary>
        /// Returns true without affecting the worker thread.
        /// </summary>
        public override bool Pause()
        {
            return true;
        }

        /// <summary>
        /// Like Pause, returns true and changes nothing.
        /// </summary>
        public override bool Resume()
        {
            return true;
        }

        /// <summary>
        /// Compares the scheduled protocol string with "hart", ignoring case. It reads
        /// MVDefinition, so it is only valid after Run has set it.
        /// </summary>
        private bool IsHARTDevice()
        {
            if (MVDefinition.AMSDeviceInfo.Protocol.Equals("hart", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test for "ff". StartMeterVerification decides its FF handling from the device
        /// feature IsFFDevice instead of this protocol test.
        /// </summary>
        private bool IsFFDevice()
        {
            if (MVDefinition.AMSDeviceInfo.Protocol.Equals("ff", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the FF block mode target and keeps it in _ModeVal and _FFTargetMode for the later
        /// restore. It writes 0x80 only if that bit is clear. Example: a read of 0x08 gives 0x08
        /// &amp; 0x80 = 0, so 0x80 is written; a read of 0x88 keeps the bit and nothing is written.
        /// A failed read or write returns false, and StartMeterVerification then records status 9.
        /// </summary>
        private bool SetDiagnosticTargetModeToOOS()
        {
            string message = "";
            StatusCode code = MsgRead("FFBlockModeTarget", out _ModeVal);
            // A read failure returns false without an audit entry and leaves _FFTargetMode
            // unchanged.
            if (!StatusCode.IsGood(code))
            {
                Log.Error("Failed to read FFBlockModeTarget Item");
                return false;
            }

            _FFTargetMode = Convert.ToInt16(_ModeVal);

            int val = _FFTargetMode;
            // The mask leaves either 0 or 0x80, so only the top bit of the mode decides whether a
            // write is needed.
            val = (byte)(val & 0x80);
            bool isOOSMode = (val == 0x80);
            if (!isOOSMode)
            {
                code = MsgWrite("FFBlockModeTarget", 0x80);

                if (!StatusCode.IsGood(code))
                {
                    Log.Error("Failed to write FFBlockModeTarget to OOS mode");
                    message = Service.ResourceProvider.GetString("FailedDiagnosticBlockToOOS");
                    _AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A795-91C7-11d5-A5B6-006008AF8E7D",
                        message);
                    return false;
                }
                else
                {
                    message = Service.ResourceProvider.GetString("DiagBlockOOS");
                    _AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A795-91C7-11d5-A5B6-006008AF8E7D",
                        message);
                }
            }
            return true;
        }

        /// <summary>
        /// Releases the context and the audit trail and drops references. After this, no step that
        /// touches Service, Device or the context can run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool isdisposable)
        {
            if (isdisposable)
            {
                #region [ MeterVerificationContext ]

                if (MeterVerificationContext != null)
                {
                    MeterVerificationContext.Dispose();
                    MeterVerificationContext = null;
                }

                #endregion
                
                // Identity is the same object as Device.Identity, so clearing it also empties the
                // device's identity.
                if (Identity != null && Identity.Count > 0)
                {
                    Identity.Clear();
                    Identity = null;
                }

                if (_AuditTrail != null)
                {
                    _AuditTrail.Dispose();
                    _AuditTrail = null;
                }

                Device = null;
                _Report = null;
                Info = null;
                Service = null;
                Identity = null;
                ConnnectionID = String.Empty;
                _Channel = null;
                _WorkCompleteEvent = null;
            }

            // Runs pending finalizers and then a collection, whether or not isdisposable was true.
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Writes the saved block mode back for FF devices. It skips when the saved mode was
        /// exactly 0x80 or the output type is OOS; with OOS, SetDiagnosticTargetModeToOOS never ran
        /// and _FFTargetMode is still 0. Example: a saved 0x08 on an Analog run is written back as
        /// 0x08. Within this class only SetMVCompetedActions calls it, and _Stop is already true
        /// there, so MsgWrite makes a single attempt.
        /// </summary>
        public void ResetDiagnosticTargetModeToOOS()
        {
            if (!IsFFDevice()) return;

            Log.Debug("MVTaskExecuter->ResetDiagnosticTargetModeToOOS: Setting device to Auto mode if it on OOS mode");
            String message = "";
            AppConstants.MVOutputState curMVType = (AppConstants.MVOutputState)this.MVDefinition.MVOutputType;
            if (_FFTargetMode != 0x80 && (curMVType != AppConstants.MVOutputState.OOS))
            {
                StatusCode code = MsgWrite("FFBlockModeTarget", _FFTargetMode);
                if (!StatusCode.IsGood(code))
                {
                    Log.Error("MVTaskExecuter->ResetDiagnosticTargetModeToOOS: Failed to write FFBlockModeTarget to Auto mode");
                    message = Service.ResourceProvider.GetString("FailedAutomaticMode");
                    _AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6",
                        "82A7A795-91C7-11d5-A5B6-006008AF8E7D", message);
                    return;
                }
                else
                {
                    Log.Debug("MVTaskExecuter->ResetDiagnosticTargetModeToOOS: Device successfully configured from OOS mode to Auto mode");
                    message = Service.ResourceProvider.GetString("DiagnosticBlockReset");
                    _AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6",
                        "82A7A795-91C7-11d5-A5B6-006008AF8E7D", message);
                }
            }
        }

        /// <summary>
        /// Maps the scheduled output type to the start values and records the start type on the
        /// device. It builds one batch write per protocol and sends it through MsgWrite. On failure
        /// it returns false with MVTaskStatusCode set. An output type outside the three cases
        /// leaves both values at 0.
        /// </summary>
        private bool StartMeterVerification()
        {
            int FCFVEnabled = 0;
            int CPOutputState = 0;

            bool isFFDevice = Device.IsFeatureEnabled("IsFFDevice");
            #region [ MV Output State ]
            AppConstants.MVOutputState state = (AppConstants.MVOutputState)this.MVDefinition.MVOutputType;
            // OOS gives FCFVEnabled 6 and CPOutputState 0, Analog gives 1 and 0, and Min gives 1
            // and 1.
            switch (state)
            {
                // OOS State
                case AppConstants.MVOutputState.OOS:
                    FCFVEnabled = 6;
                    CPOutputState = 0;
                    break;
                // Analog State
                case AppConstants.MVOutputState.Analog:
                    FCFVEnabled = 1;
                    CPOutputState = 0;
                    break;
                // Min State
                case AppConstants.MVOutputState.Min:
                    FCFVEnabled = 1;
                    CPOutputState = 1;
                    break;
            }
            #endregion
            
            // Stored before the FF OOS branch changes the local to 1, so an OOS run keeps 6 on the
            // device. AddAdditionalDeviceSpecificDetailsToDB later saves this value as
            // MVStartTypeCode.
            Device.MVStartTypeCode = FCFVEnabled;

            ItemValueCollection valuesToWrite = new ItemValueCollection();
            if (IsHARTDevice())
            {
                valuesToWrite.Add(new ItemValue("EnableFCFVerification", FCFVEnabled));
                valuesToWrite.Add(new ItemValue("OutputStateDuringFCFV", CPOutputState));
            }
            // This branch tests the device feature, not the protocol string. Whether it runs
            // alongside or instead of the HART branch depends on what the device reports.
            if (isFFDevice)
            {
                if (state == AppConstants.MVOutputState.OOS)
                {
                    // FF with OOS output starts through EnableFRFVerification set to 1 and leaves
                    // the block mode untouched.
                    FCFVEnabled = 1;
                    valuesToWrite.Add(new ItemValue("EnableFRFVerification", FCFVEnabled));
                }
                else
                {
                    // Must run before the batch is sent. It puts the block into 0x80 and saves the
                    // old mode for the restore in SetMVCompetedActions.
                    if (!SetDiagnosticTargetModeToOOS())
                    {
                        MVTaskStatusCode = 9;
                        return false;
                    }
                    // _ModeVal still holds the value read before SetDiagnosticTargetModeToOOS
                    // wrote. A previous mode of 0x08 therefore makes the batch write 0x80 again
                    // together with the start values.
                    if( Convert.ToInt32(_ModeVal) == 0x08)
                    {
                        valuesToWrite.Add(new ItemValue("FFBlockModeTarget", 0x80));
                    }

                    valuesToWrite.Add(new ItemValue("OutputStateDuringFCFV", CPOutputState));
                    valuesToWrite.Add(new ItemValue("EnableFCFVerification", FCFVEnabled));
                }
            }

            
            // Write FCV value to start MV
            ItemResultCollection resultCollection = null;
            DiagnosticInfoCollection diagnosticInfoCollection = null;
            // One batch write with comm-error retries. Only the overall status is examined, not
            // the per-item results.
            StatusCode startStatus = MsgWrite(new OperationContext(), valuesToWrite, out resultCollection,
                out diagnosticInfoCollection);

            AMSDeviceIdentity deviceIdentity = this.Device.Identity as AMSDeviceIdentity;
            if (!StatusCode.IsGood(startStatus))
            {
                // The table has no entry for 0, so this case records the general status 9 and
                // writes an audit entry naming the AMS tag.
                if (startStatus.SpecErrorCode == 0)
                {
                    MVTaskStatusCode = 9;
                    Log.Error("Failed to start Meter Verification!");
                    _AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D",
                    "Failed to start Meter Verification: " + deviceIdentity.AMSTag);
                    return false;
                }
                // Any other code goes through the constructor's table. The localized text for the
                // status message is appended to the start-failure text in the audit entry.
                MVTaskStatusCode = this._StartMVResponseToTaskErrCode[startStatus.SpecErrorCode];
                string startFailMessage = Service.ResourceProvider.GetString("MV_failed_to_Start");
                startFailMessage = startFailMessage + " " + Service.ResourceProvider.GetString(startStatus.Message);
                _AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", startFailMessage);
                return false;
            }
            // The start is logged and audited as soon as the write reports good; the state loop
            // then waits for real progress.
            string message = Service.ResourceProvider.GetString("MVStarted");
            _AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", message);
            Log.Debug("Meter Verification started!");
            return true;
        }

        /// <summary>
        /// A single read of AlgorithmProgress without retries, so the state loop keeps control of
        /// the retry timing. The output is 0 whenever the read fails, so callers must check the
        /// returned status to tell a failure from real zero progress.
        /// </summary>
        private StatusCode ReadAlgorithmProgress(out int algorithmProgress)
        {
            object itemValue = null;
            algorithmProgress = 0;
            StatusCode statusCode = MsgReadWithoutWait("AlgorithmProgress", out itemValue);
            if (StatusCode.IsGood(statusCode))
            {
                algorithmProgress = Convert.ToInt16(itemValue);
            }
            return statusCode;
        }

        /// <summary>
        /// Builds a named-property connection string from the scheduled device info and asks the
        /// service for a connection. A blank connection ID sets status 5. Protocols other than hart
        /// and ff get no CONNECTION_TYPE entry. A null Service or MVDefinition returns false
        /// without setting a status code.
        /// </summary>
        private bool ConnectToService()
        {
            if (Service == null)
            {
                Log.Error("MVTaskExecuter->ConnectToService: Global.Container.Resolve<SchedulerService>() returns null!");
                return false;
            }

            if (MVDefinition == null)
            {
                Log.Error("MVTaskExecuter->ConnectToService: MVDefinition is null!");
                return false;
            }

            NamedProperties namedProperties = new NamedProperties();

            if (MVDefinition.AMSDeviceInfo.Protocol.Equals("hart", StringComparison.InvariantCultureIgnoreCase))
            {
                namedProperties["CONNECTION_TYPE"] = "dpi.SnapOn.Hart";
            }
            else if (MVDefinition.AMSDeviceInfo.Protocol.Equals("ff", StringComparison.InvariantCultureIgnoreCase))
            {
                namedProperties["CONNECTION_TYPE"] = "dpi.SnapOn.Fieldbus";
            }
            namedProperties["Protocol"] = MVDefinition.AMSDeviceInfo.Protocol;
            namedProperties["AMSTag"] = MVDefinition.AMSDeviceInfo.AMSTag;
            namedProperties["AMSDeviceID"] = MVDefinition.AMSDeviceInfo.AMSId;
            namedProperties["VENDOR_NAME"] = MVDefinition.AMSDeviceInfo.Manufacturer;
            namedProperties["DEVICE_NAME"] = MVDefinition.AMSDeviceInfo.DevType;
            namedProperties["VERSION"] = MVDefinition.AMSDeviceInfo.DevRev;

            //To support connection to Plant Server Devices for MV Schedule Tasks
            namedProperties["PlantServerName"] = MVDefinition.AMSDeviceInfo.PlantServer;
            
            // Service.Connect receives the NamedProperties text. The returned diagnostic info is
            // not examined; only the connection ID decides success.
            string connString = namedProperties.ToString();
            WcfDiagnosticInfo diagnosticInfo = Service.Connect(new WcfOperationContext(), connString, out ConnnectionID);
            if (String.IsNullOrWhiteSpace(ConnnectionID))
            {
                Log.Error("MVTaskExecuter->ConnectToService: Device connection failed! Service!");
                MVTaskStatusCode = 5;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the identification checks in order and stops at the first failure with its status:
        /// the device answers (6), the identity is read, the type code matches the schedule (10),
        /// features are read, MV is enabled when IsMCSupported is off (7), and IsNot8XX devices
        /// need an attached core type code of 0x32 (8). A null Device returns false without a
        /// status code.
        /// </summary>
        private bool UpdateDeviceInformation()
        {
            if (Device == null)
            {
                Log.Error("MVTaskExecuter->UpdateDeviceInformation: Device object is NULL!");
                return false;
            }

            if (!IsDeviceConnected())
            {
                MVTaskStatusCode = 6;
                Log.Error("MVTaskExecuter->UpdateDeviceInformation: Device connection failed!");
                return false;
            }
            // Must come before the checks below, because it sets Identity and the FeatureKey that
            // IsMeterVerificationEnabled reads. Its return value is ignored.
            BuildDeviceIdentity();

            // Check if connected device type code is matching the DeviceType in scheduler
            // To Avoid connecting different Device Types in the scheduled MV task
            if (!IsDeviceMatching())
            {                
                MVTaskStatusCode = 10;
                return false;
            }

            //Get device supported features
            Device.ReadFeatures();

            // Check MV is enabled on the connected device
            bool isMVSupported = Device.IsFeatureEnabled("IsMCSupported");
            // Devices that report IsMCSupported skip the feature-key check entirely.
            if(isMVSupported==false)
            {
                if (!IsMeterVerificationEnabled())
                {
                    MVTaskStatusCode = 7;
                    Log.Error("MVTaskExecuter->UpdateDeviceInformation: Meter Verification feature is not enabled!");
                    return false;
                }
            }

            // The attached core check applies only to devices with the IsNot8XX feature.
            if (Device.IsFeatureEnabled("IsNot8XX"))
            {
                object deviceTypeCodeForAttachedCore = null;

                int typeCode = 0;

                StatusCode deviceTypeCodeForAttachedCoreStatus = MsgRead("DeviceTypeCodeForAttachedCore",
                    out deviceTypeCodeForAttachedCore);
                if (!StatusCode.IsGood(deviceTypeCodeForAttachedCoreStatus))
                {
                    Log.Error("MVTaskExecuter->UpdateDeviceInformation: Communication error occurred while reading attached core process type code!");
                }

                // A failed read leaves typeCode at 0, which fails the 0x32 check below, so a comm
                // error here also ends with status 8.
                if (deviceTypeCodeForAttachedCore != null && StatusCode.IsGood(deviceTypeCodeForAttachedCoreStatus))
                {
                    typeCode = Convert.ToInt16(deviceTypeCodeForAttachedCore);
                }

                if (typeCode != 0x32)
                {
                    MVTaskStatusCode = 8;
                    Log.Error($"MVTaskExecuter->UpdateDeviceInformation: Attached CP type code {typeCode}!");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Treats the device as connected when DeviceTypeCode reads good and is non-zero. A failed
        /// read, a null value or 0 all return false.
        /// </summary>
        private bool IsDeviceConnected()
        {
            object deviceTypeCode = null;
            int code = 0;
            StatusCode statusCode = MsgRead("DeviceTypeCode", out deviceTypeCode);

            if (deviceTypeCode != null && StatusCode.IsGood(statusCode))
            {
                code = Convert.ToInt16(deviceTypeCode);
            }
            if (code == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Picks the validity item group by device type code, reads it in one call and fills
        /// Identity. That covers serial numbers, feature key, tags, device ID, sensor model and,
        /// for some devices, the device name. A device type code of 0 returns false before the rest
        /// is filled. An exception is logged, the fields set so far stay, and the method still
        /// returns true.
        /// </summary>
        private bool BuildDeviceIdentity()
        {
            // List of items to be read for building device identity
            ItemCollection items = null;

            int featureKey = 0;
            // The OCD20mA, TUFSwirl, JakartaConfiguration and Analog5700TripleVariable type codes
            // share the 5700 analog group, Analog4200TripleVariable has its own group, and all
            // others use DeviceValidityVars. The items read below must exist in the chosen group.
            if ((Device.Identity.DeviceTypeCode == AppConstants.OCD20mADeviceTypeCode) ||
                (Device.Identity.DeviceTypeCode == AppConstants.TUFSwirlDeviceTypeCode) ||
                (Device.Identity.DeviceTypeCode == AppConstants.JakartaConfigurationDeviceTypeCode) ||
                (Device.Identity.DeviceTypeCode == AppConstants.Analog5700TripleVariableDeviceTypeCode))
            {
                items = Device.GetItemCollectionFromGroup("Device_5700Analog_ValidityVars");
            }
            else if (Device.Identity.DeviceTypeCode == AppConstants.Analog4200TripleVariableDeviceTypeCode)
            {
                items = Device.GetItemCollectionFromGroup("Device4200ValidityVars");
            }
            else
            {
                items = Device.GetItemCollectionFromGroup("DeviceValidityVars");
            }


            // Values received after read operation
            ItemValueResultCollection valueResultCollection = null;
            DiagnosticInfoCollection diagnosticInfoCollection = null;

            Identity = (AMSDeviceIdentity)Device.Identity;
            try
            {
                // Read device identity informaion from device
                StatusCode statusCode = MsgRead(new OperationContext(), items, out valueResultCollection, out diagnosticInfoCollection);

                // Get Device Type Code
                int deviceTypeCode = Convert.ToInt32(valueResultCollection["DeviceTypeCode"].Value);
                // MsgRead's status above is not checked. A null DeviceTypeCode converts to 0 and
                // makes the method return false here.
                if (deviceTypeCode == 0)
                {
                    Log.Error("MVTaskExecuter->BuildDeviceIdentity: Failed to read Device Type Code");
                    return false;
                }
                Log.Debug($"MVTaskExecuter->BuildDeviceIdentity: Device Type Code = {deviceTypeCode}");
                Identity.SensorSerialNumber = Convert.ToString(valueResultCollection["SensorSerialNumber"].Value);
                // For these five type codes the feature key comes from the two license words.
                // Example: for a 5700 type with permanent license 0x0800 and license 0, 0x0800 &
                // 2048 is non-zero, so FeatureKey becomes 2048. The same words on the Jakarta type
                // test 4096 and give 0.
                if (Device.Identity.DeviceTypeCode == AppConstants.OCD20mADeviceTypeCode ||
                    Device.Identity.DeviceTypeCode == AppConstants.TUFSwirlDeviceTypeCode ||
                    Device.Identity.DeviceTypeCode == AppConstants.Analog5700TripleVariableDeviceTypeCode ||
                    Device.Identity.DeviceTypeCode == AppConstants.Analog4200TripleVariableDeviceTypeCode ||
                    Device.Identity.DeviceTypeCode == AppConstants.JakartaConfigurationDeviceTypeCode)
                {
                    uint keyPermLicense = 0;
                    uint keyLicense = 0;
                    // A null license word counts as 0.
                    if (valueResultCollection["FeatureKeyCodePermanentLicense"].Value != null)
                    {
                        keyPermLicense = Convert.ToUInt32(valueResultCollection["FeatureKeyCodePermanentLicense"].Value);
                    }
                    if (valueResultCollection["FeatureKeyCodeLicense"].Value != null)
                    {
                        keyLicense = Convert.ToUInt32(valueResultCollection["FeatureKeyCodeLicense"].Value);
                    }
                    //KeyCode for OCD Analog 5700 Device is 2048 when the MV is enabled
                    featureKey = (Device.Identity.DeviceTypeCode == AppConstants.JakartaConfigurationDeviceTypeCode) ? 4096 : 2048;
                    if ((keyPermLicense & featureKey) != 0 || (keyLicense & featureKey) != 0)
                    {
                        Identity.FeatureKey = featureKey;
                    }
                    else
                    {
                        Identity.FeatureKey = 0;
                    }
                }
                else
                {
                    //Feature key is 0x10 when the MV is enabled
                    Identity.FeatureKey = Convert.ToInt32(valueResultCollection["FeatureKeyCode"].Value);
                }
                // The software revision read here is only logged; GetDeviceInfo takes
                // SoftwareRevision from the identity instead.
                int swRev = Convert.ToInt32(valueResultCollection["TransmitterSoftwareRevision"].Value);
                Log.Debug(
                    $"MVTaskExecuter->BuildDeviceIdentity: SoftwareRevision = {swRev}");
                if (valueResultCollection["Tag_Str8"].Value != null)
                {
                    Identity.DeviceTag = Convert.ToString(valueResultCollection["Tag_Str8"].Value);
                }
                // LongTag_Str32 is only in some item groups, so its presence is checked before its
                // value.
                if (valueResultCollection.Contains("LongTag_Str32"))
                {
                    if (valueResultCollection["LongTag_Str32"].Value != null)
                    {
                        Identity.LongTag = Convert.ToString(valueResultCollection["LongTag_Str32"].Value);
                    }
                }
                // 700HartDevID_700 wins when it has a value; otherwise DeviceID is used.
                // CreateMVReport and the previous-report lookup in AddMVDataToDB read this ID
                // later.
                if (valueResultCollection["700HartDevID_700"].Value != null)
                {
                    Identity.DeviceID = Convert.ToString(valueResultCollection["700HartDevID_700"].Value);
                }
                else
                {
                    Identity.DeviceID = Convert.ToString(valueResultCollection["DeviceID"].Value);
                }
                if (valueResultCollection.Contains("OutputOptionBoard"))
                {
                    if (valueResultCollection["OutputOptionBoard"].Value != null)
                    {
                        UInt16 OB_7XX = Convert.ToUInt16(valueResultCollection["OutputOptionBoard"].Value);

                        //In case of Coriolis & DP Flow, the Output Option Board Identification in the Device String.

                        if (Identity.DeviceTypeCode == AppConstants.CM_CMF_DeviceTypeCode || Identity.DeviceTypeCode == AppConstants.DP_DeviceTypeCode)
                        {
                            // Output Option Board - 5 Super Capacitor in Field
                            if (OB_7XX == 5)
                            {
                                Identity.DeviceName = Service.ResourceProvider.GetString("2500Config");
                            }
                        }

                    }
                }

                // A null sensor type becomes an empty string through Convert.ToString, so Trim
                // does not throw.
                Identity.TransmitterSerialNumber = Convert.ToString(valueResultCollection["FinalAssemblyNumber"].Value);
                Identity.SensorModel = Convert.ToString(valueResultCollection["SensorType_Str16"].Value).Trim();
                Log.Debug(
                    $"MVTaskExecuter->BuildDeviceIdentity: Device Identity {(Identity).ToString()}");
            }
            catch (Exception ex)
            {
                Log.Error(
                    $"MVTaskExecuter->BuildDeviceIdentity: Exception occurred. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, State - Exception occurred in BuildDeviceIdentity {ex}");
            }

            return true;
        }

        /// <summary>
        /// Compares the type code the service parses from the scheduled AMS ID and lower-cased
        /// protocol with the connected device's code, so a connected device of another type is
        /// rejected. The local Identity hides the field of the same name.
        /// </summary>
        private bool IsDeviceMatching()
        {
            AMSDeviceIdentity Identity = Device.Identity as AMSDeviceIdentity;

            int scheduleTypeCode = this.Service.ParseAndGetDeviceTypeCode(this.MVDefinition.AMSDeviceInfo.AMSId, this.MVDefinition.AMSDeviceInfo.Protocol.ToLower());

            if (scheduleTypeCode == Identity.DeviceTypeCode)
            {
                return true;
            }

            Log.Error($"MVTaskExecuter->IsDeviceMatching: Device identification mismatch! Scheduled device type code is {scheduleTypeCode} and Connected device type code is {Identity.DeviceTypeCode}");
            return false;
        }

        /// <summary>
        /// Decides from FeatureKey bits. hart needs 0x800. ff needs 0x1000 on ITK or Jakarta
        /// devices and 0x10 on all others. Any other DeviceType gives false. Example: a non-ITK ff
        /// device with FeatureKey 0x11 passes, because 0x11 &amp; 0x10 = 0x10.
        /// </summary>
        private bool IsMeterVerificationEnabled()
        {
            bool IsEnabled = false;
            AMSDeviceIdentity Identity = Device.Identity as AMSDeviceIdentity;

            if (Identity.DeviceType.ToLower() == "hart")
            {
                if ((Identity.FeatureKey & 0x800) == 0x800)
                {
                    //key code 2048
                    IsEnabled = true;
                }
            }
            else if (Identity.DeviceType.ToLower() == "ff")
            {
                if (Device.IsFeatureEnabled("IsITKDevice") || Device.Identity.DeviceTypeCode == AppConstants.JakartaConfigurationDeviceTypeCode)
                {
                    //key code 4096
                    if ((Identity.FeatureKey & 0x1000) == 0x1000)
                    {
                        IsEnabled = true;
                    }
                }
                else if ((Identity.FeatureKey & 0x10) == 0x10)//key code 16
                {
                    IsEnabled = true;
                }
            }
            return IsEnabled;
        }

        /// <summary>
        /// Ends the run: sets _Stop, wakes whoever waits on the work-complete event, then disposes.
        /// Nothing run after this may touch Service, Device, the context or the audit trail, which
        /// are null or disposed by then.
        /// </summary>
        public void SetThreadExitEvent()
        {
            Log.Debug("MVTaskExecuter->SetThreadExitEvent: >>>");

            _Stop = true;
            _WorkCompleteEvent.Set();
            Log.Debug("MVTaskExecuter->SetThreadExitEvent: <<<");

            Dispose();
        }

        /// <summary>
        /// Sets the stop flag and logs the state. Unlike SetThreadExitEvent it neither signals the
        /// event nor disposes, so the loop ends on its next pass and the thread returns.
        /// </summary>
        public void FireThreadExitFlag()
        {
            Log.Debug("MVTaskExecuter->FireThreadExitFlag: >>>");
            if (_Stop)
            {
                Log.Debug("MVTaskExecuter->FireThreadExitFlag: Exit flag already set");
            }
            else
            {
                Log.Debug("MVTaskExecuter->FireThreadExitFlag: Firing exit flag");
            }
            Log.Debug($"MVTaskExecuter->FireThreadExitFlag: AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, State - {MVTaskStatusCode}, Message - {TaskResultCodes.GetResult(MVTaskStatusCode)}, MV State Machine - {_MVStateMachine}");

            _Stop = true;
            Log.Debug("MVTaskExecuter->FireThreadExitFlag: <<<");
        }

        /// <summary>
        /// Worker body: preconditions, connect, identify, start, then the polling loop. Each
        /// failure before the loop follows the same pattern of a state-machine mark,
        /// SetTaskErrorActions and SetThreadExitEvent, then returns. Any exception is logged and
        /// ends in SetThreadExitEvent, without the history row and mail that SetTaskErrorActions
        /// would add.
        /// </summary>
        public void Run()
        {
            try
            {
                #region [ Pre Condition ]
                Log.Debug("MVTaskExecuter->Run: STARTING NEW METER VERIFICATION!!!");

                // Starts at 0; each later failure or result overwrites it.
                MVTaskStatusCode = 0;

                //Report to UI, MV Started
                if (TaskDefinition == null)
                {
                    Log.Error("MVTaskExecuter->Run: Unable to proceed meter verification since TaskDefinition is NULL!!!");
                    MVTaskStatusCode = 12;
                    SetTaskErrorActions();
                    SetThreadExitEvent();
                    return;
                }

                // From here on the helpers read MVDefinition for names, trigger times, device info
                // and output type.
                MVDefinition = TaskDefinition as MeterVerificationTaskDefinition;

                //Check Scheduler Flag enable?
                if (!Service.IsSchedulerEnabled)
                {
                    Log.Error($"MVTaskExecuter->Run: Scheduler is disabled, so that MV won't be run. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                    MVTaskStatusCode = 12;
                    SetTaskErrorActions();
                    SetThreadExitEvent();
                    return;
                }

                //Check task is in past due
                if (MVDefinition.Trigger != null && MVDefinition.Trigger.IsDueInPast)
                {
                    // A task is scheduled in the past, mark as failed and stop execution
                    Log.Error($"MVTaskExecuter->Run: Due in past flag is enabled, so that MV won't be run. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                    MVTaskStatusCode = 11;
                    SetTaskErrorActions();
                    SetThreadExitEvent();
                    return;
                }
                #endregion

                _MVStateMachine = AppConstants.MVStateMachine.ConnectToService;

                //Connect to plant server through OPC server
                Log.Debug($"MVTaskExecuter->Run: Connecting OPC server to start MV. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                // Stage messages send progress -1 and status 0. The InProgress updates send the
                // read progress, and only the final result and error updates carry
                // MVTaskStatusCode.
                MVStatusUpdate(MVDefinition, Service.ResourceProvider.GetString("EstablishCommunicationWithOPC"), -1, 0);
                if (!ConnectToService())
                {
                    _MVStateMachine = AppConstants.MVStateMachine.ConnectToServiceFail;
                    Log.Error($"MVTaskExecuter->Run: OPC server connection failed! Unable to start MV. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                    SetTaskErrorActions();
                    SetThreadExitEvent();
                    return;
                }
                _MVStateMachine = AppConstants.MVStateMachine.ConnectToServiceDone;

                // The device object is looked up by the connection ID just obtained; every later
                // read and write goes through Device.
                Device = Service.GetDevice(ConnnectionID) as SnapOnDevice;
                _Channel = Device.DataSource.Channel as AMSChannelMaster;

                Log.Debug($"MVTaskExecuter->Run: Collecting device information. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");

                if (IsHARTDevice())
                {
                    var hartDataSource = Device.DataSource as AMSHartDataSource;
                    //This is solving problem that expected response will not be set for HCF_LOOP_RESPONSE_EXCEPTION
                    hartDataSource.AddRawHartCmd();
                }
                _MVStateMachine = AppConstants.MVStateMachine.IdentifyDeviceInformation;
                MVStatusUpdate(MVDefinition, Service.ResourceProvider.GetString("IdentifyDeviceInformation"), -1, 0);

                //Perform device update information based on device type
                Log.Debug($"MVTaskExecuter->Run: UpdateDeviceInformation. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");

                if (!UpdateDeviceInformation())
                {
                    _MVStateMachine = AppConstants.MVStateMachine.IdentifyDeviceInformationFail;
                    Log.Error($"MVTaskExecuter->Run: UpdateDeviceInformation failed! Unable to start MV. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                    SetTaskErrorActions();
                    SetThreadExitEvent();
                    return;
                }
                _MVStateMachine = AppConstants.MVStateMachine.IdentifyDeviceInformationDone;
                // The audit trail starts here, after identification, with the checked identity.
                // Earlier failures therefore leave no audit entry.
                _AuditTrail = new AuditTrail();
                _AuditTrail.SetDeviceIdentity(Identity);

                // These features are read after UpdateDeviceInformation has called ReadFeatures.
                IsOnlineMV = Device.IsFeatureEnabled("IsOnlineMV");
                Is8XX = Device.IsFeatureEnabled("Is8XX");
                MVStatusUpdate(MVDefinition, Service.ResourceProvider.GetString("MVStarting"), -1, 0);
                _MVStateMachine = AppConstants.MVStateMachine.MVStart;

                Log.Debug($"MVTaskExecuter->Run: Sending instruction to device start MV. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                if (!StartMeterVerification())
                {
                    _MVStateMachine = AppConstants.MVStateMachine.MVStartFail;
                    Log.Error($"MVTaskExecuter->Run: Start MV failed!!!. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                    SetTaskErrorActions();
                    SetThreadExitEvent();
                    return;
                }
                _MVStateMachine = AppConstants.MVStateMachine.MVStartDone;

                // timeOut marks the MV start and is never reset. Every elapsed-time limit in the
                // loop counts from here, not from the last failed read.
                DateTime timeOut = DateTime.UtcNow;
                // Created only after a successful start, so the result and storage code can rely
                // on it being set.
                _SyncLiveData = new MVHistoryDataLog(MeterVerificationContext, Device, true);
                _MVState = MVState.Idle;
                // Shared by Started and InProgress. Started counts zero and failed reads;
                // InProgress counts failed reads and resets on a good one.
                int nRetryCount = 0;
                int algorithmProgress = 0;
                AMSDeviceIdentity identity = Device.Identity as AMSDeviceIdentity;

                // Each pass handles one state. Terminal cases call SetTaskErrorActions with
                // SetThreadExitEvent, or SetMVCompetedActions; both set _Stop and so end the loop.
                while (!_Stop)
                {
                    switch (_MVState)
                    {
                        #region [ MVState.Idle]
                        case MVState.Idle:
                            _MVState = MVState.Started;
                            break;

                        #endregion

                        #region [ MVState.Started]
                        // Every pass in Started waits 3 seconds before polling, so the first
                        // progress read comes about 3 seconds after the start.
                        case MVState.Started:
                            Thread.Sleep(3000);
                            int val = 0;
                            {
                                StatusCode pollMode = ReadAlgorithmProgress(out val);

                                if (StatusCode.IsGood(pollMode))
                                {
                                    // Any positive progress leaves Started for InProgress and
                                    // clears the retry count.
                                    if (val > 0)
                                    {
                                        nRetryCount = 0;//reset the retry count
                                        _MVState = MVState.InProgress;
                                        _MVStateMachine = AppConstants.MVStateMachine.MVProgressing;
                                        Log.Debug($"MVTaskExecuter->Run: MV in progress - {val}, AMSTag - {MVDefinition.Name},  Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                                    }
                                    else
                                    {
                                        // Each zero read costs about 4 seconds (3 s wait plus 1
                                        // s). The count is checked before it is incremented, so
                                        // the 26th zero read, roughly 103 seconds plus read time
                                        // after the start, is the first to see 25. That limit
                                        // normally comes well before the 8 minute one.
                                        TimeSpan timeElapsed = DateTime.UtcNow - timeOut;
                                        /// Fix - AlgorithmProgress value zero issue for 5700 PPU device
                                        /// Check if NoProgress(value = 0) target time(8 mins) or Poll AlgorithmProgress more than 25
                                        if (timeElapsed.TotalMinutes >= 8 || nRetryCount >= 25)
                                        {
                                            Log.Error($"MVTaskExecuter->Run(state:Started): ReadAlgorithmProgress returns zero. Ams Tag = {MVDefinition.Name}, Time Ealpsed = {timeElapsed.Minutes}, No of Retries = {nRetryCount}, Max Timeout = {8}, Max No of Retry = {25}");
                                            ///Check if 5700JAKA device is aborted by device
                                            _MVState = GetMVResultStatus();
                                            Log.Error($"MVTaskExecuter->Run(state:Started). _MVState = {_MVState}");
                                            // An Idle result means neither progress nor a finished
                                            // or aborted status was found, and it becomes
                                            // NoProgress. Any other result, including InProgress,
                                            // becomes the next state directly. The count increment
                                            // and 1 second sleep still follow.
                                            if (_MVState == MVState.Idle)
                                            {
                                                Log.Error("MVTaskExecuter->Run(state:Started): Setting state machine to No Progress");
                                                _MVState = MVState.NoProgress;
                                                _MVStateMachine = AppConstants.MVStateMachine.MVProgressingFail;
                                            }
                                        }
                                        nRetryCount++;
                                        Thread.Sleep(1000);
                                    }
                                }
                                else
                                {
                                    // On failed reads this path adds no wait beyond the 3 seconds
                                    // at the top, and only the 8 minute limit from timeOut
                                    // applies; the retry count is not checked here.
                                    nRetryCount++;
                                    TimeSpan timeElapsed = DateTime.UtcNow - timeOut;
                                    if (timeElapsed.TotalMinutes >= 8)
                                    {
                                        Log.Error($"MVTaskExecuter->Run: Communication error occurred while reading algorithm progress(state:Started), AMSTag - {MVDefinition.Name},  Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, No of Retry {nRetryCount}");
                                        _MVState = MVState.CommError;
                                    }
                                }
                            }

                            break;

                        #endregion

                        #region [ MVState.InProgress]
                        // A good read with progress sleeps 1 second and a zero read sleeps 5
                        // seconds before checking the result. A failed read loops again with no
                        // wait.
                        case MVState.InProgress:
                            
                            {
                                StatusCode pollMode = ReadAlgorithmProgress(out algorithmProgress);
                                if (StatusCode.IsError(pollMode))
                                {
                                    nRetryCount++;
                                    TimeSpan timeElapsed = DateTime.UtcNow - timeOut;
                                    // Elapsed time counts from the MV start. Once a run is older
                                    // than 8 minutes, a single failed read moves to
                                    // Started_CommErrorOccurred and status 25.
                                    if (timeElapsed.TotalMinutes >= 8)
                                    {
                                        Log.Error($"MVTaskExecuter->Run: Communication error occurred while reading algorithm progress(state:InProgress), AMSTag - {MVDefinition.Name},  Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, No of Retry {nRetryCount}");
                                        _MVState = MVState.Started_CommErrorOccurred;
                                    }
                                }
                                else
                                {
                                    nRetryCount = 0;
                                    // Zero after positive progress triggers a result read. A
                                    // finished or aborted status becomes the next state and
                                    // CommError ends the run. Idle or InProgress results keep the
                                    // loop going (Idle goes back through Started) until the 5
                                    // minute limit below.
                                    if (algorithmProgress == 0)
                                    {
                                        Thread.Sleep(5000);
                                        _MVState = GetMVResultStatus();

                                        // Without a finished result, the run counts as NoProgress
                                        // once it is 5 minutes old.
                                        if ((_MVState == MVState.Idle || _MVState == MVState.InProgress) && (DateTime.UtcNow - timeOut).TotalMinutes >= 5)
                                        {
                                            _MVState = MVState.NoProgress;
                                            Log.Error($"MVTaskExecuter->Run: ReadAlogrithmProgress returns zero for more than 5 minutes, thereby setting the state to no progress. AMSTag - {MVDefinition.Name},  Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                                        }
                                        Log.Debug("MVTaskExecuter->Run: ReadAlgorithmProgress retuens zero. MV State -" +
                                                  _MVState);
                                    }
                                    else
                                    {
                                        // Only this path reports real progress values to the
                                        // status callback.
                                        MVStatusUpdate(MVDefinition, Service.ResourceProvider.GetString("MVInProgress"), algorithmProgress, 0);
                                        Log.Debug($"MVTaskExecuter->Run: MV in progress - {algorithmProgress}, AMSTag - {MVDefinition.Name},  Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                                        Thread.Sleep(1000);
                                    }
                                }

                                break;
                            }

                        #endregion

                        #region [ MVState.NoProgress]
                        // Records status 24 for OOS output and 8 otherwise; both then take the
                        // common error path.
                        case MVState.NoProgress:
                            Log.Error($"MVTaskExecuter->Run: MV started but no progress! error occurred!. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                            if (MVDefinition.MVOutputType == (int)AppConstants.MVOutputState.OOS)//OOS case
                            {
                                MVTaskStatusCode = 24;
                            }
                            else
                            {
                                MVTaskStatusCode = 8;//Progress = 0
                            }
                            _MVStateMachine = AppConstants.MVStateMachine.MVProgressingFail;
                            SetTaskErrorActions();
                            SetThreadExitEvent();
                            break;

                        #endregion

                        #region [ MVState.Started_CommErrorOccurred]
                        case MVState.Started_CommErrorOccurred:
                            Log.Error($"MVTaskExecuter->Run: MV started but communication error occurred while reading algorithm progress!. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                            MVTaskStatusCode = 25;
                            SetTaskErrorActions();
                            SetThreadExitEvent();
                            break;

                        #endregion

                        #region [ MVState.Passed]
                        // Passed stores everything: database records, then the external report,
                        // then the completion actions. SaveReport serializes the _Report that
                        // UpdateDatabase built, so the two must stay in this order.
                        case MVState.Passed:
                            Log.Debug($"MVTaskExecuter->Run: MV successfully completed, result = PASS. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                            MVTaskStatusCode = 1;
                            _MVStateMachine = AppConstants.MVStateMachine.MVDoneNoError;

                            UpdateDatabase();
                            SaveReport();
                            SetMVCompetedActions();
                            break;

                        #endregion

                        #region [ MVState.Failed]
                        // Online failed runs are stored and reported like passes; offline failed
                        // runs store only the scheduler history row.
                        case MVState.Failed:
                            Log.Debug($"MVTaskExecuter->Run: MV successfully completed, result = FAILED. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                            MVTaskStatusCode = 2;
                            _MVStateMachine = AppConstants.MVStateMachine.MVDoneResultFail;
                            if (IsOnlineMV)
                            {
                                UpdateDatabase();
                                SaveReport();
                            }
                            else
                            {
                                UpdateTaskStatus();
                            }
                            SetMVCompetedActions();
                            break;

                        #endregion

                        #region [ MVState.ManualAbort]
                        case MVState.ManualAbort:
                            Log.Debug($"MVTaskExecuter->Run: MV manually aborted. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                            MVTaskStatusCode = 3;
                            _MVStateMachine = AppConstants.MVStateMachine.MVDoneManualAbort;

                            if ((Device.Identity.DeviceTypeCode == AppConstants.OCD20mADeviceTypeCode) ||
                                (Device.Identity.DeviceTypeCode == AppConstants.TUFSwirlDeviceTypeCode) ||
                                (Device.Identity.DeviceTypeCode == AppConstants.Analog5700TripleVariableDeviceTypeCode) ||
                                (Device.Identity.DeviceTypeCode == AppConstants.Analog4200TripleVariableDeviceTypeCode) ||
                                (Device.Identity.DeviceTypeCode == AppConstants.JakartaConfigurationDeviceTypeCode))
                            {
                                // for 5.7 & 4.2, save final status of MV Data Record.
                                UpdateDatabase();
                                //Report is not generated for manual aborted MV run.
                            }
                            else
                            {
                                UpdateTaskStatus();//only task status saved in database
                            }
                            SetMVCompetedActions();
                            break;

                        #endregion

                        #region [ MVState.DeviceAbort]
                        // Device aborts store data only for online MV and never launch the report
                        // generator. GetMVResultMsg adds the abort reason text because the status
                        // is 4.
                        case MVState.DeviceAbort:
                            Log.Debug($"MVTaskExecuter->Run: MV aborted by device. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                            MVTaskStatusCode = 4;
                            _MVStateMachine = AppConstants.MVStateMachine.MVDoneDeviceAbort;
                            if (IsOnlineMV)
                            {
                                UpdateDatabase();
                            }
                            else
                            {
                                UpdateTaskStatus();
                            }
                            SetMVCompetedActions();
                            break;

                        #endregion

                        #region [ MVState.CommError]
                        // Reached from Started after 8 minutes of failed reads, or from
                        // GetMVResultStatus when its status read fails; records status 21.
                        case MVState.CommError:
                            Log.Error($"MVTaskExecuter->Run: Communication error occurred!. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                            MVTaskStatusCode = 21;
                            SetTaskErrorActions();
                            SetThreadExitEvent();
                            break;
                        #endregion

                        #region  [  Default Case  ]

                        // States without a case, such as Completed, wait 100 ms and loop again.
                        default:
                            Thread.Sleep(100);
                            break;
                        # endregion

                    }
                }
            }
            catch (Exception ex)
            {
                // MVDefinition may still be null when the exception comes early, so the log uses
                // null-conditional access.
                Log.Error($"MVTaskExecuter->Run: Exception occurred in performing MeterVerification. AMSTag - {MVDefinition?.Name}, Schedule Time - {MVDefinition?.Trigger?.LastTriggerTime}, Exception - {ex}");
                SetThreadExitEvent();
            }
            finally
            {
                Log.Debug("MVTaskExecuter->Run: Worker thread terminating!");
            }
        }

        /// <summary>
        /// Final steps for every finished result. _Stop is set first, so the restore write in
        /// ResetDiagnosticTargetModeToOOS gets no comm-error retries. The order is restore, final
        /// status update, audit, mail, run-once disable, disconnect, then SetThreadExitEvent. That
        /// last call disposes, so anything added after it would run on a disposed executer.
        /// </summary>
        private void SetMVCompetedActions()
        {
            _Stop = true;

            if (IsFFDevice())
            {
                ResetDiagnosticTargetModeToOOS();
            }

            string message = GetMVResultMsg();
            MVStatusUpdate(MVDefinition, message, -1, MVTaskStatusCode);
            _AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "82A7A795-91C7-11d5-A5B6-006008AF8E7D",
                    message);
            Log.Debug($"MVTaskExecuter->SetMVCompetedActions: AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, Result - {message}");

            // Mail goes out with the final status code already set and before the connection is
            // closed.
            SendMail();

            // Scheduler type 'Run Once', uncheck the checkbox
            if (MVDefinition.Trigger is TriggerSettingsDaily)
            {
                TriggerSettingsDaily trigger = MVDefinition.Trigger as TriggerSettingsDaily;
                // Interval -1 marks a run-once daily trigger. It is disabled only here, after the
                // database step, so CreateMVReport still saw the trigger enabled and stored its
                // next time.
                if (trigger.Interval == -1)
                {
                    Log.Debug($"MVTaskExecuter->SetMVCompetedActions: Setting run once enable = false. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
                    trigger.Enabled = false;
                }
            }

            Log.Debug($"MVTaskExecuter->SetMVCompetedActions: Disconnecting OPC server and its connections. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
            Service.Disconnect(ConnnectionID);
            Log.Debug("MVTaskExecuter->SetMVCompetedActions: Disconnections done!");
            SetThreadExitEvent();
        }

        /// <summary>
        /// Reads abort code, abort state and the two stiffness flags and turns them into a state,
        /// with later rules overriding earlier ones. Code 0 with state 1 is InProgress. Code 0 with
        /// state 16, or 15 on the 4200 type, is Passed or Failed by stiffness. Code 1 is
        /// ManualAbort, any other positive code is DeviceAbort, and everything else stays Idle. A
        /// failed read returns CommError. It also sets _AbortCode and _AbortState for the history
        /// row and messages.
        /// </summary>
        private MVState GetMVResultStatus()
        {
            MVState mvState = MVState.Idle;

            // List of items to be read for polling meter verification state
            ItemCollection items = new ItemCollection();
            if ((Device.Identity.DeviceTypeCode == AppConstants.OCD20mADeviceTypeCode) ||
                (Device.Identity.DeviceTypeCode == AppConstants.TUFSwirlDeviceTypeCode) ||
                (Device.Identity.DeviceTypeCode == AppConstants.Analog5700TripleVariableDeviceTypeCode) ||
                (Device.Identity.DeviceTypeCode == AppConstants.Analog4200TripleVariableDeviceTypeCode) ||
                (Device.Identity.DeviceTypeCode == AppConstants.JakartaConfigurationDeviceTypeCode))
            {
                int lastRunIndex = 0;
                int readCount = 0;
                // For the five datalog type codes the last run index is read twice, 3 seconds
                // apart, and only the second value is kept, so this call takes at least 6 seconds.
                // ReadValue reads directly, outside the retrying wrappers. The kept index goes to
                // _SyncLiveData for four types and through SetDataLogIndex for the Jakarta type,
                // before the status items are read.
                do
                {
                    lastRunIndex = Device.ReadValue<UInt16>("LastMVRunIndexNumber");//Last MV Index
                    Thread.Sleep(3000);
                    readCount++;
                } while (readCount < 2);

                if ((Device.Identity.DeviceTypeCode == AppConstants.OCD20mADeviceTypeCode) ||
                    (Device.Identity.DeviceTypeCode == AppConstants.TUFSwirlDeviceTypeCode) ||
                    (Device.Identity.DeviceTypeCode == AppConstants.Analog5700TripleVariableDeviceTypeCode) ||
                    (Device.Identity.DeviceTypeCode == AppConstants.Analog4200TripleVariableDeviceTypeCode))
                {
                    _SyncLiveData.SetDataLogIndexModbus(lastRunIndex);
                }
                else
                {
                    SetDataLogIndex(lastRunIndex);
                }
                // These types read the abort code from the datalog item, while others use
                // AbortCode; StateAtAbort and both stiffness items are read for all.
                items.Add(new Item("FCFVDatalog_AbortCode"));
            }
            else
            {
                items.Add(new Item("AbortCode"));
            }

            items.Add(new Item("StateAtAbort"));
            items.Add(new Item("StiffnessOutOfLimitsLPO"));
            items.Add(new Item("StiffnessOutOfLimitsRPO"));
            // Values received after read operation
            ItemValueResultCollection itemValueResultCollection = null;
            DiagnosticInfoCollection diagnosticInfoCollection = null;

            // Read data from the device
            StatusCode statusCode = MsgRead(new OperationContext(), items, out itemValueResultCollection,
                out diagnosticInfoCollection);
            // MsgRead reports good if any one item is good, so a partly failed read still
            // continues to the conversions below.
            if (!StatusCode.IsGood(statusCode))
            {
                Log.Error($"MVTaskExecuter->GetMVResultStatus: AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, State - Failed to read MV Status Items");
                return MVState.CommError;
            }

            if ((Device.Identity.DeviceTypeCode == AppConstants.OCD20mADeviceTypeCode) ||
                (Device.Identity.DeviceTypeCode == AppConstants.TUFSwirlDeviceTypeCode) ||
                (Device.Identity.DeviceTypeCode == AppConstants.Analog5700TripleVariableDeviceTypeCode) ||
                (Device.Identity.DeviceTypeCode == AppConstants.Analog4200TripleVariableDeviceTypeCode) ||
                (Device.Identity.DeviceTypeCode == AppConstants.JakartaConfigurationDeviceTypeCode))
            {
                _AbortCode = Convert.ToInt16(itemValueResultCollection["FCFVDatalog_AbortCode"].Value);
            }
            else
            {
                _AbortCode = Convert.ToInt16(itemValueResultCollection["AbortCode"].Value);
            }
            _AbortState = Convert.ToInt16(itemValueResultCollection["StateAtAbort"].Value);
            var limitsOutOfLpo = Convert.ToInt16(itemValueResultCollection["StiffnessOutOfLimitsLPO"].Value);
            var limitsOutOfRpo = Convert.ToInt16(itemValueResultCollection["StiffnessOutOfLimitsRPO"].Value);
            // Examples: code 0 with state 1 gives InProgress. Code 0 with state 16, LPO 0 and RPO
            // 2 gives Failed. Code 1 gives ManualAbort whatever the state, and code 3 gives
            // DeviceAbort. A negative code, or code 0 with any other state, stays Idle.
            if (_AbortCode == 0 && _AbortState == 1)
            {
                mvState = MVState.InProgress;
                Log.Debug($"MVTaskExecuter->GetMVResultStatus: AMSTage = {MVDefinition.Name}, _AbortCode = {_AbortCode}, _AbortState = {_AbortState}, MVState = {mvState}");
            }

            // From Device TD: Aborted flag does not get assigned until progress moves from 1 to 0. 
            // Hence AbortStatus read before progress becomes 0 differs from the report.
            // Hence moved the 0,15 AbortCode before 0,16 abortcode - 0,16 should be the very last 
            bool code0alert15 =  (Identity.DeviceTypeCode == AppConstants.Analog4200TripleVariableDeviceTypeCode
                                  && _AbortCode == 0 && _AbortState == 15);

            if ((_AbortCode == 0 && _AbortState == 16) || code0alert15 )
            {
                // The five datalog types fail when the two flags sum above zero; other types pass
                // only when both flags are 0. The two tests agree whenever the flags are
                // non-negative.
                if ((Device.Identity.DeviceTypeCode == AppConstants.OCD20mADeviceTypeCode) ||
                    (Device.Identity.DeviceTypeCode == AppConstants.TUFSwirlDeviceTypeCode) ||
                    (Device.Identity.DeviceTypeCode == AppConstants.Analog5700TripleVariableDeviceTypeCode) ||
                    (Device.Identity.DeviceTypeCode == AppConstants.Analog4200TripleVariableDeviceTypeCode) ||
                    (Device.Identity.DeviceTypeCode == AppConstants.JakartaConfigurationDeviceTypeCode))
                {
                    //For MVS, Passed, Failed status calculated by other parameter

                    if (limitsOutOfLpo + limitsOutOfRpo > 0)
                    {
                        mvState = MVState.Failed;
                        Log.Debug($"MVTaskExecuter->GetMVResultStatus: AMSTage = {MVDefinition.Name}, _AbortCode = {_AbortCode}, _AbortState = {_AbortState}, MVState = {mvState}");
                    }
                    else
                    {
                        mvState = MVState.Passed;
                        Log.Debug($"MVTaskExecuter->GetMVResultStatus: AMSTage = {MVDefinition.Name}, _AbortCode = {_AbortCode}, _AbortState = {_AbortState}, MVState = {mvState}");
                    }
                }
                else
                {
                    //For FMT, FMR, Passed, Failed status calculated by stiffness out of limit parameters
                    if ((limitsOutOfLpo == 0) && (limitsOutOfRpo == 0))
                    {
                        mvState = MVState.Passed;
                        Log.Debug($"MVTaskExecuter->GetMVResultStatus: AMSTage = {MVDefinition.Name}, _AbortCode = {_AbortCode}, _AbortState = {_AbortState}, MVState = {mvState}");
                    }
                    else
                    {
                        mvState = MVState.Failed;
                        Log.Debug($"MVTaskExecuter->GetMVResultStatus: AMSTage = {MVDefinition.Name}, _AbortCode = {_AbortCode}, _AbortState = {_AbortState}, MVState = {mvState}");
                    }
                }
            }
            if (_AbortCode == 1)
            {
                mvState = MVState.ManualAbort;
                Log.Debug($"MVTaskExecuter->GetMVResultStatus: AMSTage = {MVDefinition.Name}, _AbortCode = {_AbortCode}, _AbortState = {_AbortState}, MVState = {mvState}");
            }
            if (_AbortCode > 0 && _AbortCode != 1)
            {
                mvState = MVState.DeviceAbort;
                Log.Debug($"MVTaskExecuter->GetMVResultStatus: AMSTage = {MVDefinition.Name}, _AbortCode = {_AbortCode}, _AbortState = {_AbortState}, MVState = {mvState}");
            }
            return mvState;
        }


        #region [ Private Method ]

        // Read the run number from attached core
        private int ReadRunCounter()
        {
            // Returns the run number from FCFVDatalog_RunNumber for online MV, or from
            // FCFValidationCounter otherwise, and 0 when the value is null. For online MV it first
            // sets the data log index. The five datalog types read LastMVRunIndexNumber and write
            // it back, Jakarta through FCFVDatalog_Index and the others through the Modbus item.
            // Other devices write index 0. It returns 0 early when that index read fails.
            object itemvalue = null;
            StatusCode statusCode = StatusCode.Bad;

            if (IsOnlineMV)
            {
                var status = StatusCode.Bad;
                if ((Device.Identity.DeviceTypeCode == AppConstants.OCD20mADeviceTypeCode) ||
                    (Device.Identity.DeviceTypeCode == AppConstants.TUFSwirlDeviceTypeCode) ||
                    (Device.Identity.DeviceTypeCode == AppConstants.Analog5700TripleVariableDeviceTypeCode) ||
                    (Device.Identity.DeviceTypeCode == AppConstants.Analog4200TripleVariableDeviceTypeCode) ||
                    (Device.Identity.DeviceTypeCode == AppConstants.JakartaConfigurationDeviceTypeCode))
                {
                    statusCode = MsgRead("LastMVRunIndexNumber", out itemvalue);//Last MV Index

                    if (itemvalue == null || !StatusCode.IsGood(statusCode))
                    {
                        Log.Error("MVTaskExecuter->ReadRunCounter: Failed to Read AlgorithmProgress!!");
                        return 0;
                    }
                    int run = Convert.ToInt16(itemvalue);
                    if (Device.Identity.DeviceTypeCode == AppConstants.JakartaConfigurationDeviceTypeCode)
                    {
                        status = SetDataLogIndex(run);
                    }
                    else
                    {
                        status = SetDataLogIndexModbus(run);
                    }
                }
                else
                {
                    status = SetDataLogIndex(0);
                }

                Log.Info($"ReadRunCounter()-> FCFVDatalog_Index Setting Status: {status}");
            }

            // The read status is not checked here; only a null value yields 0.
            statusCode = MsgRead(IsOnlineMV ? "FCFVDatalog_RunNumber" : "FCFValidationCounter", out itemvalue);
            if (itemvalue == null)
            {
                Log.Error(
                    "MVTaskExecuter->ReadRunCounter: Failed to read FCFVDatalog_RunNumber OR FCFValidationCounter");
                return 0;
            }

            return Convert.ToInt16(itemvalue);
        }


        /// <summary>
        ///     This API gets called when MeterVerification Task Status Changes. It updates all the clients on the status change of
        ///     MeterVerification task as well as Logs this status info
        /// </summary>
        /// <param name="mvTaskDef"> Meter Verification Task Definition Body </param>
        /// <param name="message">Current Message </param>
        /// <param name="progress">Current Progress indicator </param>
        /// <param name="status"> Current Status Code of the Task </param>
        public void MVStatusUpdate(MeterVerificationTaskDefinition mvTaskDef, string message, int progress, int status)
        {
            // Passes a clone of the definition rather than MVDefinition itself, and keeps the
            // update object in CallBackMVStatus.
            MeterVerificationTaskDefinition mvTaskDefCloned = (MeterVerificationTaskDefinition)mvTaskDef.Clone();
            CallbackMVStatusUpdate mvStatusUpdate = new CallbackMVStatusUpdate(mvTaskDefCloned, message, progress, status);
            CallBackMVStatus = mvStatusUpdate;
            Service.MVStatusUpdate(CallBackMVStatus);
        }

        /// <summary>
        ///     This method writes FCFValidationLogIndex. This index determines from which record MV should start.
        ///     By Default it is zero, which informs device to start from the most recent (0) - 1 = 49th record.
        /// </summary>
        public StatusCode SetDataLogIndex(int index)
        {
            // Comm errors are retried inside MsgWrite. A thrown exception is logged and turned
            // into StatusCode.Bad.
            Log.Debug($"MVTaskExecuter->SetDataLogIndex: Index = {index}");
            StatusCode statusCode = StatusCode.Good;
            try
            {
                //Write MV data history index address
                statusCode = MsgWrite("FCFVDatalog_Index", index);
            }
            catch (Exception ex)
            {
                Log.Error($"MVTaskExecuter->SetDataLogIndex: Exception occurred. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, State - Unable to SetDataLogIndex - {ex}");
                statusCode = StatusCode.Bad;
            }
            return statusCode;
        }

        public StatusCode SetDataLogIndexModbus(int index)
        {
            // Modbus counterpart of SetDataLogIndex that writes FCFVDatalog_Index_Modbus.
            // ReadRunCounter uses it for four of the five datalog type codes and uses
            // SetDataLogIndex for the Jakarta type.
            Log.Debug($"MVTaskExecuter->SetDataLogIndexModbus: Index = {index}");
            StatusCode statusCode = StatusCode.Good;
            try
            {
                //Write MV data history index address
                statusCode = MsgWrite("FCFVDatalog_Index_Modbus", index);
            }
            catch (Exception ex)
            {
                Log.Error($"MVTaskExecuter->SetDataLogIndexModbus: Exception occurred. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, State - Unable to SetDataLogIndexModbus - {ex}");
            }
            return statusCode;
        }

        /// <summary>
        /// Builds the report, adds test info, device info and MV data keyed by its ID, adds the
        /// history row, then adds the report and saves. Any exception ends in an audit entry and a
        /// false return, which the callers do not check. For offline MV, UpdateTaskStatus saves
        /// part-way through, so the history and data can be committed before the report row.
        /// </summary>
        private bool UpdateDatabase()
        {
            Log.Debug($"MVTaskExecuter->UpdateDatabase: Saving data into DB. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
            MVStatusUpdate(MVDefinition, Service.ResourceProvider.GetString("savingMVData"), -1, 0);
            try
            {
                // Must come first, because every Add step below reads _Report.ID.
                _Report = CreateMVReport();
                AddTestInfoToDB();
                AddDeviceInfoToDB();
                AddMVDataToDB();
                UpdateTaskStatus();
                
                // The report is added only after AddMVDataToDB, whose change check looks up the
                // latest earlier report.
                MeterVerificationContext.AddReport(_Report);
                MeterVerificationContext.Save();
                Log.Debug($"MVTaskExecuter->UpdateDatabase: Data successfully saved to DB. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
            }
            catch (Exception ex)
            {
                Log.Error(
                    $"MVTaskExecuter->UpdateDatabase: AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, State - Failed to save database data {ex}");
                string message = Service.ResourceProvider.GetString("DataFailedToSaveDB");
                _AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D",
                    "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", message);
                return false;
            }
            Log.Debug("MVTaskExecuter->UpdateDatabase: DB operation done.");
            return true;
        }

        private void AddTestInfoToDB()
        {
            MeterVerificationContext.AddTestInfo(GetTestInfo());
        }

        private void AddDeviceInfoToDB()
        {
            MeterVerificationContext.AddDeviceInfo(GetDeviceInfo());
        }

        /// <summary>
        /// Adds one scheduler history row. TaskStatusCode is the current MVTaskStatusCode.
        /// ReasonCode is _AbortCode only when that code equals MVStatus.MVAborted, and 0 otherwise.
        /// The row is saved at once for offline MV or after a task error. For online MV without an
        /// error, the save is left to UpdateDatabase, which calls this method before its own Save.
        /// </summary>
        private void UpdateTaskStatus()
        {
            MVSchedulerHistory schedulerMVHistory = new MVSchedulerHistory();
            if (MVDefinition != null)
            {
                schedulerMVHistory.AMSTag = MVDefinition.Name;
                // A run that stored a report gets its report's time: 005 finds the report by it.
                schedulerMVHistory.TaskRunTime = _Report != null ? _Report.DateTime : MVDefinition.Trigger.LastTriggerTime;
                schedulerMVHistory.TaskID = MVDefinition.ID;
                schedulerMVHistory.TaskStatusCode = MVTaskStatusCode;
                schedulerMVHistory.TaskGroupName = MVDefinition.GroupName;
                if (schedulerMVHistory.TaskStatusCode == (int) AppConstants.MVStatus.MVAborted)
                {
                    schedulerMVHistory.ReasonCode = _AbortCode;
                }
                else
                {
                    schedulerMVHistory.ReasonCode = 0;
                }
            }

            MeterVerificationContext.AddMVSchedulerTaskStatusInfo(schedulerMVHistory);
            // Example: an online Passed run reaches here from UpdateDatabase with IsTaskError
            // false and defers the save. An online run ending in CommError has IsTaskError set, so
            // its row is saved here.
            if (!IsOnlineMV || IsTaskError)
            {
                MeterVerificationContext.Save();
                IsTaskError = false;
            }
            schedulerMVHistory = null;
        }

        /// <summary>
        ///     This method must be called in case where some error condition occurs in which case Task report should contain it.
        ///     It also performs post task activities such as disconnect
        /// </summary>
        public void SetTaskErrorActions()
        {
            Log.Debug($"MVTaskExecuter->SetTaskErrorActions: AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, State - {MVTaskStatusCode}, Message - {TaskResultCodes.GetResult(MVTaskStatusCode)}");
            // Set before UpdateTaskStatus runs so the history row is saved immediately.
            IsTaskError = true;
            string message = TaskResultCodes.GetResult(MVTaskStatusCode);
            // TaskResultCodes gives a resource key for the status, and ResourceProvider turns it
            // into the localized message.
            MVStatusUpdate(MVDefinition, Service.ResourceProvider.GetString(message), -1, MVTaskStatusCode);

            UpdateTaskStatus();

            SendMail();

            // Scheduler type 'Run Once', uncheck the checkbox
            if (MVDefinition.Trigger is TriggerSettingsDaily)
            {
                TriggerSettingsDaily trigger = MVDefinition.Trigger as TriggerSettingsDaily;
                if (trigger.Interval == -1)
                {
                    trigger.Enabled = false;
                }
            }
            // Disconnects but does not dispose; every caller follows with SetThreadExitEvent. The
            // ID is still empty when the connection never succeeded.
            Service.Disconnect(ConnnectionID);
        }

        /// <summary>
        /// Fills the localized mail template with tag, device type, revision, test name, note, last
        /// trigger time and the result text, then hands it to the service with the status code.
        /// Missing test info gives empty strings for name and note.
        /// </summary>
        private void SendMail()
        {
            Log.Debug($"MVTaskExecuter->SendMail: AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
            string measType = (MVDefinition.MeterVerificationTestInfo == null) ? "" : MVDefinition.MeterVerificationTestInfo.TestName;
            string testNote = (MVDefinition.MeterVerificationTestInfo == null) ? "" : MVDefinition.MeterVerificationTestInfo.TestNote;
            string message = string.Format(Service.ResourceProvider.GetString("MVEmailReportDeviceInfoMsg"),
                 MVDefinition.AMSDeviceInfo.AMSTag,
                 MVDefinition.AMSDeviceInfo.DevType,
                 MVDefinition.AMSDeviceInfo.DevRev,
                 measType,
                 testNote,
                 MVDefinition.Trigger.LastTriggerTime.ToString(),
                 GetMVResultMsg());
            Service.SendMail(MVDefinition, MVTaskStatusCode, message, false);
            Log.Debug("MVTaskExecuter->SendMail: Action completed. Email shall send asyn thread.");
        }

        /// <summary>
        /// Returns the localized result text for the current status. For status 4 the text is
        /// replaced by the aborted template, filled with the abort label, reason label, reason
        /// text, recommendation label and recommendation text looked up from _AbortCode; for
        /// example, code 5 looks up the item whose value is "5". The 4200 type uses its own
        /// enumerations.
        /// </summary>
        private string GetMVResultMsg()
        {
            string resultText = TaskResultCodes.GetResult(MVTaskStatusCode);
            resultText = Service.ResourceProvider.GetString(resultText);
            if (MVTaskStatusCode == 4)
            {
                string reasonLabel;
                string recommendationLabel;
                if (Device.Identity.DeviceTypeCode == AppConstants.Analog4200TripleVariableDeviceTypeCode)
                {
                    reasonLabel = GetEnumStringForCode("4200AbortCodeMessages", _AbortCode.ToString());
                    recommendationLabel = GetEnumStringForCode("4200AbortCodeCorrectionMessages", _AbortCode.ToString());
                }
                else
                {
                    reasonLabel = GetEnumStringForCode("AbortCodeMessage", _AbortCode.ToString());
                    recommendationLabel = GetEnumStringForCode("AbortCodeCorrectionMessage", _AbortCode.ToString());
                }
                resultText = string.Format(Service.ResourceProvider.GetString("Scheduler_Aborted_Msg"),
                    Service.ResourceProvider.GetString("Abort_Text"),
                    Service.ResourceProvider.GetString("Reason"),
                    reasonLabel,
                    Service.ResourceProvider.GetString("Recommendation_Label"),
                    recommendationLabel);
            }
            return resultText;
        }

        /// <summary>
        /// Looks up a label in the device's FDA enumeration by its value string and localizes it.
        /// It returns an empty string when the device has no FDA configuration or the enumeration
        /// is missing, and the localized "unknown" when the value has no item.
        /// </summary>
        public string GetEnumStringForCode(string enumname, string code)
        {
            string retText = "";
            if (Device.FDADeviceConfiguration != null)
            {
                EnumerationDefinition enumerationDefinition =
                    Device.FDADeviceConfiguration.GetEnumeration(enumname);
                if (enumerationDefinition != null)
                {
                    EnumItemDefinition itemDefinition =
                        enumerationDefinition.GetItemMatchingValue(code);
                    if (itemDefinition != null)
                    {
                        retText = Service.ResourceProvider.GetString(itemDefinition.Label);
                    }
                    else
                    {
                        retText = Service.ResourceProvider.GetString("unknown");
                    }
                }
            }
            return retText;
        }

        /// <summary>
        /// Fills the test info for the report. Customer fields come from the task, or from global
        /// settings when the task has none or all six fields are empty. Test name, note and output
        /// type follow. On an exception it returns the partly filled object, which AddTestInfoToDB
        /// still adds.
        /// </summary>
        private MVTestInfo GetTestInfo()
        {
            MVTestInfo mvTestInfo = new MVTestInfo();
            try
            {
                // Reads _Report.ID, so CreateMVReport must have run; a null report throws here and
                // lands in the catch below.
                mvTestInfo.ReportID = _Report.ID;
                bool isTaskCustomerInfoNull = true;
                MeterVerificationCustomerInfo taskCustomerInfo = Service.GetUpdatedCustomerInfoForTask(MVDefinition);
                if (taskCustomerInfo != null)
                {
                    isTaskCustomerInfoNull = false;
                    mvTestInfo.InstrumentOwner = taskCustomerInfo.InstrumentOwner;
                    mvTestInfo.Company = taskCustomerInfo.CompanyName;
                    mvTestInfo.Telephone = taskCustomerInfo.ContactNumber;
                    mvTestInfo.TestedBy = taskCustomerInfo.ContactName;
                    mvTestInfo.Location = taskCustomerInfo.Location;
                    mvTestInfo.AppService = taskCustomerInfo.ApplicationService;
                    // IsNullOrEmpty is used here, so whitespace-only fields count as filled and
                    // keep the task's customer info.
                    if (String.IsNullOrEmpty(Convert.ToString(mvTestInfo.InstrumentOwner)) &&
                        String.IsNullOrEmpty(Convert.ToString(mvTestInfo.Company)) &&
                        String.IsNullOrEmpty(Convert.ToString(mvTestInfo.Telephone)) &&
                        String.IsNullOrEmpty(Convert.ToString(mvTestInfo.TestedBy)) &&
                        String.IsNullOrEmpty(mvTestInfo.Location) &&
                        String.IsNullOrEmpty(mvTestInfo.AppService))
                    {
                        isTaskCustomerInfoNull = true;
                    }
                }
                else
                {
                    if (String.IsNullOrWhiteSpace(Convert.ToString(mvTestInfo.InstrumentOwner)) &&
                        String.IsNullOrWhiteSpace(Convert.ToString(mvTestInfo.Company)) &&
                        String.IsNullOrWhiteSpace(Convert.ToString(mvTestInfo.Telephone)) &&
                        String.IsNullOrWhiteSpace(Convert.ToString(mvTestInfo.TestedBy)) &&
                        String.IsNullOrWhiteSpace(mvTestInfo.Location) &&
                        String.IsNullOrWhiteSpace(mvTestInfo.AppService))
                    {
                        isTaskCustomerInfoNull = true;
                    }
                    else
                    {
                        isTaskCustomerInfoNull = true;
                    }
                }
                // Save Global Settings Customer Info to Report Customer Info 
                if (isTaskCustomerInfoNull)
                {
                    // Global values are copied only when the settings and their customer info both
                    // exist; otherwise the fields keep whatever was set from the task.
                    GlobalSettingsDefinition globalSettingsInfo = Service.GetGlobalSettingsDefinition();
                    if (globalSettingsInfo != null && globalSettingsInfo.MeterVerificationCustomerInfo != null)
                    {
                        mvTestInfo.InstrumentOwner = globalSettingsInfo.MeterVerificationCustomerInfo.InstrumentOwner;
                        mvTestInfo.Company = globalSettingsInfo.MeterVerificationCustomerInfo.CompanyName;
                        mvTestInfo.Telephone = globalSettingsInfo.MeterVerificationCustomerInfo.ContactNumber;
                        mvTestInfo.TestedBy = globalSettingsInfo.MeterVerificationCustomerInfo.ContactName;
                        mvTestInfo.Location = globalSettingsInfo.MeterVerificationCustomerInfo.Location;
                        mvTestInfo.AppService = globalSettingsInfo.MeterVerificationCustomerInfo.ApplicationService;
                    }
                }
                if (MVDefinition.MeterVerificationTestInfo != null)
                {
                    mvTestInfo.TestName = MVDefinition.MeterVerificationTestInfo.TestName;
                    mvTestInfo.Note = MVDefinition.MeterVerificationTestInfo.TestNote;
                }
                mvTestInfo.MVDeviceOutput = MVDefinition.MVOutputType;
                return mvTestInfo;
            }
            catch (Exception err)
            {
                Log.Error($"MVTaskExecuter->AddTestInfo: Exception occurred. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, State - Database failed to save AddTestInfo {err}");
                return mvTestInfo;
            }
        }

        /// <summary>
        /// Copies identity fields into the device info row. LongTag and Tag are set only when they
        /// are not blank. On an exception it returns the partly filled object.
        /// </summary>
        private MVDeviceInfo GetDeviceInfo()
        {
            MVDeviceInfo mvDeviceInfo = new MVDeviceInfo();
            try
            {

                AMSDeviceIdentity identity = Device.Identity as AMSDeviceIdentity;

                // Like GetTestInfo, this needs _Report from CreateMVReport.
                mvDeviceInfo.ReportID = _Report.ID;
                mvDeviceInfo.TransmitterRevision = identity.SoftwareRevision;
                mvDeviceInfo.TransmitterModel = identity.DeviceName;
                mvDeviceInfo.Protocol = identity.DeviceType;
                mvDeviceInfo.Manufacturer = identity.VendorName;
                mvDeviceInfo.TransmitterSerialNumber = identity.TransmitterSerialNumber;
                mvDeviceInfo.SensorModel = identity.SensorModel;

                if (!String.IsNullOrWhiteSpace(identity.LongTag))
                {
                    mvDeviceInfo.LongTag = identity.LongTag;
                }

                // Fix to update the TAG in FF database
                if (IsFFDevice() && identity.SoftwareRevision < 7 && identity.DeviceTypeCode != AppConstants.JakartaConfigurationDeviceTypeCode)
                {
                    // Replaces DeviceTag on the shared identity object, so later readers such as
                    // GetOrCreateFolderPath see the tag returned by the service.
                    identity.DeviceTag = Service.GetUpdatedTagForFFDevice(MVDefinition);
                }
                if (!String.IsNullOrWhiteSpace(identity.DeviceTag))
                {
                    mvDeviceInfo.Tag = identity.DeviceTag;
                }
                return mvDeviceInfo;
            }
            catch (Exception err)
            {
                Log.Error($"MVTaskExecuter->AddDeviceInfo: Exception occurred. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, State - Database failed to save AddDeviceInfo - {err}");
                return mvDeviceInfo;
            }
        }

        /// <summary>
        ///     Collect data from device and writes into Meter Verification Database
        /// </summary>
        /// <param name="itemName"> Input MV data Key name </param>
        /// <param name="value"> Value to be stored </param>
        private void AddDataItem(string itemName, object value)
        {
            // Values are written with the en-US culture held in Info, so 1.5 is stored as "1.5"
            // whatever the machine culture; null is stored as null. An exception is logged and
            // only that item is lost.
            try
            {
                MVData data = new MVData();
                data.Name = itemName;
                data.Value = (value == null) ? null : Convert.ToString(value, Info);
                data.ReportID = _Report.ID;
                MeterVerificationContext.AddMVData(data);
            }
            catch (Exception err)
            {
                Log.Error($"MVTaskExecuter->AddDataItem: Exception occurred. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, State - Database failed to save AddDataItem - {err}");
            }
        }

        /// <summary>
        /// Builds the report header: device and sensor IDs, a new GUID, the local time cut to whole
        /// seconds, the scheduled source, AMS tag, offline flag, the next trigger time when the
        /// trigger is enabled, group name and report format. The format comes from
        /// SaveReportSettings.ReportType: empty gives 0, "2" gives 2, and a non-numeric value makes
        /// the method return null. Other exceptions are logged and the partly filled report is
        /// returned.
        /// </summary>
        private MVReport CreateMVReport()
        {
            MVReport report = new MVReport();
            try
            {

                AMSDeviceIdentity identity = Device.Identity as AMSDeviceIdentity;

                report.CPHartUniqueID = Device.Identity.DeviceID;
                report.SensorSerialNumber = identity.SensorSerialNumber;
                report.Result = false;
                report.ID = Guid.NewGuid().ToString();
                // Rebuilt from its parts to drop fractions of a second; UpdateTaskStatus copies
                // this time into the history row.
                report.DateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                    DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                report.SourceType = (int)AppConstants.Meter_Verification_Source.MVScheduled;
                report.AMSTag = identity.AMSTag;
                report.IsOffline = IsOnlineMV ? false : true;
                if (MVDefinition.Trigger.Enabled)
                {
                    report.NextScheduledTime = MVDefinition.Trigger.TriggerTime;
                }
                else
                {
                    report.NextScheduledTime = null;
                }
                report.TaskGroupName = MVDefinition.GroupName;

                // Get Report Format
                string tempReportType = SaveReportSettings.ReportType;
                int reportType = 0;
                if (!string.IsNullOrEmpty(tempReportType) && !int.TryParse(tempReportType, out reportType))
                {
                    return null;
                }
                report.ReportFormat = reportType;

                Log.Debug($"MVTaskExecuter->CreateMVReport: AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, CPHartUniqueID = {report.CPHartUniqueID}, SensorSerialNumber = {report.SensorSerialNumber}");
            }
            catch (Exception err)
            {
                Log.Error($"MVTaskExecuter->CreateMVReport: Exception occurred. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, State - Database failed to save CreateMVReport - {err}");
            }

            return report;
        }

        /// <summary>
        /// Stores the MV data in two guarded parts. The first reads MVScreenVars, adds fixed
        /// identity items and checks for changes against the previous report. The second adds
        /// history data, result, run number and device details. An exception in one part is logged
        /// and does not stop the other. FF devices finish with a data set sync using the report,
        /// and the method always returns true.
        /// </summary>
        private bool AddMVDataToDB()
        {
            Log.Debug("MVTaskExecuter->CollectMVData >>>");
            ItemCollection items;
            try
            {
                //Collect all online MV data items to save it in DB
                items = Device.GetItemCollectionFromGroup("MVScreenVars");

                ItemValueResultCollection itemValueResultCollection;
                DiagnosticInfoCollection diagnosticInfoCollection;

                // These identity values are stored even if the screen read below fails.
                AddDataItem("DeviceTypeCode", Identity.DeviceTypeCode.ToString());
                AddDataItem("Transmitter Revision", Identity.SoftwareRevision.ToString());
                AddDataItem("MVCalType", (int)AppConstants.MVCalTypeInfo.MVCalTypePrimaryElement);
                if ((Device.Identity.DeviceTypeCode == AppConstants.OCD20mADeviceTypeCode) ||
                    (Device.Identity.DeviceTypeCode == AppConstants.TUFSwirlDeviceTypeCode) ||
                    (Device.Identity.DeviceTypeCode == AppConstants.Analog5700TripleVariableDeviceTypeCode) ||
                    (Device.Identity.DeviceTypeCode == AppConstants.Analog4200TripleVariableDeviceTypeCode) ||
                    (Device.Identity.DeviceTypeCode == AppConstants.JakartaConfigurationDeviceTypeCode))
                {
                    AddDataItem("FCFVDatalog_SensorType", Identity.SensorModel);
                    AddDataItem("FCFVDatalog_SensorSerialNumber", Identity.SensorSerialNumber);
                }

                StatusCode statusCode = MsgRead(new OperationContext(), items, out itemValueResultCollection,
                    out diagnosticInfoCollection);
                // A null result collection skips the storing and the change check, but the second
                // part below still runs.
                if (itemValueResultCollection != null)
                {
                    foreach (ItemValueResult itemValue in itemValueResultCollection)
                    {
                        if (itemValue != null && itemValue.Value != null)
                        {
                            AddDataItem(itemValue.Name, itemValue.Value);
                        }
                        else if (IsFFDevice() && (itemValue.Name == "FlowCalFactor_Str10"))
                        {
                            // When an FF device has no FlowCalFactor_Str10 value, it is built from
                            // FLOCAL1 passed through the Float formatter, followed directly by
                            // FLOCAL2's text with no separator. Nothing is stored when either part
                            // is missing or no formatter exists.
                            if (itemValueResultCollection.Contains("FLOCAL1") &&
                                itemValueResultCollection.Contains("FLOCAL2"))
                            {
                                SOLRELIO.Data.IValueFormatter formatter = Device.GetFormatter("Float");
                                if (formatter != null)
                                {
                                    string anempty = "0.0000";
                                    string flowCal1 = formatter.Format(itemValueResultCollection["FLOCAL1"].Value, anempty);
                                    anempty = "0.00";
                                    string flowCal2 = Convert.ToString(itemValueResultCollection["FLOCAL2"].Value);
                                    itemValue.Value = flowCal1 + flowCal2;
                                    AddDataItem(itemValue.Name, itemValue.Value);
                                }
                            }
                        }
                        else if (itemValue != null && itemValue.Name != null)
                        {
                            Log.Error($"MVTaskExecuter->CollectMVData: Value of {itemValue.Name} not added to dataBase because of null value.");
                        }
                        else
                        {
                            Log.Error("MVTaskExecuter->CollectMVData: Value not added to dataBase because of null value.");
                        }
                    }

                    //Compare the current values with the latest saved report
                    MVReport oldReport =
                        MeterVerificationContext.GetLatestReport(Identity.DeviceID, Identity.SensorSerialNumber, Identity.DeviceTypeCode);
                    // The previous report for the same device ID, sensor serial number and type
                    // code is looked up before this run's report is added. A report from device
                    // diagnostics is not compared.
                    if (oldReport != null && oldReport.SourceType != (int)AppConstants.Meter_Verification_Source.MVDevDiag)
                    {
                        List<MVData> oldMvData = MeterVerificationContext.GetMVDataListForReport(oldReport.ID);
                        if (oldMvData != null && oldMvData.Count > 0)
                        {
                            foreach (ItemValueResult itemValue in itemValueResultCollection)
                            {
                                // Old records are matched by item name; items the old report lacks
                                // are skipped.
                                MVData currentVal = oldMvData.Where(i => i.Name == itemValue.Name).FirstOrDefault();
                                if (itemValue != null && itemValue.Value != null && currentVal != null)
                                {
                                    object oldValue = null;
                                    object currentValue = null;
                                    SOLRELIO.Common.VariableDefinition itemDef = Device.GetVariableDefinition(currentVal.Name);
                                    if (itemDef != null && itemDef.DataType != null)
                                    {
                                        // Both old and new values are converted to the item's
                                        // native type and compared as text. A difference in either
                                        // zero-flow offset sets ZeroChanged; any other difference,
                                        // except in FLOCAL1, sets ConfigChanged.
                                        LanguageNeutralConvertor.ConvertValueToNativeType(itemDef.DataType, currentVal.Value, out oldValue);
                                        currentVal.Value = oldValue.ToString();
                                        LanguageNeutralConvertor.ConvertValueToNativeType(itemDef.DataType, itemValue.Value, out currentValue);
                                        string newVal = currentValue.ToString();
                                        if (currentVal.Value != newVal && currentVal.Name != "FLOCAL1")
                                        {
                                            if (currentVal.Name == "FlowSignalOffsetAtZeroFlow" || currentVal.Name == "FactoryFlowSignalOffsetAtZeroFlow")
                                            {
                                                IsZeroChanged = true;
                                            }
                                            else
                                            {
                                                IsConfigChanged = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Stored as the text True or False once the comparison has run.
                    AddDataItem("ConfigChanged", IsConfigChanged.ToString());
                    AddDataItem("ZeroChanged", IsZeroChanged.ToString());
                }
            }
            catch (Exception err)
            {
                Log.Error($"MVTaskExecuter->CollectMVData: Exception occurred 0. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, State - Failed to save database data MVScreenVars - {err}");
            }
            try
            {
                // History data prepared by _SyncLiveData; every item with a value is stored under
                // its own name.
                ItemValueResultCollection syncLiveData = _SyncLiveData.SyncLiveData();
                if (syncLiveData != null)
                {
                    foreach (ItemValueResult itemValue in syncLiveData)
                    {
                        if (itemValue != null && itemValue.Value != null)
                        {
                            AddDataItem(itemValue.Name, itemValue.Value);
                        }
                        else if (itemValue != null && itemValue.Name != null)
                        {
                            Log.Error(
                                $"MVTaskExecuter->CollectMVData: Value of {itemValue.Name} not added to dataBase because of null value");
                        }
                        else
                        {
                            Log.Error("MVTaskExecuter->CollectMVData: Value not added to dataBase because of null value");
                        }
                    }
                }

                if (IsOnlineMV)
                {
                    // For the five datalog types, the run number comes from ReadRunCounter, which
                    // writes the data log index again. Abort code and state are copied from the
                    // datalog items. MVState is True only when LPO plus RPO is 0: flags 0 and 0
                    // give True, while 1 and 0 give False.
                    if ((Device.Identity.DeviceTypeCode == AppConstants.OCD20mADeviceTypeCode) ||
                        (Device.Identity.DeviceTypeCode == AppConstants.TUFSwirlDeviceTypeCode) ||
                        (Device.Identity.DeviceTypeCode == AppConstants.Analog5700TripleVariableDeviceTypeCode) ||
                        (Device.Identity.DeviceTypeCode == AppConstants.Analog4200TripleVariableDeviceTypeCode) ||
                        (Device.Identity.DeviceTypeCode == AppConstants.JakartaConfigurationDeviceTypeCode))
                    {
                        // An ordinary local named _, reused as the parse target for both abort
                        // items.
                        int _ = 0;
                        if (syncLiveData.Contains("FCFVDatalog_RunNumber"))
                        {
                            _Report.RunNumber = (int?)ReadRunCounter();
                        }

                        if (syncLiveData.Contains("FCFVDatalog_AbortCode") && int.TryParse(
                                Convert.ToString(syncLiveData["FCFVDatalog_AbortCode"].Value),
                                out _))
                        {
                            AddDataItem("AbortCode", _.ToString());
                        }

                        if (syncLiveData.Contains("StateAtAbort") && int.TryParse(
                                Convert.ToString(
                                    syncLiveData["StateAtAbort"].Value), out _))
                        {
                            AddDataItem("AbortStatus", _.ToString());
                        }

                        if (syncLiveData.Contains("StiffnessOutOfLimitsLPO") &&
                            syncLiveData.Contains("StiffnessOutOfLimitsRPO") &&
                            int.TryParse(
                                Convert.ToString(
                                    syncLiveData["StiffnessOutOfLimitsLPO"].Value),
                                out int LpoValue) && int.TryParse(
                                Convert.ToString(
                                    syncLiveData["StiffnessOutOfLimitsRPO"].Value),
                                out int RpoValue))
                        {
                            bool MVValue = false;
                            MVValue = (LpoValue + RpoValue > 0 ? false : true);
                            _Report.Result = MVValue;
                            AddDataItem("MVState", MVValue.ToString());
                        }

                        if (this.Device.IsFeatureEnabled("IsMCSupported"))
                        {
                            AddDataItem("MC_Support", (int)AppConstants.MVMCSupportInfo.MVMCSupported);
                        }
                        else
                        {
                            AddDataItem("MC_Support", (int)AppConstants.MVMCSupportInfo.MVMCNotSupported);
                        }
                    }
                    else
                    {
                        // Other online devices take abort data from the packed status item and the
                        // run number directly from FCFVDatalog_RunNumber.
                        if (syncLiveData.Contains("FCFVDatalog_Status"))
                        {
                            int status = 0;
                            if (int.TryParse(Convert.ToString(syncLiveData["FCFVDatalog_Status"].Value), out status))
                            {
                                // FCFVDatalog_Status packs the result: bits 0-3 hold the abort
                                // code, bits 4-6 the abort state, and bit 7 set means failed.
                                // Example: 0xA3 gives abort code 3 and state (0xA3 >> 4) & 7 = 2,
                                // and bit 7 is set, so MVState is False.
                                int abortCode = status & 0x0F;
                                AddDataItem("AbortCode", abortCode.ToString());
                                int abortState = status >> 4;
                                abortState &= 0x07;
                                AddDataItem("AbortStatus", abortState.ToString());
                                bool Result = (status & 0x80) == 0x80 ? false : true;
                                _Report.Result = Result;
                                AddDataItem("MVState", Result.ToString());
                            }
                        }

                        if (syncLiveData.Contains("FCFVDatalog_RunNumber"))
                        {
                            int RunNumber = 0;
                            if (int.TryParse(Convert.ToString(syncLiveData["FCFVDatalog_RunNumber"].Value), out RunNumber))
                            {
                                _Report.RunNumber = RunNumber;
                            }
                        }

                        if (this.Device.IsFeatureEnabled("IsMCSupported"))
                        {
                            AddDataItem("MC_Support", (int)AppConstants.MVMCSupportInfo.MVMCSupported);
                        }
                        else
                        {
                            AddDataItem("MC_Support", (int)AppConstants.MVMCSupportInfo.MVMCNotSupported);
                        }
                    }
                }
                else
                {
                    // Offline runs take the result from the stiffness flags and the run number
                    // from FCFValidationCounter.
                    if (syncLiveData.Contains("StiffnessOutOfLimitsLPO") && syncLiveData.Contains("StiffnessOutOfLimitsRPO") &&
                        int.TryParse(Convert.ToString(syncLiveData["StiffnessOutOfLimitsLPO"].Value), out int LpoValue) && int.TryParse(Convert.ToString(syncLiveData["StiffnessOutOfLimitsRPO"].Value), out int RpoValue))
                    {
                        bool MVResult = false;
                        MVResult = (LpoValue + RpoValue > 0 ? false : true);
                        _Report.Result = MVResult;
                        AddDataItem("MVState", MVResult.ToString());
                    }

                    if (syncLiveData.Contains("FCFValidationCounter"))
                    {
                        int RunNumber = 0;
                        if (int.TryParse(Convert.ToString(syncLiveData["FCFValidationCounter"].Value), out RunNumber))
                        {
                            _Report.RunNumber = RunNumber;
                        }
                    }
                }
                // Runs inside the second try block, so its exceptions are logged with that part.
                AddAdditionalDeviceSpecificDetailsToDB();
            }
            
            catch (Exception err)
            {
                Log.Error($"MVTaskExecuter->CollectMVData: Exception occurred 1. AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}, State - Failed to save database data SyncLiveData - {err}");
            }
            // Runs outside both try blocks, after all items are added; the Jakarta type uses its
            // own FF data set sync.
            if (IsFFDevice())
            {
                if (Device.Identity.DeviceTypeCode == AppConstants.JakartaConfigurationDeviceTypeCode)
                {
                    _SyncLiveData.Sync5700FFMVDataSet(_Report);
                }
                else
                {
                    _SyncLiveData.SyncLiveFFMVDataSetData(_Report);
                }
            }
            Log.Debug("MVTaskExecuter->CollectMVData <<<");
            return true;
        }

        /// <summary>
        /// Adds start type, attached core, core software revision, sensor type and the version text
        /// from resources. The five datalog types also get DeviceUID and TimeZone. Values here are
        /// read directly from the device, without the comm-error retries of MsgRead.
        /// </summary>
        private void AddAdditionalDeviceSpecificDetailsToDB()
        {
            //Adding Various values to the DataBase

            //Running MV type - Analog or Not 
            AddDataItem("MVStartTypeCode", Device.MVStartTypeCode);
            AddDataItem("AttachedCore", Service.ResourceProvider.GetString(FindAttachedECPType()));
            if (Device.Identity.DeviceTypeCode == AppConstants.Analog4200TripleVariableDeviceTypeCode)
            {
                // The 4200 revision is an integer scaled by 100: "152" becomes 1.52 and is stored
                // as "1.5". string.Format uses the current culture here.
                var revision = Convert.ToDouble(Device.ReadValue<string>("AttachedCoreSoftwareRevision")) / 100;
                string strAttachedCoreSoftwareRev = string.Format("{0:0.0}", revision);
                AddDataItem("AttachedCoreSoftwareRevision", strAttachedCoreSoftwareRev);
            }
            else
            {
                AddDataItem("AttachedCoreSoftwareRevision",
                    Device.ReadValue<string>("AttachedCoreSoftwareRevision"));
            }
            AddDataItem("SensorType_Str16", Device.ReadValue<string>("SensorType_Str16"));
            AddDataItem("SnapOnVersion", Service.ResourceProvider.GetString("SnapOnVersionInfo"));
            if (Device.Identity.DeviceTypeCode == AppConstants.Analog4200TripleVariableDeviceTypeCode
                || Device.Identity.DeviceTypeCode == AppConstants.Analog5700TripleVariableDeviceTypeCode
                || Device.Identity.DeviceTypeCode == AppConstants.OCD20mADeviceTypeCode
                || Device.Identity.DeviceTypeCode == AppConstants.TUFSwirlDeviceTypeCode
                || Device.Identity.DeviceTypeCode == AppConstants.JakartaConfigurationDeviceTypeCode
                )
            {
                // Meter Verification Data
                ItemCollection items = new ItemCollection();
                ItemValueResultCollection itemValueResultCollection = new ItemValueResultCollection();
                string[] itemsToRead = new string[] { "DeviceUID", "TimeZone" };
                items.AddItems(itemsToRead);

                DiagnosticInfoCollection diagnosticInfoCollection = new DiagnosticInfoCollection();
                // Read data from the device
                var status = Device.Read(new OperationContext(), items, out itemValueResultCollection, out diagnosticInfoCollection);
                // DeviceUID and TimeZone are stored only when the combined read of both items is
                // good.
                if (StatusCode.IsGood(status))
                {
                    AddDataItem("DeviceUID", GetDeviceUID(itemValueResultCollection));
                    AddDataItem("TimeZone", GetTimeZone(itemValueResultCollection));
                }
            }
        }
        // Method Used to convert Decimal format to Hexadecimal for DeviceUID
        private string GetDeviceUID(ItemValueResultCollection resultsCollection)
        {
            // The output is uppercase hex without padding or prefix, so 255 becomes "FF".
            uint deviceUID = resultsCollection.Contains("DeviceUID") && resultsCollection["DeviceUID"].Value != null ?
                Convert.ToUInt32(resultsCollection["DeviceUID"].Value) : 0; // Zero is added as default if has null value

            return deviceUID.ToString("X").ToString();
        }

        // Method Used to convert Index number to AssignedTimeZone for TimeZone
        private string GetTimeZone(ItemValueResultCollection resultsCollection)
        {
            // A missing value looks up index 0 in TimeZoneEnumeration and stores that entry's
            // label, or an empty string when the enumeration is absent.
            int timeZoneIndexNumber = resultsCollection.Contains("TimeZone") && resultsCollection["TimeZone"].Value != null ?
                Convert.ToInt16(resultsCollection["TimeZone"].Value) : 0; // Zero is added as default if has null value

            return GetEnumStringForCode("TimeZoneEnumeration", timeZoneIndexNumber.ToString());
        }

        /// <summary>
        /// Returns a resource key, not display text; AddAdditionalDeviceSpecificDetailsToDB
        /// localizes it.
        /// </summary>
        private string FindAttachedECPType()
        {
            string attachedECP = string.Empty;
            if (Device.IsFeatureEnabled("Is8XX"))
            {
                attachedECP = "IntegralEcp";
            }
            else
            {
                attachedECP = "800ECP";
            }

            return attachedECP;
        }

        /// <summary>
        /// Writes the serialized report to a randomly named XML file in the common Temp folder and
        /// runs MVReportGenerator.exe on it. It is skipped when MVDefinition is null, report
        /// generation is off, the generator is missing or serialization fails. Missing test info is
        /// created with GenerateReport on, so a report is generated by default.
        /// </summary>
        private void SaveReport()
        {
            #region [ Pre Condition ]

            if (MVDefinition == null)
            {
                Log.Error("MVTaskExecuter->SaveReport: MVDefinition is null!!!");
                return;
            }

            Log.Debug($"MVTaskExecuter->SaveReport: AMSTag - {MVDefinition.Name}, Schedule Time - {MVDefinition.Trigger.LastTriggerTime}");
            if (MVDefinition.MeterVerificationTestInfo == null)
            {
                MVDefinition.MeterVerificationTestInfo = new MeterVerificationTestInfo();
                MVDefinition.MeterVerificationTestInfo.GenerateReport = true;
            }

            if (!MVDefinition.MeterVerificationTestInfo.GenerateReport)
            {
                Log.Debug("MVTaskExecuter->SaveReport: GenerateReport is set to false. No report produced!!!");
                return;
            }

            // Check external application path
            string externalAppPath = SnapOnApplication.GetAbsoultePath("MVReportGenerator.exe");
            if (!File.Exists(externalAppPath))
            {
                Log.Error($"MVTaskExecuter->SaveReport: MVReportGenerator not found at path {externalAppPath}!");
                return;
            }

            // Serializes the in-memory _Report as UpdateDatabase left it, including the Result and
            // RunNumber set in AddMVDataToDB.
            string serializeobj = Serializer<MVReport>.SerializeObject(_Report);
            if (serializeobj == null)
            {
                Log.Error("MVTaskExecuter->SaveReport: MVReport serialization failed!");
                return;
            }

            #endregion [ Pre Condition ]

            string tempFolderpath = SnapOnApplication.GetCommonAppDataPath("Temp");
            if (!Directory.Exists(tempFolderpath))
            {
                Directory.CreateDirectory(tempFolderpath);
            }

            // The name is built from two random numbers, such as MVReport_123_456.xml. Only the
            // file name, not the full path, is passed as the argument, with the generator's own
            // folder as working directory.
            Random rnd = new Random();
            string filename = String.Format("MVReport_{0}_{1}.xml", rnd.Next(), rnd.Next());
            string filepath = String.Format("{0}\\{1}", tempFolderpath, filename);
            using (StreamWriter sw = new StreamWriter(filepath))
            {
                sw.Write(serializeobj);
            }
            Log.Debug($"MVTaskExecuter->SaveReport: Launching external application to generate report, file path {filepath}\n\n");
            Process p = new Process();
            p.StartInfo.FileName = externalAppPath;
            p.StartInfo.Arguments = filename;
            p.StartInfo.WorkingDirectory = Path.GetDirectoryName(externalAppPath);
            p.Start();
            // WaitForExit has no timeout, so the worker thread stays here until the generator
            // exits, and the completion actions follow only after that.
            p.WaitForExit();
            Log.Debug("MVTaskExecuter->SaveReport: External application closed\n\n");
        }

        /// <summary>
        /// Builds the per-run report folder and creates it if needed: tag, sensor serial number and
        /// run number joined by dashes under the common data path and the localized Reports name.
        /// DeviceTag is used when set, else LongTag, else an empty name. Example: tag "FT-101 ",
        /// serial "S1" and run 7 give ...\FT-101-S1-7; a null run number leaves a trailing dash.
        /// </summary>
        private string GetOrCreateFolderPath()
        {

            string foldername = !String.IsNullOrEmpty(Identity.DeviceTag)
                ? Identity.DeviceTag
                : Identity.LongTag;
            foldername = foldername ?? string.Empty;
            string folderPath = SnapOnApplication.GetCommonAppDataPath("") + "\\" + Service.ResourceProvider.GetString("Reports") + "\\" + foldername.Trim() + "-" + Identity.SensorSerialNumber + "-" + _Report.RunNumber;
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            Log.Debug($"MVTaskExecuter->GetOrCreateFolderPath: Path = {folderPath}");
            return folderPath;
        }

        /// <summary>
        /// Records status 21 when IsCommError is set. Otherwise it records 22 when the device
        /// channel reports a delayed response, and leaves the status alone when neither applies.
        /// </summary>
        public void CheckForError()
        {
            if (IsCommError)
            {
                MVTaskStatusCode = 21;
                return;
            }

            if (Device != null && Device.DataSource != null && Device.DataSource.Channel != null)
            {
                AMSChannelMaster channel = Device.DataSource.Channel as AMSChannelMaster;
                if (channel.DelayedResponse)
                {
                    MVTaskStatusCode = 22;
                }
            }
        }

        /// <summary>
        /// A single read with error logging and no retries. Progress polling uses it so the state
        /// loop's own timing applies.
        /// </summary>
        public StatusCode MsgReadWithoutWait(string FDAName, out object value)
        {
            DateTime communicationStartTime = DateTime.UtcNow;
            StatusCode scRead = Device.Read(FDAName, out value);
            if (!StatusCode.IsGood(scRead))
            {
                Log.Error($"Error occurred while reading {FDAName}, Error code {scRead}!!");
            }
            return scRead;
        }

        /// <summary>
        /// Reads one item. On failure it retries only while the status is the comm-error code and
        /// _Stop is false, every 200 ms. It stops at a good read, at the terminated-communication
        /// code, or at the time or retry limit, which also sets status 21. Other error codes return
        /// at once. IsCommError is cleared on every return.
        /// </summary>
        public StatusCode MsgRead(string FDAName, out object value)
        {
            DateTime communicationStartTime = DateTime.UtcNow;
            int timeoutCount = 0;
            StatusCode scRead = Device.Read(FDAName, out value);
            if (!StatusCode.IsGood(scRead))
            {
                // Only the comm-error code keeps the loop going; any other failure returned by a
                // retry ends it with that status.
                while (scRead.Code == AppConstants.StatusCodeCommError && !_Stop)
                {
                    Log.Error("Communication error Occurred!!");
                    scRead = Device.Read(FDAName, out value);
                    if (StatusCode.IsGood(scRead))
                    {
                        break;
                    }
                    // The terminated-communication code ends the retries at once without setting
                    // status 21.
                    if (scRead == AppConstants.StatusCodeTCOMCommError)
                    {
                        Log.Error($"MVTaskExecuter->MsgRead: Communication terminated by OPC server!!, breaking loop.");
                        break;
                    }
                    TimeSpan timeElapsed = DateTime.UtcNow - communicationStartTime;
                    // The count is checked before it is incremented. With a retry limit of 3, for
                    // example, the checks at counts 0, 1, 2 and 3 give four retries after the
                    // first read, unless the time limit comes first.
                    if (timeElapsed.TotalMinutes >= AppConstants.MAX_COMMUNICATION_TIMEOUT || timeoutCount >= AppConstants.MAX_COMMUNICATION_RETRY)
                    {
                        Log.Error(
                            $"MVTaskExecuter->MsgRead: Communication error occurred, Time elasped = {timeElapsed.Minutes}, Retry Count = {timeoutCount}, Max Timeout = {AppConstants.MAX_COMMUNICATION_TIMEOUT}, Max Retry = {AppConstants.MAX_COMMUNICATION_RETRY}, breaking loop.");
                        MVTaskStatusCode = 21;
                        break;
                    }
                    timeoutCount++;
                    Thread.Sleep(200);
                }
            }
            IsCommError = false;
            return scRead;
        }

        /// <summary>
        /// Batch read that counts as good when any single item reports good, overriding the call's
        /// own status. Example: three items with one good and two bad values return Good, so
        /// callers must handle null or bad items themselves. Inside the retry loop only the call's
        /// overall status counts, and the whole batch is read again each time.
        /// </summary>
        public StatusCode MsgRead(OperationContext context, ItemCollection itemsToRead,
            out ItemValueResultCollection valueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            DateTime communicationStartTime = DateTime.UtcNow;
            int timeoutCount = 0;
            StatusCode statusCode = StatusCode.Bad;
            valueResultCollection = null;
            diagnosticInfoCollection = null;
            statusCode = Device.Read(context, itemsToRead, out valueResultCollection, out diagnosticInfoCollection);
            foreach (var value in valueResultCollection)
            {
                if (StatusCode.IsGood(value.StatusCode))
                {
                    statusCode = StatusCode.Good;
                    break;
                }
            }

            if (!StatusCode.IsGood(statusCode))
            {
                while (statusCode.Code == AppConstants.StatusCodeCommError && !_Stop)
                {
                    statusCode = Device.Read(context, itemsToRead, out valueResultCollection,
                        out diagnosticInfoCollection);
                    if (StatusCode.IsGood(statusCode))
                    {
                        break;
                    }
                    if (statusCode == AppConstants.StatusCodeTCOMCommError)
                    {
                        Log.Error($"MVTaskExecuter->MsgRead(collection): Communication terminated!!, breaking loop.");
                        break;
                    }
                    TimeSpan timeElapsed = DateTime.UtcNow - communicationStartTime;
                    if (timeElapsed.TotalMinutes >= AppConstants.MAX_COMMUNICATION_TIMEOUT || timeoutCount >= AppConstants.MAX_COMMUNICATION_RETRY)
                    {
                        Log.Error(
                            $"MVTaskExecuter->MsgRead(collection): Communication error occurred, Time elasped = {timeElapsed.Minutes}, Retry Count = {timeoutCount}, Max Timeout = {AppConstants.MAX_COMMUNICATION_TIMEOUT}, Max Retry = {AppConstants.MAX_COMMUNICATION_RETRY}, breaking loop.");
                        MVTaskStatusCode = 21;
                        break;
                    }
                    timeoutCount++;
                    Thread.Sleep(200);
                }
            }
            IsCommError = false;
            return statusCode;
        }

        /// <summary>
        /// Single-item write with the same comm-error retries as MsgRead but no
        /// terminated-communication exit. Only a good write, another error code, _Stop, or the time
        /// or retry limit ends it.
        /// </summary>
        public StatusCode MsgWrite(string FDAName, object value)
        {
            DateTime communicationStartTime = DateTime.UtcNow;
            int timeoutCount = 0;
            StatusCode scWrte = Device.Write(FDAName, value);
            if (!StatusCode.IsGood(scWrte))
            {
                while (scWrte.Code == AppConstants.StatusCodeCommError && !_Stop)
                {
                    Log.Error("Communication error Occurred!!");
                    scWrte = Device.Write(FDAName, value);
                    if (StatusCode.IsGood(scWrte))
                    {
                        break;
                    }
                    TimeSpan timeElapsed = DateTime.UtcNow - communicationStartTime;
                    if (timeElapsed.TotalMinutes >= AppConstants.MAX_COMMUNICATION_TIMEOUT || timeoutCount >= AppConstants.MAX_COMMUNICATION_RETRY)
                    {
                        Log.Error(
                            $"MVTaskExecuter->MsgWrite: Communication error occurred, Time elasped = {timeElapsed.Minutes}, Retry Count = {timeoutCount}, Max Timeout = {AppConstants.MAX_COMMUNICATION_TIMEOUT}, Max Retry = {AppConstants.MAX_COMMUNICATION_RETRY}, breaking loop.");
                        MVTaskStatusCode = 21;
                        break;
                    }
                    timeoutCount++;
                    Thread.Sleep(200);
                }
            }
            IsCommError = false;
            return scWrte;
        }

        /// <summary>
        /// Batch write with the same retry rules as the single-item MsgWrite. The whole batch is
        /// resent on each retry, and resultCollection holds the per-item results of the last
        /// attempt.
        /// </summary>
        public StatusCode MsgWrite(OperationContext context, ItemValueCollection itemsToWrite,
            out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            int timeoutCount = 0;
            DateTime communicationStartTime = DateTime.UtcNow;
            StatusCode scWrte = Device.Write(context, itemsToWrite, out resultCollection, out diagnosticInfoCollection);
            if (!StatusCode.IsGood(scWrte))
            {
                while (scWrte.Code == AppConstants.StatusCodeCommError && !_Stop)
                {
                    scWrte = Device.Write(context, itemsToWrite, out resultCollection, out diagnosticInfoCollection);
                    if (StatusCode.IsGood(scWrte))
                    {
                        break;
                    }
                    TimeSpan timeElapsed = DateTime.UtcNow - communicationStartTime;
                    if (timeElapsed.TotalMinutes >= AppConstants.MAX_COMMUNICATION_TIMEOUT || timeoutCount >= AppConstants.MAX_COMMUNICATION_RETRY)
                    {
                        Log.Error(
                            $"MVTaskExecuter->MsgWrite(collection): Communication error occurred, Time elasped = {timeElapsed.Minutes}, Retry Count = {timeoutCount}, Max Timeout = {AppConstants.MAX_COMMUNICATION_TIMEOUT}, Max Retry = {AppConstants.MAX_COMMUNICATION_RETRY}, breaking loop.");
                        MVTaskStatusCode = 21;
                        break;
                    }
                    timeoutCount++;
                    Thread.Sleep(200);
                }
            }
            IsCommError = false;
            return scWrte;
        }
        #endregion

    }
}
