using System;
using System.Collections.Generic;
using System.Threading;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using DPI;
using DPI.DataAccess;
using SOLRELIO.Data;
using SOLRELIO.UI;
using C5;
using System.Linq;

namespace SOLRELIO.Network
{
    /// <summary>
    /// A data source.
    /// </summary>
    public class DataSource : IDataSource, IDisposable
    {
        #region Datamembers

        /// <summary>
        /// The __ Communication Status.
        /// </summary>
        protected int _CommunicationStatus;

        /// <summary>
        /// The _Isstopped.
        /// </summary>
        protected bool _Isstopped;

        /// <summary>
        /// The _Async thread.
        /// </summary>
        protected Thread _AsyncThread;

        /// <summary>
        /// The _Current request lock.
        /// </summary>
        protected object _CurrentRequestLock;

        /// <summary>
        /// The _Current request.
        /// </summary>
        protected Request _CurrentRequest;

        /// <summary>
        /// The channel.
        /// </summary>
        protected IChannel _Channel;

        /// <summary>
        /// The _Request queue lock.
        /// </summary>
        protected object _RequestQueueLock;

        /// <summary>
        /// The _Request queue.
        /// </summary>
        protected IPriorityQueue<Prio<Request>> _RequestQueue;

        /// <summary>
        /// The _Tasks.
        /// </summary>
        protected List<DPITask> _Tasks;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the current request.
        /// </summary>
        /// <value>The current request.</value>
        private Request CurrentRequest
        {
            // The worker thread writes this while Stop, CancelRequests and DisposeRequestQueue
            // read it, so every access goes through the lock.
            get
            {
                lock (_CurrentRequestLock)
                {
                    return _CurrentRequest;
                }
            }
            // The lock covers only the single read or write, so a check followed by a second read
            // of CurrentRequest may see different requests.
            set
            {
                lock (_CurrentRequestLock)
                {
                    _CurrentRequest = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the connection properties.
        /// </summary>
        /// <value>The connection properties.</value>
        public NamedProperties ConnectionProperties { get; set; }

        /// <summary>
        /// Gets or sets the definition.
        /// </summary>
        /// <value>The definition.</value>
        public DeviceDefinition Definition { get; set; }

        /// <summary>
        /// Gets or sets the device definition.
        /// </summary>
        /// <value>The device definition.</value>
        public DeviceDefinition DeviceDefinition { get; set; }

        /// <summary>
        /// Gets or sets the data source definition.
        /// </summary>
        /// <value>The data source definition.</value>
        public DataSourceDefinition DataSourceDefinition { get; set; }

        /// <summary>
        /// Gets the device configuration.
        /// </summary>
        /// <value>The device configuration.</value>
        public IConfiguration DeviceConfiguration { get; protected set; }

        /// <summary>
        /// Gets or sets the device ID.
        /// </summary>
        /// <value>The device ID.</value>
        public string DeviceID
        {
            // Identity must be set before DeviceID is read or written, or this throws a
            // NullReferenceException.
            get { return Identity.DeviceID; }
            set { Identity.DeviceID = value; }
        }

        /// <summary>
        /// Gets or sets the identity.
        /// </summary>
        /// <value>The identity.</value>
        public DeviceIdentity Identity { get; set; }

        /// <summary>
        /// Gets the FDA configuration.
        /// </summary>
        /// <value>The FDA configuration.</value>
        protected FDADeviceConfiguration FDAConfiguration
        {
            get
            {
                // Null when the configuration was not loaded as an FDADeviceConfiguration.
                return DeviceConfiguration as FDADeviceConfiguration;
            }
        }

        /// <summary>
        /// Gets or sets the DPI application.
        /// </summary>
        /// <value>The DPI application.</value>
        public IDPIApplication DPIApplication { get; set; }

        /// <summary>
        /// Gets the channel.
        /// </summary>
        /// <value>The channel.</value>
        public IChannel Channel
        {
            get
            {
                return _Channel;
            }
        }

        /// <summary>
        /// Gets or sets the request queue.
        /// </summary>
        /// <value>The request queue.</value>
        private IPriorityQueue<Prio<Request>> RequestQueue
        {
            // The getter and setter lock only the swap of the queue reference; callers take the
            // same lock around the Add, DeleteMin and Delete calls made on the returned queue.
            get
            {
                lock (_RequestQueueLock)
                {
                    return _RequestQueue;
                }
            }
            set
            {
                lock (_RequestQueueLock)
                {
                    _RequestQueue = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the read delay.
        /// </summary>
        /// <value>The read delay.</value>
        public int ReadDelay { get; set; }

        /// <summary>
        /// Gets or sets the write delay.
        /// </summary>
        /// <value>The write delay.</value>
        public int WriteDelay { get; set; }

        /// <summary>
        /// Gets or sets the retry delay.
        /// </summary>
        /// <value>The retry delay.</value>
        public int RetryDelay { get; set; }

        /// <summary>
        /// Gets or sets the tasks.
        /// </summary>
        /// <value>The tasks.</value>
        public List<DPITask> Tasks
        {
            get { return _Tasks; }
            set { _Tasks = value; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the DataSource class.
        /// </summary>
        public DataSource() : base()
        {
            // An IntervalHeap is used because DeleteMin takes the lowest priority value first and
            // Add returns a handle that CancelRequests later uses to delete one queued entry.
            _RequestQueue = new IntervalHeap<Prio<Request>>();
            _RequestQueueLock = new object();
            _CurrentRequestLock = new object();
            // The worker thread is started from the constructor, so it is running before the
            // derived constructor, the application and the connection properties are set.
            Start();
            // Default wait of 20 between retries; this class stores it but does not use it itself.
            RetryDelay = 20;
            _Tasks = new List<DPITask>();
        }

        /// <summary>
        /// Initializes a new instance of the DataSource class.
        /// </summary>
        /// <param name="application">The DPI application.</param>
        public DataSource(IDPIApplication application) : this()
        {
            DPIApplication = application;
        }

        /// <summary>
        /// Initializes a new instance of the DataSource class.
        /// </summary>
        /// <param name="connectionProperties">The connection properties.</param>
        /// <param name="dpiApplication">The DPI application.</param>
        public DataSource(NamedProperties connectionProperties, IDPIApplication dpiApplication)
            : this(dpiApplication)
        {
            ConnectionProperties = connectionProperties;
        }

        /// <summary>
        /// Executes the request.
        /// </summary>
        /// <param name="readRequest">The read request.</param>
        protected void ExecuteRequest(ReadRequest readRequest)
        {
            ItemValueResultCollection results = null;
            DiagnosticInfoCollection diagnosticInfoCollection = null;
            StatusCode code = StatusCode.Good;

            try
            {
                // Read is virtual, so a derived device's implementation runs here on the worker
                // thread.
                code = Read(readRequest.Context, readRequest.ItemsToRead, out results, out diagnosticInfoCollection);
            }
            catch (Exception e)
            {
                Log.Error(String.Format("DataSource->ExecuteRequest(Read): Exception occurred while calling Read, {0}", e));

                // On an exception every requested item that has no result gets the status 5100 and
                // an empty diagnostic, so the callback still gets one entry per item.
                code = StatusCode.Bad;
                if (results == null)
                {
                    results = new ItemValueResultCollection();
                }

                if (diagnosticInfoCollection == null)
                {
                    diagnosticInfoCollection = new DiagnosticInfoCollection();
                }

                // Items that already have a result before the failure keep it and are not
                // duplicated.
                foreach (Item item in readRequest.ItemsToRead)
                {
                    if (!results.Contains(item.Name))
                    {
                        results.Add(new ItemValueResult(item.Name, 5100));
                        diagnosticInfoCollection.Add(new DiagnosticInfo());
                    }
                }
            }

            // A cancelled request gets no callback, but it is still marked completed below so that
            // pollers stop waiting.
            if (!readRequest.AsyncResult.CancelRequest)
            {
                try
                {
                    ReadResponse response = new ReadResponse(code, results, diagnosticInfoCollection);
                    // Exceptions thrown by the caller's callback are logged and swallowed, so one
                    // bad callback cannot stop the worker loop.
                    readRequest.Callback(response);
                }
                catch (Exception e)
                {
                    Log.Error(String.Format("DataSource->ExecuteRequest(Read): Exception in readRequest.Callback, {0}", e));
                }
            }
            // Completion is set after the callback returns, so a caller that polls IsCompleted
            // sees the callback's work already done.
            readRequest.AsyncResult.IsCompleted = true;
        }

        /// <summary>
        /// Executes the request.
        /// </summary>
        /// <param name="writeRequest">The write request.</param>
        protected void ExecuteRequest(WriteRequest writeRequest)
        {
            ItemResultCollection resultCollection = null;
            DiagnosticInfoCollection diagnosticInfoCollection = null;
            StatusCode code = StatusCode.Good;

            try
            {
                // Write failures are handled the same way as read failures: a Bad status and 5100
                // for each item without a result.
                code = Write(writeRequest.Context, writeRequest.ItemsToWrite, out resultCollection, out diagnosticInfoCollection);
            }
            catch (Exception e)
            {
                Log.Error(String.Format("DataSource->ExecuteRequest(write): Exception occurred while calling Write {0}", e));

                code = StatusCode.Bad;
                if (resultCollection == null)
                {
                    resultCollection = new ItemResultCollection();
                }

                if (diagnosticInfoCollection == null)
                {
                    diagnosticInfoCollection = new DiagnosticInfoCollection();
                }

                foreach (ItemValue item in writeRequest.ItemsToWrite)
                {
                    if (!resultCollection.Contains(item.Name))
                    {
                        resultCollection.Add(new ItemResult(new Item(item.Name), 5100));
                        diagnosticInfoCollection.Add(new DiagnosticInfo());                        
                    }
                }
            }

            if (!writeRequest.AsyncResult.CancelRequest)
            {
                try
                {
                    WriteResponse response = new WriteResponse(code, resultCollection, diagnosticInfoCollection);
                    writeRequest.Callback(response);
                }
                catch (Exception e)
                {
                    Log.Error(String.Format("DataSource->ExecuteRequest(write): Exception in writeRequest.Callback {0}", e));
                }
            }
            writeRequest.AsyncResult.IsCompleted = true;
        }

        /// <summary>
        /// Writes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <param name="resultCollection">The result collection.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info collection.</param>
        /// <returns>A status code.</returns>
        public virtual StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode code = StatusCode.Good;

            diagnosticInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ItemResultCollection();
            // Both arrays are sized to the item count, so the ref overload fills them one slot per
            // item, in the same order.
            ItemResult[] arrResultCollection = new ItemResult[itemsToWrite.Count];
            DiagnosticInfo[] arrDiagnosticInfoCollection = new DiagnosticInfo[itemsToWrite.Count];
            // The base ref overload returns Bad without filling the arrays, so the collections
            // below then hold nulls, one per item.
            code = Write(context, itemsToWrite, ref arrResultCollection, ref arrDiagnosticInfoCollection);

            foreach (ItemResult result in arrResultCollection)
            {
                resultCollection.Add(result);
            }

            foreach (DiagnosticInfo diagnosticInfo in arrDiagnosticInfoCollection)
            {
                diagnosticInfoCollection.Add(diagnosticInfo);
            }

            return code;
        }

        /// <summary>
        /// Loads the FDA configuration.
        /// </summary>
        protected void LoadFDAConfiguration()
        {
            // Nothing is loaded without an Identity, and DeviceConfiguration then keeps its
            // previous value.
            if (Identity != null)
            {
                if (DeviceDefinition == null)
                {
                    // The definition is looked up from the registry only when none was set through
                    // Initialize or the property.
                    DeviceRegistry registry = DPIApplication.Container.Resolve<DeviceRegistry>();
                    DeviceDefinition = registry.Configuration.GetDeviceDefinition(Identity);
                }

                // A fresh configuration object is made even when no definition is found, so
                // DeviceConfiguration is then non-null but not loaded.
                DeviceConfiguration = new FDADeviceConfiguration();
                if (DeviceDefinition != null)
                {
                    string configurationPath = DeviceDefinition.ClientDeviceDefinition.ConfigurationPath;
                    if (DPIApplication != null)
                    {
                        // The path from the definition is resolved against the application
                        // package; without an application the path is used as it stands.
                        configurationPath = DPIApplication.Package.GetFileAbsoultePath(DeviceDefinition.ClientDeviceDefinition.ConfigurationPath);
                    }
                    DeviceConfiguration.Load(configurationPath);
                }
            }
        }

        #region IDataSource Members

        /// <summary>
        /// Gets the communication status.
        /// </summary>
        /// <returns>The communication status.</returns>
        public virtual int GetCommunicationStatus()
        {
            return _CommunicationStatus;
        }

        /// <summary>
        /// Sets the communication status.
        /// </summary>
        /// <param name="status">The status.</param>
        public virtual void SetCommunicationStatus(int status)
        {
            _CommunicationStatus = status;
        }

        /// <summary>
        /// Initializes the specified definition.
        /// </summary>
        /// <param name="definition">The definition.</param>
        public virtual void Initialize(DeviceDefinition definition)
        {
            DeviceDefinition = definition;
        }

        /// <summary>
        /// Sets the connection parameters.
        /// </summary>
        /// <param name="properties">The properties.</param>
        public virtual void SetConnectionParameters(NamedProperties properties)
        {
            ConnectionProperties = properties;
        }

        /// <summary>
        /// Starts the thread.
        /// </summary>
        public void Start()
        {
            _Isstopped = false;
            // Each call makes a new worker thread, so calling Start while one is already running
            // leaves two threads taking from the same queue.
            _AsyncThread = new Thread(AsyncReadWrite);
            // A GUID is added to the name so that the worker threads of different data sources can
            // be told apart in logs and the debugger.
            _AsyncThread.Name = "DataSource_IO_Thread: " + Guid.NewGuid().ToString();
            // A background thread, so a data source left running does not keep the process alive.
            _AsyncThread.IsBackground = true;
            _AsyncThread.Start();

            if (_Channel != null)
            {
                _Channel.Start();
            }
        }

        /// <summary>
        /// Stop this instance.
        /// </summary>
        public void Stop()
        {
            // The flag stops the worker only after its current request and its 200 ms sleep, so
            // Stop does not wait for the thread to end.
            _Isstopped = true;

            if (CurrentRequest != null)
            {
                // The running request is only flagged here; its callback is skipped if it has not
                // been called yet, while its device call runs on.
                DeviceReadWriteAsyncResult asyncResult = CurrentRequest.AsyncResult;
                if (asyncResult != null)
                {
                    asyncResult.IsCompleted = true;
                    asyncResult.CancelRequest = true;
                }
            }

            // Each queued request is marked cancelled and completed so that callers polling
            // IsCompleted are released; the queue is left empty.
            lock (_RequestQueueLock)
            {
                while (RequestQueue.Count > 0)
                {
                    Prio<Request> nextRequest = RequestQueue.DeleteMin();
                    if (nextRequest != null && nextRequest.data != null)
                    {
                        DeviceReadWriteAsyncResult asyncResult = nextRequest.data.AsyncResult;
                        if (asyncResult != null)
                        {
                            asyncResult.IsCompleted = true;
                            asyncResult.CancelRequest = true;
                        }
                    }
                }
            }

            if (_Channel != null)
            {
                _Channel.Stop();
            }
        }

        /// <summary>
        /// Asynchronous worker handler for the reads and writes
        /// </summary>
        private void AsyncReadWrite()
        {
            Log.Debug("DataSource worker thread entry");

            // The loop polls the queue instead of waiting on a signal, so a new request can wait
            // up to the 200 ms sleep before it starts.
            while (!_Isstopped)
            {
                try
                {
                    Prio<Request> nextRequest = null;
                    lock (_RequestQueueLock)
                    {
                        if (RequestQueue != null && RequestQueue.Count > 0)
                        {
                            // DeleteMin removes the request with the lowest priority value, so a lower
                            // Context.Priority runs sooner.
                            nextRequest = RequestQueue.DeleteMin();
                        }
                    }
                    if (nextRequest != null)
                    {
                        // continue still goes through finally, so even skipped entries cost one
                        // 200 ms sleep.
                        CurrentRequest = nextRequest.data;
                        if (CurrentRequest == null) { continue; }
                        if (CurrentRequest.AsyncResult == null) { continue; }

                        // A request cancelled while queued is completed without reaching the
                        // device and without a callback.
                        if (CurrentRequest.AsyncResult.CancelRequest)
                        {
                            Log.Debug("Request canceled by caller");
                            CurrentRequest.AsyncResult.IsCompleted = true;
                            continue;
                        }
                        
                        if (CurrentRequest is ReadRequest)
                        {
                            ExecuteRequest(CurrentRequest as ReadRequest);
                        }
                        else if (CurrentRequest is WriteRequest)
                        {
                            ExecuteRequest(CurrentRequest as WriteRequest);
                        }

                        // The ExecuteRequest methods already set completion; this covers a request
                        // that is neither a read nor a write, so it never stays pending.
                        if(CurrentRequest != null && CurrentRequest.AsyncResult != null)
                            CurrentRequest.AsyncResult.IsCompleted = true;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(String.Format("DataSource->AsyncReadWrite: Exception {0}", e));
                    // After an unexpected error the current request is still marked completed, so
                    // its caller is not left polling forever.
                    if(CurrentRequest != null && CurrentRequest.AsyncResult != null)
                        CurrentRequest.AsyncResult.IsCompleted = true;
                }
                finally
                {
                    // One request is taken per pass, so the worker runs at most about five
                    // requests a second.
                    Thread.Sleep(200);
                }
            }
            Log.Debug("DataSource worker thread exit");
        }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        public virtual void Disconnect()
        {
            if (_Channel != null)
            {
               // The channel is released before the worker is stopped, so a request still running
               // may find its channel released.
               _Channel.ReleaseChannel(this);
            }

            _Isstopped = true;
            DateTime termWaitStartTime = DateTime.UtcNow;
            while (_AsyncThread != null)
            {
                if (!_AsyncThread.IsAlive)
                {
                    _AsyncThread = null;
                    break;
                }

                // Gives up once the wait reaches 2 minutes.
                if ((DateTime.UtcNow - termWaitStartTime).TotalMinutes >= 2 )
                {
                    Log.Error("CRITICAL ERROR: Datasource Master thread not terminated!!!!");
                    Log.Error("CRITICAL ERROR: Terminating Datasource master worker thread!!!!");
                    // DeviceDefinition must be set here, or this logging line throws.
                    Log.Error(String.Format("CRITICAL ERROR: Datasource Master AMS Tag is {0}", DeviceDefinition.Name));
                    break;
                }

                // Checks every 300 ms whether the worker thread has ended.
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Reads the specified itemsToRead.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The itemsToRead.</param>
        /// <param name="values">The values.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info collection.</param>
        /// <returns>A status code.</returns>
        public virtual StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode code = StatusCode.Bad;
            ItemValueResult[] arrValues = null;
            DiagnosticInfo[] arrDiagnosticInfoCollection = null;

            // The base array overload returns Bad with null arrays, so the foreach below throws
            // unless a derived class overrides it and fills both arrays.
            code = Read(context, itemsToRead, out arrValues, out arrDiagnosticInfoCollection);

            values = new ItemValueResultCollection();
            foreach (ItemValueResult value in arrValues)
            {
                // Null slots are dropped, so the result may hold fewer entries than were requested
                // and no longer line up with the items by position.
                if (value != null)
                {
                    values.Add(value);
                }
            }

            diagnosticInfoCollection = new DiagnosticInfoCollection();
            foreach (DiagnosticInfo infoCollection in arrDiagnosticInfoCollection)
            {
                if (infoCollection != null)
                {
                    diagnosticInfoCollection.Add(infoCollection);
                }
            }

            return code;
        }

        /// <summary>
        /// Reads the async.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The itemsToRead.</param>
        /// <param name="deviceReadcallback">The device readcallback.</param>
        /// <returns>An asynchronous result.</returns>
        public virtual IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback deviceReadcallback)
        {
            DeviceReadWriteAsyncResult asyncResult = new DeviceReadWriteAsyncResult();

            ReadRequest readRequest = new ReadRequest();
            readRequest.Context = context;
            readRequest.ItemsToRead = itemsToRead;
            readRequest.Callback = deviceReadcallback;
            readRequest.AsyncResult = asyncResult;

            // A null or empty item list completes at once without a callback, so callers must not
            // wait for a callback in that case.
            if (itemsToRead == null)
            {
                asyncResult.IsCompleted = true;
                asyncResult.CompletedSynchronously = true;
                return asyncResult;
            }
            if (itemsToRead.Count() == 0)
            {
                asyncResult.IsCompleted = true;
                asyncResult.CompletedSynchronously = true;
                return asyncResult;
            }
            IPriorityQueueHandle<Prio<Request>> handle = null;
            // Context must be non-null here; its Priority orders the request in the queue, lower
            // values running first.
            var newsPrio = new Prio<Request>(readRequest, readRequest.Context.Priority);
            lock (_RequestQueueLock)
            {
                if (RequestQueue.Add(ref handle, newsPrio))
                {
                    // The handle is stored on the entry so CancelRequests can later delete this one
                    // entry from the heap.
                    newsPrio.Handle = handle;
                }
            }

            return asyncResult;
        }

        /// <summary>
        /// Reads the specified itemsToRead.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The itemsToRead.</param>
        /// <param name="values">The values.</param>
        /// <param name="diagnosticInfos">The diagnostic infos.</param>
        /// <returns>A status code.</returns>
        public virtual StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos)
        {
            // The base device cannot read; derived data sources override this overload to talk to
            // the channel.
            values = null;
            diagnosticInfos = null;
            return StatusCode.Bad;
        }

        /// <summary>
        /// Reads the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToRead">The item to read.</param>
        /// <param name="resultValue">The result value.</param>
        /// <param name="diagnosticInfo">The diagnostic info.</param>
        /// <returns>A status code.</returns>
        public virtual StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo)
        {
             StatusCode code = StatusCode.Bad;
             resultValue = null;
             diagnosticInfo = null;

             ItemValueResultCollection resultValues = null;
             DiagnosticInfoCollection diagnosticInfoCollection = null;
             ItemCollection itemsToRead = new ItemCollection();
             itemsToRead.Add(itemToRead);

             code = Read(context, itemsToRead, out resultValues, out diagnosticInfoCollection);
             // Only the first result and diagnostic are returned, since exactly one item was asked
             // for.
             if (resultValues != null && resultValues.Count() >= 1)
             {
                 resultValue = resultValues.FirstOrDefault();
             }

             if (diagnosticInfoCollection != null && diagnosticInfoCollection.Count() >= 1)
             {
                 diagnosticInfo = diagnosticInfoCollection.FirstOrDefault();
             }

             return code;
        }

        /// <summary>
        /// Reads the async.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToRead">The item to read.</param>
        /// <param name="deviceReadcallback">The device readcallback.</param>
        /// <returns>An asynchronous result.</returns>
        public virtual IAsyncResult ReadAsync(OperationContext context, Item itemToRead, DeviceReadCallback deviceReadcallback)
        {
            ItemCollection itemsToRead = new ItemCollection();
            itemsToRead.Add(itemToRead);

            return ReadAsync(context, itemsToRead, deviceReadcallback);
        }

        /// <summary>
        /// Writes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <param name="results">The results.</param>
        /// <param name="diagnosticInfos">The diagnostic infos.</param>
        /// <returns>A status code.</returns>
        public virtual StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos)
        {
            // Leaves both arrays untouched and reports Bad; derived data sources override this to
            // write to the device.
            return StatusCode.Bad;
        }

        /// <summary>
        /// Writes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="result">The result.</param>
        /// <param name="diagnosticInfo">The diagnostic info.</param>
        /// <returns>A status code.</returns>
        public virtual StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode code = StatusCode.Bad;

            // Arrays of length 1 hold the single result; an implementation that replaces them with
            // empty arrays leaves result and diagnosticInfo null.
            ItemResult[] results = new ItemResult[1];
            DiagnosticInfo[] diagnosticInfos = new DiagnosticInfo[1];
            result = null;
            diagnosticInfo = null;

            ItemValueCollection itemsToWrite = new ItemValueCollection();
            itemsToWrite.Add(itemToWrite);

            code = Write(context, itemsToWrite, ref results, ref diagnosticInfos);

            if (results != null && results.Count() >= 1)
            {
                result = results.FirstOrDefault();
            }

            if (diagnosticInfos != null && diagnosticInfos.Count() >= 1)
            {
                diagnosticInfo = diagnosticInfos.FirstOrDefault();
            }

            return code;
        }

        /// <summary>
        /// Writes the asynchronous.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <param name="deviceReadcallback">The device readcallback.</param>
        /// <returns>An asynchronous result.</returns>
        public IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback deviceReadcallback)
        {
            DeviceReadWriteAsyncResult asyncResult = new DeviceReadWriteAsyncResult();

            WriteRequest writeRequest = new WriteRequest();
            writeRequest.Context = context;
            writeRequest.ItemsToWrite = itemsToWrite;
            writeRequest.Callback = deviceReadcallback;
            writeRequest.AsyncResult = asyncResult;
            // Like ReadAsync, a null or empty list completes synchronously and no callback is
            // called.
            if (itemsToWrite == null)
            {
                asyncResult.IsCompleted = true;
                asyncResult.CompletedSynchronously = true;
                return asyncResult;
            }
            if (itemsToWrite.Count == 0)
            {
                asyncResult.IsCompleted = true;
                asyncResult.CompletedSynchronously = true;
                return asyncResult;
            }

            IPriorityQueueHandle<Prio<Request>> handle = null;
            // Writes and reads share one queue, so the order between them is set only by their
            // priorities and by the heap.
            var writePrio = new Prio<Request>(writeRequest, writeRequest.Context.Priority);
            lock (_RequestQueueLock)
            {
                if (RequestQueue.Add(ref handle, writePrio))
                {
                    writePrio.Handle = handle;
                }
            }

            return asyncResult;
        }

        /// <summary>
        /// Writes the asynchronous.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="deviceReadcallback">The device readcallback.</param>
        /// <returns>An asynchronous result.</returns>
        public IAsyncResult WriteAsync(OperationContext context, ItemValue itemToWrite, DeviceWriteCallback deviceReadcallback)
        {
            ItemValueCollection itemsToWrite = new ItemValueCollection();
            itemsToWrite.Add(itemToWrite);

            return WriteAsync(context, itemsToWrite, deviceReadcallback);
        }

        /// <summary>
        /// Cancels the request.
        /// </summary>
        /// <param name="result">The result.</param>
        public void CancelRequest(IAsyncResult result)
        {
            DeviceReadWriteAsyncResult deviceResult = result as DeviceReadWriteAsyncResult;

            if (deviceResult != null)
            {
                // This only sets the flag: a queued request is skipped when the worker reaches it,
                // and a request already running just loses its callback. IsCompleted is not set
                // here.
                deviceResult.CancelRequest = true;
            }
        }

        /// <summary>
        /// Cancels the requests.
        /// </summary>
        /// <param name="sessionID">The session ID.</param>
        public virtual void CancelRequests(Guid sessionID)
        {
            // Matching requests are copied to a list first because they are deleted from the heap
            // below, which cannot be done while enumerating it.
            lock (_RequestQueueLock)
            {
                List<Prio<Request>> cancelRequests = RequestQueue.Where(R => R.data.Context.SessionID == sessionID).ToList();
                if (cancelRequests != null)
                {
                    foreach (Prio<Request> request in cancelRequests)
                    {
                        if (request != null)
                        {
                            request.data.AsyncResult.CancelRequest = true;
                            request.data.AsyncResult.IsCompleted = true;
                            // Deletion goes by the handle saved at enqueue time, so each entry must
                            // have a valid handle.
                            RequestQueue.Delete(request.Handle);
                        }
                    }
                }
            }

            Request current = CurrentRequest;
            if (current != null && current.Context != null && current.Context.SessionID == sessionID)
            {
                // The running request is flagged only when it belongs to this session, so it
                // loses its callback.
                current.AsyncResult.CancelRequest = true;
            }

            if (Channel != null)
            {
                // The cancel is passed on to the channel so it can drop that session's work queued
                // there.
                Channel.CancelRequests(sessionID);
            }
        }

        /// <summary>
        /// Gets the channel traffic data.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="count">The count.</param>
        /// <returns>A list of IO buffers.</returns>
        public virtual List<IOBuffer> GetChannelTrafficData(int position, int count)
        {
            if (_Channel != null)
            {
                return _Channel.GetChannelTrafficData(position, count);
            }
            
            return null;
        }

        /// <summary>
        /// Gets the channel traffic data.
        /// </summary>
        /// <param name="startTicks">The start ticks.</param>
        /// <param name="endTicks">The end ticks.</param>
        /// <returns>A list of IO buffers.</returns>
        public List<IOBuffer> GetChannelTrafficData(long startTicks, long endTicks)
        {
            if (_Channel != null)
            {
                return _Channel.GetChannelTrafficData(startTicks, endTicks);
            }
            
            return null;
        }

        /// <summary>
        /// Executes the task.
        /// </summary>
        /// <param name="taskName">The task name.</param>
        /// <returns>One diagnostic info with the task id placed in diagnostic info message or null (which means task execution was failed).</returns>
        public virtual DiagnosticInfo ExecuteTask(string taskName)
        {
            // The base class runs no tasks; null means the task did not start.
            return null;
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="taskID">The task ID.</param>
        /// <returns>The data.</returns>
        public virtual object GetData(string taskID)
        {
            return null;
        }

        /// <summary>
        /// Gets the task status.
        /// </summary>
        /// <param name="taskID">The task ID.</param>
        /// <returns>The task status.</returns>
        public virtual DPITaskStatus GetTaskStatus(string taskID)
        {
            return DPITaskStatus.NotExist;
        }

        /// <summary>
        /// Gets the task.
        /// </summary>
        /// <param name="taskID">The task ID.</param>
        /// <returns>A task.</returns>
        public virtual DPITask GetTask(string taskID)
        {
            return null;
        }

        /// <summary>
        /// Closes the task.
        /// </summary>
        /// <param name="taskID">The task ID.</param>
        /// <returns>If set to <c>true</c> task.</returns>
        public virtual bool CloseTask(string taskID)
        {
            // True is returned even when no such task exists.
            return true;
        }

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the specified disposing.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The worker is signalled to stop and waited for, so it no longer touches the
                // queue or the current request when they are disposed below.
                _Isstopped = true;
                Thread worker = _AsyncThread;
                if (worker != null && worker != Thread.CurrentThread)
                {
                    worker.Join();
                }

                DisposeRequestQueue();

                // FDAConfiguration is the same object as DeviceConfiguration, so it is disposed
                // twice here; its Dispose must tolerate a second call.
                if (FDAConfiguration != null)
                {
                    FDAConfiguration.Dispose();
                }

                if (DeviceConfiguration != null)
                {
                    DeviceConfiguration.Dispose();
                    DeviceConfiguration = null;
                }

                if (_Tasks != null)
                {
                    _Tasks.Clear();
                    _Tasks = null;
                }

                if (DeviceDefinition != null)
                {
                    DeviceDefinition.Dispose();
                    DeviceDefinition = null;
                }

                if (DataSourceDefinition != null)
                {
                    DataSourceDefinition.Dispose();
                    DataSourceDefinition = null;
                }

                // The channel is disposed here, which is separate from ReleaseChannel in
                // Disconnect.
                if (_Channel != null)
                {
                    _Channel.Dispose();
                    _Channel = null;
                }

                if (ConnectionProperties != null)
                {
                    ConnectionProperties.Dispose();
                    ConnectionProperties = null;
                }
            }
        }

        /// <summary>
        /// Disposes the request queue.
        /// </summary>
        private void DisposeRequestQueue()
        {
            if (CurrentRequest != null)
            {
                // The last request is disposed after the worker has finished with it.
                CurrentRequest.Dispose();
                CurrentRequest = null;
            }

            if (RequestQueue != null)
            {
                while (RequestQueue.Count > 0)
                {
                    Prio<Request> nextRequest = RequestQueue.DeleteMin();
                    if (nextRequest != null && nextRequest.data != null)
                    {
                        nextRequest.data.Dispose();
                        nextRequest = null;
                    }
                }
                // Once set to null, any later ReadAsync, WriteAsync, Stop or CancelRequests throws
                // a NullReferenceException on the queue.
                RequestQueue = null;
            }
        }

        #endregion
    }
}
