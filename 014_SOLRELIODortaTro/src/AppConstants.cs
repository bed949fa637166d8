namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Defines the application wide constants used throughout the application
    /// </summary>
    public class AppConstants
    {
        #region Enums

        /// <summary>
        /// Defines the Task Type as task or group
        /// </summary>
        public enum TaskType
        {
            Device = 0,
            Group = 1,
            MaxEV = 2
        }

        /// <summary>
        /// MCP/ECP
        /// </summary>
        public enum CPType
        {
            /// <summary>
            /// These values equal GalravioTransmitter.TYPE_700_CORE (40) and TYPE_800_ECP (50), so
            /// the two sets must be kept in step.
            /// </summary>
            CoreProcessor = 40,
            EnhancedCoreProcessor = 50,
        }
        /// <summary>
        /// Different Meter Verfication Error States
        /// </summary>
        public enum MVStateMachine : int
        {
           /// <summary>
           /// Only MV_IDEAL has an explicit value; each later member is one more than the one
           /// before it. Inserting a member shifts the values of every member after it, which
           /// breaks any stored or compared integer.
           /// </summary>
           MV_IDEAL = 0,
            MV_CONNECT_OPC_SERVER,
            MV_OPC_SERVER_CONNECTION_ERROR,
            MV_OPC_SERVER_CONNECTION_SUCCESS,

            //Update Device Information
            MV_UPDATE_DEVICE_INFO,
            MV_UPDATE_DEVICE_INFO_ERROR,
            MV_UPDATE_DEVICE_INFO_SUCCESS,

            //Start Task Execution
            MV_START,
            MV_START_ERROR,
            MV_START_SUCCESS,

            //progress state
            MV_PROGRESS,
            MV_NO_PROGRESS,

            // Task Complete States
            MV_COMPLETE_WITH_ERROR,
            MV_COMPLETE_WITH_SUCCESS,
            MV_COMPLETE_WITH_DEVICEABORT,
            MV_COMPLETE_WITH_MANUALABORT,

            //In Live Mode Task Sync data untill task abort or complete
            MV_SYNCDATA_START,
            MV_SYNCDATA_COMEPLETE_SUCCESS,
            MV_SYNCDATA_COMEPLETE_ERROR,

            //STORE to DB
            MV_DBSTORE_START,
            MV_DBSTORE_COMEPELE_SUCCESS,
            MV_DBSTORE_COMEPELE_ERROR,

            //Generate Report
            MV_GENERATE_REPORT_START,
            MV_GENERATE_REPORT_SUCCESS,
            MV_GENERATE_REPORT_ERROR,

            //Save Report
            MV_SAVE_REPORT_START,
            MV_SAVE_REPORT_SUCCESS,
            MV_SAVE_REPORT_ERROR,
            
            MV_SAVE_REPORT_FTP_START,
            MV_SAVE_REPORT_FTP_SUCCESS,
            MV_SAVE_REPORT_FTP_ERROR,

            MV_SAVE_REPORT_NW_START,
            MV_SAVE_REPORT_NW_SUCCESS,
            MV_SAVE_REPORT_NW_ERROR,

            //Send Email
            MV_SEND_EMAIL_START,
            MV_SEND_EMAIL_SUCCESS,

            MV_EVERYTHING_COMPLETED,

            // Scheduler run states (004 MVTaskExecuter)
            ConnectToService,
            ConnectToServiceDone,
            ConnectToServiceFail,
            IdentifyDeviceInformation,
            IdentifyDeviceInformationDone,
            IdentifyDeviceInformationFail,
            MVStart,
            MVStartDone,
            MVStartFail,
            MVProgressing,
            MVProgressingFail,
            MVDoneNoError,
            MVDoneResultFail,
            MVDoneManualAbort,
            MVDoneDeviceAbort

        } //Meter Verification Device Error states

        /// <summary>
        /// Output state during verification; the names of each value are the wizard's (003), the
        /// service's (004) and the device's words for the same state.
        /// </summary>
        public enum MVOutputState
        {
            OutputsHeldatLMV = 0, OutputsatFault, ContinueMeasuring,
            HoldOutput = OutputsHeldatLMV, LMV = OutputsHeldatLMV, Analog = OutputsHeldatLMV,
            OutputatFault = OutputsatFault, Min = OutputsatFault,
            MaintainOutput = ContinueMeasuring, FLOW_OUTPUT = ContinueMeasuring, OOS = ContinueMeasuring
        }

        /// <summary>
        /// Device type codes of the 5700 family ({8006, 8007, 22272} = GalravioTransmitter
        /// TYPE_5700_Analog, TYPE_5700_ISOUTPUT, TYPE_5700_FIELDBUS). The PA and MV-only codes are
        /// not known: their values match no device.
        /// </summary>
        public enum DeviceType
        {
            CODE_5700 = GalravioTransmitter.TYPE_5700_FIELDBUS,
            CODE_5700HART = GalravioTransmitter.TYPE_5700_Analog,
            CODE_Special5700 = GalravioTransmitter.TYPE_5700_ISOUTPUT,
            CODE_5700PA = -1,
            CODE_MV_ONLY = -2
        }

        /// <summary>
        /// MVSchedulerHistory.TaskStatusCode of a run the device aborted (TaskResultCodes.MVDeviceAborted).
        /// </summary>
        public enum MVStatus { MVAborted = 4 }

        /// <summary>
        /// Value of the MVCalType data item.
        /// </summary>
        public enum MVCalTypeInfo { MVCalTypePrimaryElement = 1 }

        /// <summary>
        /// Value of the MC_Support data item.
        /// </summary>
        public enum MVMCSupportInfo { MVMCNotSupported = 0, MVMCSupported = 1 }

        /// <summary>
        /// Report SourceType: 3 = started by the scheduler (DalraLor InitiatedFromMVScheduler); 1, the
        /// one source value nothing else uses, for device diagnostics.
        /// </summary>
        public enum Meter_Verification_Source { MVDevDiag = 1, MVScheduled = 3 }

        public enum SourceType
        {
            Local = 0,
            Network,
            FTP
        }
        public enum ReportType { NewReport = 0, OldReport }

        public enum FrequencyType { Daily = 0, Weekly, Monthly, MonthlyTwice, Once, Hourly }

        public enum SMVLicenseType { Basic = 0, Professional, NotApplicable, FULL, FFLicense, SMVNone, SMVException, ERROR }

       
        public enum MVFeatureKeyCode
        {

            /// <summary>
            /// Three separate values, one per protocol variant, checked against a device's
            /// FeatureKey.
            /// </summary>
            HART_FK_METER_VERIFY = 2048,
            FF_FK_METER_VERIFY = 16,
            FF_ITK_FK_METER_VERIFY = 4096

        }

        /// <summary>
        /// The values are out of order: LastMeasureValue is 0, LastFaultValue follows it as 1, and
        /// ContinueMeasure is set to 2.
        /// </summary>
        public enum MeterVerifcationOutputType { ContinueMeasure = 2/*continue measure*/, LastMeasureValue=0/*Last value*/,LastFaultValue/*Last fault value*/ } //1-last Fault , 0-last measurement

        /// <summary>
        /// Single-bit mode values: 0x80 selects out of service and 0x08 selects automatic.
        /// </summary>
        public enum FFTargetMode
        {
            OUT_OF_SERVICE_MODE = 0x80,
            AUTOMATIC_MODE = 0x08
        }

        #endregion

        #region File Name
       
        /// <summary>
        /// {0} is filled in with a language folder name by string.Format.
        /// </summary>
        public const string LOCALIZATION_FILE_PATH = @"AppData\Languages\{0}\Application.lang";

        #endregion

        #region Protocols

        public const string HART_PROTOCOL = @"hart";

        public const string FF_PROTOCOL = @"ff";

        #endregion

        #region SQL operation name

        #region Session

        public const string AMSTAG = @"AMSTag";

        public const string DEVICE_ID = @"DeviceID";

        public const string AMS_ID = @"AMSId";

        public const string PROTOCOL = @"Protocol";

        public const string AMSUSERNAME = @"AMSUserName";

        public const string SENSOR_SERIAL_NUMBER = @"SensorSerialNumber";

        public const string LONG_TAG = @"LongTag";

        public const string TRANSMITTER_SERIAL_NUMBER = @"TransmitterSerialNumber";

        public const string SENSOR_MODEL = @"SensorModel";
       
        public const string AMSDEVICE_ID = @"AMSDeviceID";

        public const string PLANT_SERVER_NAME = @"PlantServerName";
        #endregion

        public const string TASKDEFINITION_FILE = @"TaskDefinitions.xml";

        public const string GLOBALSETTINGSDEFINITION_FILE = @"GlobalSettingsDef.xml";

        #endregion
        /// <summary>
        /// The units differ between these limits; only the names ending in MINUTES state a unit.
        /// </summary>
        public const int MAX_DEVICE_IO_TIMEOUT_MINUTES = 8;
        public const int MAX_DEVICE_IO_RETRIES = 25;
        public const int MAX_TASK_EXECUTION_TIMEOUT = 58;

        public const int MAX_DEVICE_PROGRESS_TIMEOUT_MINUTES = 5;   //5 minutes
        public const int MAX_IO_COMRETRY_COUNT = 30;
        public const int MAX_IO_COMRETRY_TIMEOUT_MINUTES = 30;     //30 minutes
        public const int MAX_COMMUNICATION_RETRY = MAX_IO_COMRETRY_COUNT;
        public const int MAX_COMMUNICATION_TIMEOUT = MAX_IO_COMRETRY_TIMEOUT_MINUTES;

        /// <summary>
        /// Status codes of a failed AMS transaction: 5101 the device did not answer (retried),
        /// 5113 the OPC server ended the connection.
        /// </summary>
        public const int StatusCodeCommError = 5101;
        public const int StatusCodeTCOMCommError = 5113;

        /// <summary>
        /// Device types that keep the licence in FeatureKeyCodeLicense/FeatureKeyCodePermanentLicense
        /// (GalravioTransmitter codes; Jakarta is the 5700 FF). CM/CMF and DP codes are not known:
        /// their values match no device.
        /// </summary>
        public const int Analog5700TripleVariableDeviceTypeCode = GalravioTransmitter.TYPE_5700_Analog;
        public const int OCD20mADeviceTypeCode = GalravioTransmitter.TYPE_5700_ISOUTPUT;
        public const int JakartaConfigurationDeviceTypeCode = GalravioTransmitter.TYPE_5700_FIELDBUS;
        public const int Analog4200TripleVariableDeviceTypeCode = GalravioTransmitter.TYPE_4200;
        public const int TUFSwirlDeviceTypeCode = GalravioTransmitter.TYPE_4700;
        public const int CM_CMF_DeviceTypeCode = -3;
        public const int DP_DeviceTypeCode = -4;

        public const string DEVICE_ONLINE = "Online";
        public const string DEVICE_OFFLINE = "Offline";
        
        public const int NEW_SMV_REPORT = 1;
        public const int OLD_SMV_REPORT = 0;
    }
}
