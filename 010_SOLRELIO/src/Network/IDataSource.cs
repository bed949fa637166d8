using System;
using System.Collections.Generic;
using DPI.DataAccess;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.UI;

namespace SOLRELIO.Network
{
    /// <summary>
    /// Where a device's data comes from: synchronous and queued reads and writes of items over a
    /// channel, the communication status, the channel traffic and the device's tasks
    /// (implemented by DataSource).
    /// </summary>
    public interface IDataSource : IDisposable
    {
        NamedProperties ConnectionProperties { get; set; }
        DeviceDefinition Definition { get; set; }
        DeviceDefinition DeviceDefinition { get; set; }
        DataSourceDefinition DataSourceDefinition { get; set; }
        IConfiguration DeviceConfiguration { get; }
        string DeviceID { get; set; }
        DeviceIdentity Identity { get; set; }
        IDPIApplication DPIApplication { get; set; }
        IChannel Channel { get; }
        int ReadDelay { get; set; }
        int WriteDelay { get; set; }
        int RetryDelay { get; set; }
        List<DPITask> Tasks { get; set; }

        /// <summary>
        /// Returns the communication status: CommunicationStatus.Connected (0) or 1 after a
        /// communication failure.
        /// </summary>
        int GetCommunicationStatus();
        void SetCommunicationStatus(int status);
        void Initialize(DeviceDefinition definition);
        void SetConnectionParameters(NamedProperties properties);
        void Start();
        void Stop();
        void Disconnect();

        StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection);
        StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos);
        StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo);
        IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback deviceReadcallback);
        IAsyncResult ReadAsync(OperationContext context, Item itemToRead, DeviceReadCallback deviceReadcallback);

        StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection);
        StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos);
        StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo);
        IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback deviceReadcallback);
        IAsyncResult WriteAsync(OperationContext context, ItemValue itemToWrite, DeviceWriteCallback deviceReadcallback);

        /// <summary>
        /// Flags one queued request so that it is skipped and its callback is not called.
        /// </summary>
        void CancelRequest(IAsyncResult result);

        /// <summary>
        /// Cancels every queued request of the session and the channel's work for it.
        /// </summary>
        void CancelRequests(Guid sessionID);

        List<IOBuffer> GetChannelTrafficData(int position, int count);
        List<IOBuffer> GetChannelTrafficData(long startTicks, long endTicks);

        /// <summary>
        /// Starts the named task; the returned diagnostic carries the task id, null when the task
        /// did not start.
        /// </summary>
        DiagnosticInfo ExecuteTask(string taskName);
        object GetData(string taskID);
        DPITaskStatus GetTaskStatus(string taskID);
        DPITask GetTask(string taskID);
        bool CloseTask(string taskID);
    }
}
