using System.ServiceModel;
using System.Runtime.Serialization;
using SOLRELIO.Common;

namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// A callback contract needs a duplex, session-capable binding, which is why sessions are
    /// required. Server-to-client calls go through ICallbacks.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ICallbacks))]
    public interface ISchedulerService
    {
        /// <summary>
        /// The connectionId returned here is the value later calls pass as connectionID and
        /// Disconnect takes.
        /// </summary>
        [OperationContract]
        WcfDiagnosticInfo Connect(
              WcfOperationContext context,
              string connectionString,
              out string connectionId);

        [OperationContract]
        WcfDiagnosticInfo Disconnect(string connectionId);

        /// <summary>
        /// Read values from the server.
        /// </summary>    
        [OperationContract(Name = "ReadItemCollection")]
        WcfStatusCode Read(
              string connectionID,
              WcfOperationContext context,
              WcfItemCollection itemsToRead,
              out WcfItemValueResultCollection values,
              out WcfDiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// Read values from the server.
        /// </summary>
        [OperationContract(Name = "ReadItemArray")]
        WcfStatusCode Read(
              string connectionID,
              WcfOperationContext context,
              WcfItemCollection itemsToRead,
              out WcfItemValueResult[] values,
              out WcfDiagnosticInfo[] diagnosticInfos);

        /// <summary>
        /// Read values from the server.
        /// </summary>
        [OperationContract(Name = "ReadItem")]
        WcfStatusCode Read(
              string connectionID,
              WcfOperationContext context,
              WcfItem itemToRead,
              out WcfItemValueResult resultValue,
              out WcfDiagnosticInfo diagnosticInfo);

        /// <summary>
        /// Write the specified values to the server.
        /// </summary>
        [OperationContract(Name = "WriteItemArray")]
        WcfStatusCode Write(
              string connectionID,
              WcfOperationContext context,
              WcfItemValueCollection itemsToWrite,
              ref WcfItemResult[] results,
              ref WcfDiagnosticInfo[] diagnosticInfos);

        /// <summary>
        /// Write the specified values to the server.
        /// </summary>
        [OperationContract(Name = "WriteItem")]
        WcfStatusCode Write(
              string connectionID,
              WcfOperationContext context,
              WcfItemValue itemToWrite,
              out WcfItemResult result,
              out WcfDiagnosticInfo diagnosticInfo);

        [OperationContract]
        AMSDeviceInfoList GetAvailableDeviceList();

        [OperationContract]
        SnapOnTaskDefinition GetTask(string taskID);

        [OperationContract]
        bool AddTask(SnapOnTaskDefinition mvTask);

        [OperationContract]
        bool RemoveTask(string taskID);

        [OperationContract]
        bool UpdateTask(SnapOnTaskDefinition mvTask);

        [OperationContract]
        SnapOnTaskDefinitionList GetTasksList();

        [OperationContract]
        bool RegisterCallback();

        [OperationContract]
        bool UnRegisterCallback();

        /// <summary>
        /// resultCode is one of the TaskResultCodes values.
        /// </summary>
        [OperationContract]
        bool SendMail(MeterVerificationTaskDefinition mvTask, int resultCode, string message, bool bTestEmail);

        [OperationContract]
        GlobalSettingsDefinition GetGlobalSettingsDefinition();

        [OperationContract]
        void UpdateGlobalSettings(GlobalSettingsDefinition globalSettins);

        [OperationContract]
        void SetSchedulerSate(bool value);

        [OperationContract]
        int ParseAndGetDeviceTypeCode(string AMSId, string protocol);

        [OperationContract]
        bool GetSchedulerState();

        [OperationContract]
        void SetAMSUserName(string amsUserName);

        [OperationContract]
        bool AddOrUpdateTaskList(SnapOnTaskDefinitionList taskDefList);

        [OperationContract]
        bool TestSaveReportToFolder(string FilePath, int Source, out string ExceptionMessage);

        [OperationContract]
        bool TestSaveReportinFTP(string Path, string Host, string port, string UserName, string Password, int Source, out string ExceptionMessage);

        [OperationContract]
        string Base64Encode(string plainText);

        [OperationContract]
        string Base64Decode(string base64EncodedData);

        [OperationContract]
        void RequestTaskStatus( string amsTag );
    }

    /// <summary>
    /// Both callbacks are one-way, so they must return void. The server does not wait for the
    /// client, and client errors are not reported back.
    /// </summary>
    public interface ICallbacks
    {
        [OperationContract(IsOneWay = true)]
        void MVStatusUpdate(MeterVerificationTaskDefinition mvTaskDef, string message, int progress, int status);

        [OperationContract(IsOneWay = true)]
        void MVCurrentTabRefresh(SnapOnTaskDefinitionList TaskList);
    }

    /// <summary>
    /// Determines whether the value is read/written to the device or taken 
    /// from the cache.
    /// </summary>
    [DataContract]
    public enum WcfSource
    {
        [EnumMember]
        Device = 0,// default - always read fresh from the device
        [EnumMember]
        Cache = 1,// always read values from the server cache
    }

    /// <summary>
    /// Data contracts send enum members by name, so renaming a member breaks clients. The explicit
    /// numbers fix the values used in code.
    /// </summary>
    [DataContract]
    public enum WcfSOLRELIOTaskStatus
    {
        [EnumMember]
        NotExist = 0,//Task does not exist
        [EnumMember]
        Pending = 1,//Task is pending execution.
        [EnumMember]
        InProgress = 2,//Task execution is currently in progress.
        [EnumMember]
        Stoped = 3,// Task is Stopped
        [EnumMember]
        Completed = 4,// Task execution is completed.
        [EnumMember]
        Paused = 5,// Task is paused and is not currently in progress.
        [EnumMember]
        Aborted = 6// Task execution is Aborted.
    }
}
