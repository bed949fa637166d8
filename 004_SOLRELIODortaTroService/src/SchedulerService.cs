/*
 * Hosts one shared WCF service object that manages scheduled tasks, relays status updates to
 * registered client callbacks, opens device connections and serves reads and writes on them, tests
 * report storage targets, and sends notification mail. Status updates enter through
 * MVStatusUpdate, which queues them in a priority heap; a timer drains the heap and pushes each
 * update to every open callback channel, dropping channels that are closed or fail. The heap and
 * the callback list share one lock. Task edits go to a TaskScheduler loaded from
 * TaskDefinitions.xml. Connect builds an application object per device and stores it in
 * _DPIApplications under a connection id, which Read, Write, GetDevice and Disconnect look up, so
 * a successful Connect must come first.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using C5;
using SOLRELIO.Core;
using SOLRELIO.DortaTro.Service.Task;
using SOLRELIO.Client;
using System;
using System.ServiceModel;
using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.Network;
using SOLRELIO.Common;
using System.Xml;
using System.ComponentModel;
using System.Xml.XPath;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.Net.Mail;
using DPI.Localization;
using System.Net.FtpClient;
using SOLRELIO.Data;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Net;
using NLog;
using System.Linq;
using System.Text;
using OperationContext = SOLRELIO.Common.OperationContext;
namespace SOLRELIO.DortaTro.Service
{
    #region TEST

    /// <summary>
    /// One instance serves every client and calls may run in parallel, so the request queue and the
    /// callback list are only touched under _RequestQueueLock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    class SchedulerService : ISchedulerService, IDisposable 
    {
        /// <summary>
        /// Signature for MVStatusRequested handlers; RequestTaskStatus passes the requested tag
        /// through unchanged.
        /// </summary>
        public delegate void MVStatusRequestEventHandler(string amsTag);

        private static readonly Logger _Log = LogManager.GetLogger("SchedulerService");
        /// <summary>
        /// Loaded from TaskDefinitions.xml in Initialize; every task operation in this class
        /// delegates to it, and AddOrUpdateTaskList writes it back to that same file.
        /// </summary>
        private Task.TaskScheduler _TaskScheduler;
        /// <summary>
        /// Backing field for ResourceProvider; filled on first get unless a value is assigned
        /// through the setter before that.
        /// </summary>
        private IResourceProvider _ResourceProvider;
        /// <summary>
        /// Drives delivery of queued status updates. No Interval is set, so it runs at the
        /// System.Timers.Timer default period; its handler stops and restarts it so two passes
        /// never overlap.
        /// </summary>
        private System.Timers.Timer _CallBackTimer;
        /// <summary>
        /// Pending status updates ordered by the priority of each request's OperationContext; the
        /// C5 IntervalHeap gives DeleteMin for the next item and handle-based Delete for
        /// cancellation.
        /// </summary>
        private IPriorityQueue<Prio<CallbackMVStatusUpdate>> _RequestQueue;
        /// <summary>
        /// One lock for both _RequestQueue and CallbackList. Monitor locks are reentrant, so the
        /// timer handler can call GetNextRequest while it already holds this lock.
        /// </summary>
        private object _RequestQueueLock;

        /// <summary>
        /// The object created here is discarded when Initialize assigns the settings loaded from
        /// GlobalSettingsDef.xml.
        /// </summary>
        public GlobalSettings GlobalSettings = new GlobalSettings();
        /// <summary>
        /// Set through SetAMSUserName and copied into each new connection's identity in Connect;
        /// stays empty until that call.
        /// </summary>
        private String AMSUserName = String.Empty;
        public EventWaitHandle AutoResetEvent = new AutoResetEvent(true);

        /// <summary>
        /// Stays false until the end of Initialize, which sets it true only after every loading
        /// step succeeded; afterwards only SetSchedulerSate changes it.
        /// </summary>
        public bool IsSchedulerEnabled
        {
            get;
            set;
        }

        public IResourceProvider ResourceProvider
        {
            get
            {
                // Built on first access: find the folder of the running assembly, open the package
                // there, then load the language file chosen by the Language entry of the service
                // settings file.
                if (_ResourceProvider == null)
                {
                    // CodeBase is a file URI; wrapping it in Uri and taking LocalPath turns it
                    // into an ordinary path, and GetDirectoryName drops the assembly file name.
                    string strAppPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                    // Any remaining file:\ prefix is stripped so the package receives a plain
                    // directory path.
                    if (strAppPath.Contains("file:\\"))
                    {
                        strAppPath = strAppPath.Replace("file:\\", "");
                    }
                    DPIPackage dpiSnapOnMVPackage = new DPIPackage(strAppPath);
                    _ResourceProvider = new ResourceProvider() { Package = dpiSnapOnMVPackage };
                    // The common application data folder is concatenated, not combined, with the
                    // relative path, so the leading backslash in the literal supplies the
                    // separator.
                    string serviceSettingsPath = (Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.Combine("\\GALRAVIO\\AMS Snap-On\\Meter Verification", "Settings.ini"));
                    IniFile svcIniFile = new IniFile(serviceSettingsPath);
                    // Culture ID used when the Language entry is missing or empty.
                    int cultureID = 1033;
                    string strCulture = svcIniFile.ReadValue("General", "Language");
                    if (!string.IsNullOrEmpty(strCulture))
                    {
                        // A non-numeric value or one beyond Int16 range throws here, and nothing
                        // in this getter catches it.
                        cultureID = Convert.ToInt16(strCulture);
                    }
                    // With culture 1031 the relative path is
                    // AppData\Languages\1031\Application.lang, resolved against the package
                    // folder.
                    string strResourceFilePath = dpiSnapOnMVPackage.GetFileAbsoultePath(string.Format(@"AppData\Languages\{0}\Application.lang", cultureID));
                    // A failed load is only logged. The provider is still kept and returned, and
                    // since the field is no longer null, the load is not retried on later
                    // accesses.
                    if (!_ResourceProvider.Load(strResourceFilePath))
                    {
                        _Log.Error(string.Format("Scheduler Service::LoadResourceFile: Failed to load the resource file for the language ID {0}", cultureID));
                    }
                }
                return _ResourceProvider;
            }
            set { _ResourceProvider = value; }
        }

        /// <summary>
        /// The queue and its lock must exist before the timer starts, because the elapsed handler
        /// locks on _RequestQueueLock and reads _RequestQueue. The timer is started before
        /// Initialize, so delivery passes can already run while settings and tasks load.
        /// </summary>
        public SchedulerService()
        {
            _RequestQueue = new IntervalHeap<Prio<CallbackMVStatusUpdate>>();
            _RequestQueueLock = new object();
            _CallBackTimer = new System.Timers.Timer();
            _CallBackTimer.Elapsed += new System.Timers.ElapsedEventHandler(_CallbackTimer);
            _CallBackTimer.Start();
            Initialize();
        }

        /// <summary>
        /// Drains the whole queue in one pass: each update goes to every callback whose channel is
        /// Opened, and channels that are not open or that throw are collected and removed after
        /// that update's fan-out. The lock is held for the entire pass, so RegisterCallback,
        /// UnRegisterCallback, AddRequest and CancelRequests wait until it ends.
        /// </summary>
        private void _CallbackTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped first so that, with AutoReset on, the next tick cannot re-enter a slow pass;
            // it is restarted at the end of the locked block.
            _CallBackTimer.Stop();
            lock (_RequestQueueLock)
            {
                if (_RequestQueue != null)
                {
                    while (_RequestQueue.Count > 0)
                    {
                        // Null only when the queue was empty or the heap held a null wrapper; the
                        // loop then re-checks Count.
                        CallbackMVStatusUpdate query = GetNextRequest();
                        if (query != null)
                        {
                            // Dead channels are gathered separately because removing from
                            // CallbackList inside its own ForEach would break that iteration.
                            List<ICallbacks> removeCallbacks = new List<ICallbacks>();
                            CallbackList.ForEach(item =>
                            {
                                // A client that has gone away is dropped, so the others keep
                                // getting their updates (under Mono its channel stays Opened and throws).
                                try
                                {
                                    if (((ICommunicationObject)item).State == CommunicationState.Opened)
                                        item.MVStatusUpdate(query.MVTaskDef, query.Message, query.Progress, query.StatusCode);
                                    else
                                        removeCallbacks.Add(item);
                                }
                                catch (Exception)
                                {
                                    removeCallbacks.Add(item);
                                }
                            });
                            if (removeCallbacks.Count > 0)
                            {
                                removeCallbacks.ForEach(x => { CallbackList.Remove(x); });
                            }
                        }
                    }
                }
                _CallBackTimer.Start();
            }
        }

        /// <summary>
        /// Loads global settings and the task list from the common application data folder, hands
        /// this service instance to the task scheduler and then to the old-file converter, and
        /// finally enables scheduling. Exceptions from any step propagate out of the constructor
        /// and leave IsSchedulerEnabled false.
        /// </summary>
        private void Initialize()
        {
            this.GlobalSettings = GlobalSettings.FromXMLFile(Global.GetCommonAppDataPath("GlobalSettingsDef.xml"));

            _TaskScheduler = Task.TaskScheduler.FromXMLFile(Global.GetCommonAppDataPath("TaskDefinitions.xml"));
            _TaskScheduler.Initialize(this);

            ConvertOldXmlFiles convertOldXmlFiles = new ConvertOldXmlFiles();
            convertOldXmlFiles.Initialize(this);
            
            IsSchedulerEnabled = true;
        }

        /// <summary>
        /// Any Context already on the update is replaced by a fresh OperationContext, whose
        /// Priority orders the update in the heap and whose SessionID CancelRequests matches on.
        /// </summary>
        protected void AddRequest(CallbackMVStatusUpdate query)
        {            
            IPriorityQueueHandle<Prio<CallbackMVStatusUpdate>> handle = null;
            query.Context = new OperationContext();
            Prio<CallbackMVStatusUpdate> secondRequest = new Prio<CallbackMVStatusUpdate>(query, query.Context.Priority);
            lock (_RequestQueueLock)
            {                
                // When the heap accepts the item it fills in a handle, which is kept on the
                // wrapper so CancelRequests can delete that exact entry later.
                if (_RequestQueue.Add(ref handle, secondRequest))
                {
                    secondRequest.Handle = handle;
                }
            }
        }

        /// <summary>
        /// Returns null on an empty queue instead of calling DeleteMin, which raises an exception
        /// on an empty C5 heap.
        /// </summary>
        protected CallbackMVStatusUpdate GetNextRequest()
        {
            CallbackMVStatusUpdate query = null;
            lock (_RequestQueueLock)
            {                
                if (_RequestQueue.Count <= 0)
                {                    
                    return query;
                }
                // DeleteMin removes the entry ranked lowest by Prio's comparison.
                Prio<CallbackMVStatusUpdate> secondRequest = _RequestQueue.DeleteMin();
                if (secondRequest != null)
                {
                    query = secondRequest.data;
                }
            }
            return query;
        }

        /// <summary>
        /// Removes every queued update whose context carries the given session ID. Matches are
        /// first copied into a list, because deleting from the heap while enumerating it would
        /// break the enumeration; each one is then removed through the handle stored in AddRequest.
        /// </summary>
        public void CancelRequests(Guid sessionID)
        {
            lock (_RequestQueueLock)
            {                
                List<Prio<CallbackMVStatusUpdate>> secondRequests = _RequestQueue.Where<Prio<CallbackMVStatusUpdate>>(R => R.data.Context.SessionID == sessionID).ToList();
                if (secondRequests != null)
                {
                    foreach (Prio<CallbackMVStatusUpdate> prioritizedRequest in secondRequests)
                    {
                        if (((prioritizedRequest != null) && (prioritizedRequest.data != null)) && (((CallbackMVStatusUpdate)prioritizedRequest.data) != null))
                        {
                            CallbackMVStatusUpdate secondRequest = prioritizedRequest.data;
                            if (secondRequest != null)
                            {
                                _RequestQueue.Delete(prioritizedRequest.Handle);
                            }
                        }
                    }
                }
            }

        }

        //Clients will call this function to get callback
        public bool RegisterCallback()
        {
            // Must run inside a WCF operation on a duplex channel: outside one,
            // OperationContext.Current is null, the resulting exception is caught and false is
            // returned. Taking the shared lock makes registration wait while a delivery pass is
            // running.
            lock (_RequestQueueLock)
            {
                try
                {
                    ICallbacks callback = System.ServiceModel.OperationContext.Current.GetCallbackChannel<ICallbacks>();

                    // Duplicates are judged by IsSameClient, so a second registration from the
                    // same session keeps a single entry.
                    if (!CallbackList.Any(item => IsSameClient(item, callback)))
                        CallbackList.Add(callback);
                }
                catch (Exception)
                { return false; }
            }
            return true;
        }

        /// <summary>
        /// Registered duplex channels; in this class they are read and changed only under
        /// _RequestQueueLock.
        /// </summary>
        private List<ICallbacks> CallbackList = new List<ICallbacks>();

        /// <summary>
        /// A client is known by its session: the callback channel object handed out for it may
        /// differ from call to call.
        /// </summary>
        private static bool IsSameClient(ICallbacks registered, ICallbacks callback)
        {
            // ReferenceEquals is tried first; otherwise both channels are cast to IContextChannel.
            // A channel lacking that interface throws InvalidCastException, which RegisterCallback
            // and UnRegisterCallback turn into a false result.
            return ReferenceEquals(registered, callback) ||
                ((IContextChannel)registered).SessionId == ((IContextChannel)callback).SessionId;
        }

        /// <summary>
        /// Raised by RequestTaskStatus with an AMS tag; no handler is attached anywhere in this
        /// class.
        /// </summary>
        public event MVStatusRequestEventHandler MVStatusRequested;

        //Clients will call this when they don't need callback
        public bool UnRegisterCallback()
        {
            lock (_RequestQueueLock)
            {
                try
                {
                    ICallbacks callback = System.ServiceModel.OperationContext.Current.GetCallbackChannel<ICallbacks>();

                    // Removes every entry for the caller's session, so duplicate entries go
                    // together; failure to obtain the channel returns false.
                    CallbackList.RemoveAll(item => IsSameClient(item, callback));
                }
                catch (Exception)
                { return false; }
            }
            return true;
        }
        
        /// <summary>
        /// Asks for AMSDeviceList.xml to be refreshed, then reads that file and returns the Device
        /// entries whose Manufacturer equals one of two accepted strings. Any read or parse error
        /// is logged and the entries collected so far are returned, so a missing file yields an
        /// empty list.
        /// </summary>
        public AMSDeviceInfoList GetAvailableDeviceList()
        {
            _Log.Debug("GetAvailableDeviceList function called");
            bool success = AMSDeviceList.GetDeviceListFromAMS();
            AMSDeviceInfoList deviceList = new AMSDeviceInfoList();
            // Child elements whose attributes are also merged into each device, read in this
            // order.
            string[] requiredAttributes = { "SN"};

            try
            {
                using (XmlReader reader = XmlReader.Create(SnapOnApplication.GetCommonAppDataPath(@"\AMSDeviceList.xml")))
                {
                    while (reader.Read())
                    {
                        if (reader.IsStartElement("Device"))
                        {
                            AMSDeviceInfo info = new AMSDeviceInfo();
                            //get all attribute
                            while (reader.MoveToNextAttribute())
                            {
                                // Every attribute of the Device element is copied into the info by
                                // name through its string indexer; a later write of the same name
                                // overwrites an earlier one.
                                info[reader.Name] = reader.Value;
                            }

                            info.DeviceProperty = new AMSDeviceInfoProperty();
                            // Moves from the Device start tag into its content before searching
                            // for the child elements.
                            reader.ReadStartElement();

                            foreach (string attribute in requiredAttributes)
                            {
                                // ReadToFollowing moves forward to the next element of that name,
                                // and its attributes are merged into the same info.
                                reader.ReadToFollowing(attribute);
                                while (reader.MoveToNextAttribute())
                                {
                                    info[reader.Name] = reader.Value;
                                }
                            }
                            // for use in combox need to send some display name...
                            info.AMSTagDisplay = string.Format("{0} -- {1}", info.Protocol, info.AMSTag);
                            // Only exact matches of the two literal manufacturer strings are
                            // returned; other spellings or casing are left out. The display text
                            // set just above has the form "HART -- FT-101" for protocol HART and
                            // tag FT-101.
                            if (info.Manufacturer == "Micro Motion" || info.Manufacturer == "Micro Motion, Inc.")
                            {
                                deviceList.Add(info);
                            }
                        }                        
                    }                    
                }
            }
            catch (Exception ex)
            {                
                _Log.Error(string.Format("Error while reading AMSDeviceList.xml file {0}",ex));
            }            
            return deviceList;
        }

        /// <summary>
        /// Each incoming task is matched against the scheduler's triggers by ID: a match is
        /// updated, otherwise the task is added. The task file is saved once after the loop
        /// whatever the results, and the return value reflects only the status of the last task
        /// processed. An empty list saves the file and returns true.
        /// </summary>
        public bool AddOrUpdateTaskList(SnapOnTaskDefinitionList mvTaskList)
        {
            _Log.Debug("AddOrUpdateTaskList function called");
            int statusCode = 0;
            foreach (SnapOnTaskDefinition task in mvTaskList)
            {
                bool bIsFound = false;
                // Linear scan that stops at the first trigger with the same ID.
                foreach (SnapOnTaskDefinition item in _TaskScheduler.TriggerItems)
                {
                    if (item.ID == task.ID)
                    {
                        bIsFound = true;
                        break;
                    }
                }
                if (bIsFound)
                {
                    statusCode = _TaskScheduler.UpdateTrigger(task);
                }
                else
                {
                    statusCode = _TaskScheduler.AddTrigger(task);
                }
            }

            _TaskScheduler.SaveTasksToFile(Global.GetCommonAppDataPath("TaskDefinitions.xml"));

            // A negative status means failure; zero or positive counts as success.
            if (statusCode < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds a trigger without calling SaveTasksToFile; negative status from the scheduler maps
        /// to false.
        /// </summary>
        public bool AddTask(SnapOnTaskDefinition mvTask)
        {
            _Log.Debug("AddTask function called");
            int success = _TaskScheduler.AddTrigger(mvTask);
            if (success < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the scheduler's result directly and does not call SaveTasksToFile.
        /// </summary>
        public bool RemoveTask(string taskID)
        {
            _Log.Debug("RemoveTask function called");            
            bool success = _TaskScheduler.RemoveTrigger(taskID);

            return success;
        }

        /// <summary>
        /// Updates a trigger without calling SaveTasksToFile; negative status maps to false.
        /// </summary>
        public bool UpdateTask(SnapOnTaskDefinition mvTask)
        {
            _Log.Debug("UpdateTask function called");
            int success = _TaskScheduler.UpdateTrigger(mvTask);
            if (success < 0)
            {
                return false;
            }

            return true;
            
        }

        /// <summary>
        /// Hands the new definition to the GlobalSettings object loaded in Initialize.
        /// </summary>
        public void UpdateGlobalSettings(GlobalSettingsDefinition globalSettins)
        {
            _Log.Debug("UpdateGlobalSettings function called");
            this.GlobalSettings.UpdateGlobalSettingsDefinition(globalSettins);
        }

        /// <summary>
        /// Also used by the GetUpdated... methods to fetch the stored version of a task by ID.
        /// </summary>
        public SnapOnTaskDefinition GetTask(string taskID)
        {
            _Log.Debug("GetTask function called");

            return _TaskScheduler.GetTask(taskID);
        }

        public SnapOnTaskDefinitionList GetTasksList()
        {
            _Log.Debug("GetTasksList function called");

            return _TaskScheduler.GetTasksList();            
        }

        void Run(ICallbacks callback)
        {
            try
            {
                for (int i = 0; i < 30; i++)
                {
                    Thread.Sleep(1000);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Checks a local or network folder by creating it if needed, writing an empty
        /// MVTestFile.txt and deleting it again. A create or write failure returns false with a
        /// localized message picked by GetExceptionMsg for the given source type; a failed delete
        /// is only logged and still returns true.
        /// </summary>
        public bool TestSaveReportToFolder(string filePath, int Source, out string ExceptionMessage)
        {
            DPI.Log.Debug(string.Format("SchedulerService->TestSaveReportToFolder: Test file storage, path = {0}", filePath));
            ExceptionMessage = string.Empty;
            // Trimmed before use; a null path throws here, outside the try, and reaches the
            // caller.
            filePath = filePath.Trim();
            try
            {
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }
                // File.CreateText truncates any existing MVTestFile.txt, and closing the writer at
                // once leaves the file empty.
                using (TextWriter writer = File.CreateText(filePath + @"\MVTestFile.txt"))
                {
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                DPI.Log.Error(string.Format("SchedulerService->TestSaveReportToFolder: Exception occured while file write operation. {0}", ex));
                
                ExceptionMessage = GetExceptionMsg(ex, Source);                
                return false;
            }
            try
            {
                File.Delete(filePath + @"\MVTestFile.txt");
            }
            catch (Exception ex)
            {
                DPI.Log.Error(string.Format("SchedulerService->TestSaveReportToFolder: Exception occured while file delete operation. {0}", ex));
            }
            return true;
        }

        /// <summary>
        /// Checks an FTP target by connecting with the given host, port and credentials, creating
        /// the folder if missing, writing an empty file and deleting it again. Unlike the folder
        /// test, a failed delete here returns false, and ExceptionMessage stays empty in that case.
        /// </summary>
        public bool TestSaveReportinFTP(string Path, string Host, string port, string UserName, string Password, int Source, out string ExceptionMessage)
        {
            DPI.Log.Debug(string.Format("SchedulerService->TestSaveReportinFTP: Test file storage on FTP, path = {0}, host = {1}, port = {2}, UserName = {3}", Path, Host, port, UserName));
            ExceptionMessage = string.Empty;
            string filename = "/MVTestFile.txt";
            using (FtpClient client = new FtpClient())
            {
                try
                {
                    client.Host = Host;
                    // TryParse leaves p at 0 when the port text does not parse, and that 0 is
                    // assigned to the client.
                    int p = 0;
                    Int32.TryParse(port, out p);
                    client.Port = p;
                    client.Credentials = new NetworkCredential(UserName, Password);
                    
                    Path = Path.Trim();
                    // Connection, login and folder errors thrown by these calls are mapped by
                    // GetExceptionMsg; for example an FtpCommandException becomes the
                    // InvalidFTPCredentials message.
                    if (!client.DirectoryExists(Path))
                    {
                        DPI.Log.Debug("SchedulerService->TestSaveReportinFTP: FTP connection established, Creating target folder");
                        client.CreateDirectory(Path);
                        DPI.Log.Debug("SchedulerService->TestSaveReportinFTP: FTP folder created!");
                    }
                    DPI.Log.Debug("SchedulerService->TestSaveReportinFTP: Writing sample file to target folder!");
                    // Folder and file name are joined with "/", so a Path of /reports gives
                    // /reports/MVTestFile.txt; opening and closing the stream leaves an empty
                    // file.
                    using (System.IO.Stream outStream = client.OpenWrite(Path + filename))
                    {
                        outStream.Close();
                    }
                }
                catch (Exception ex)
                {
                    DPI.Log.Error(string.Format("SchedulerService->TestSaveReportinFTP: Exception occured while file write operation. {0}", ex));
                    
                    ExceptionMessage = GetExceptionMsg(ex,Source);
                    return false;
                }
                try
                {
                    client.DeleteFile(Path + @"/MVTestFile.txt");
                }
                catch (Exception ex)
                {
                    DPI.Log.Error(string.Format("SchedulerService->TestSaveReportinFTP: Exception occured while file delete operation. {0}", ex));
                    return false;
                }
            }            
            return true;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Only queues the update and returns true at once; clients receive it on the next timer
        /// pass.
        /// </summary>
        public Boolean MVStatusUpdate( CallbackMVStatusUpdate mvStatus)
        {
            AddRequest(mvStatus);
            return true;
        }

        // Added for Services
        public Dictionary<string, SOLRELIOServiceApplication> _DPIApplications = new Dictionary<string, SOLRELIOServiceApplication>();

        /// <summary>
        /// Parses the connection string into named properties, builds the application object and
        /// device identity, creates a HART or FF data source, looks up the device definition,
        /// connects a channel to the plant server, then builds the device and stores the
        /// application under the connection id. Each early failure returns Bad; after a failed
        /// channel connect the data source is stopped and disconnected first.
        /// </summary>
        public WcfDiagnosticInfo Connect(WcfOperationContext context, string connectionString, out string connectionId)
        {
            IAMSDataSource dataSource = null;
            connectionId = "";

            NamedProperties properties = NamedProperties.Split(connectionString);
            // An already connected device is refused, but connectionId still carries the requested
            // raw ID.
            if (_DPIApplications.ContainsKey(properties["AMSDeviceID"]))
            {
                connectionId = properties["AMSDeviceID"];
                DPI.Log.Error(string.Format("SchedulerService->Connect: Connection id = {0} already present in DPIApplication dictionary", connectionString));
                return new WcfDiagnosticInfo(WcfStatusCode.Bad);
            }
            AMSChannelMaster channel = null;

            SOLRELIOServiceApplication app = new SOLRELIOServiceApplication(Global.Path, 1033);
            app.AMSDeviceTag = properties["AMSTag"];

            AMSDeviceIdentity identity = new AMSDeviceIdentity();
            identity.AMSUserName = AMSUserName;
            identity.AMSTag = properties["AMSTag"];
            identity.DeviceType = properties["Protocol"];
            identity.AMSDeviceID = properties["AMSDeviceID"];
            // The same vendor code is also written into properties as the string "31" below, so
            // both must change together.
            identity.VendorCode = 31;
            identity.VendorName = properties["VENDOR_NAME"];
            identity.Port = "PORT";
            identity.DeviceName = properties["DEVICE_NAME"];
            // Computed from the raw AMSDeviceID before the properties entry is rewritten below;
            // see ParseAndGetDeviceTypeCode.
            identity.DeviceTypeCode = ParseAndGetDeviceTypeCode(identity.AMSDeviceID, identity.DeviceType);
            string version = properties["VERSION"];
            // A VERSION value that is not an integer throws FormatException, which Connect does
            // not catch.
            identity.SoftwareRevision = System.Convert.ToInt32(version);
            identity.PlantServer = properties["PlantServerName"];
            properties["VENDOR"] = "31";
            // The properties entry is rewritten into a path form: ID X becomes /DeviceId/X/Param/
            // for HART and /DeviceId/X/BLOCK/ for FF. The channel, dictionary key and returned
            // connectionId all use this rewritten value.
            if (identity.DeviceType == "HART")
            {
                properties["AMSDeviceID"] = "/DeviceId/" + properties["AMSDeviceID"] + "/Param/";
                dataSource = new AMSHartDataSource(properties, app);
            }
            if (identity.DeviceType == "FF")
            {
                properties["AMSDeviceID"] = "/DeviceId/" + properties["AMSDeviceID"] + "/BLOCK/";
                dataSource = new AMSDataSource(properties, app);
            }
            
            // Lookup keys are the vendor code, device type code and revision as decimal strings
            // plus the lower-cased protocol, for example "31", "60", "5" and "hart".
            DeviceDefinition deviceDefinition = app.DeviceRegistry.Configuration.GetDeviceDefinition(identity.VendorCode.ToString(), identity.DeviceTypeCode.ToString(), identity.SoftwareRevision.ToString(), identity.DeviceType.ToLower());
            if (deviceDefinition == null)
            {
                connectionId = "";
                DPI.Log.Error(string.Format("SchedulerService->Connect: Configuration.GetDeviceDefinition returns null for parameters VendorCode {0}, DeviceTypeCode {1}, SoftwareRevision {2}, DeviceType {3}", identity.VendorCode, identity.DeviceTypeCode, identity.SoftwareRevision, identity.DeviceType));
                return new WcfDiagnosticInfo(WcfStatusCode.Bad);
            }
            // The definition's descriptor replaces the DEVICE_NAME taken from the connection
            // string.
            identity.DeviceName = deviceDefinition.Descriptor;
            DataSourceDefinition dataSourceDefinition = deviceDefinition.GetDataSource(properties["CONNECTION_TYPE"]);
            app.DataSource = dataSource;
            DeviceInformationDefinition deviceInformationDefinition = app.DeviceRegistry.Configuration.GetDeviceInformation(deviceDefinition.VendorCode, deviceDefinition.DeviceTypeCode, deviceDefinition.DeviceType);
            // Initialized from the definition before its paths are set and before the channel
            // exists; after a successful connect it is initialized again with the channel.
            dataSource.Initialize(deviceDefinition);
            dataSource.ConfigurationPath = app.Package.GetFileAbsoultePath(dataSourceDefinition.ConfigurationPath);
            dataSource.DDConfigurationPath = app.Package.GetFileAbsoultePath(deviceDefinition.ClientDeviceDefinition.DeviceConfigurationPath);
            
            channel = new AMSChannelMaster(properties["AMSDeviceID"]);
            
            // On a failed plant-server connect the data source is stopped, disconnected and
            // dropped; errors during that cleanup are only logged, Bad is returned either way, and
            // nothing is stored.
            if (!channel.Connect(identity.PlantServer))
            {
                try
                {
                    DPI.Log.Error("SchedulerService->Connect: OPC server connection failed...Disconnecting Datasource and other resources");
                    app.DataSource.Stop();
                    app.DataSource.Disconnect();
                    app.DataSource = null;
                    dataSource = null;
                    DPI.Log.Debug("SchedulerService->Connect: Resource cleanup completed!");
                }
                catch (Exception ex)
                {
                    DPI.Log.Error(string.Format("SchedulerService->Connect: Exception occured while cleaning datasource {0}!", ex));
                }
                return new WcfDiagnosticInfo(WcfStatusCode.Bad);
            }            
            dataSource.Initialize(channel);
            // HART frames pass through the raw-command group, registered once per connection.
            AMSHartDataSource hartDataSource = dataSource as AMSHartDataSource;
            if (hartDataSource != null)
            {
                hartDataSource.AddRawHartCmd();
            }

            // The data source is registered in the application's container before BuildDevice is
            // called, and the identity is attached afterwards.
            app.Container.RegisterInstance<IDataSource>(dataSource);
            app.BuildDevice();
            dataSource.Identity = identity;
            connectionId = properties["AMSDeviceID"];
            _DPIApplications[connectionId] = app;
            // Disconnect removes the entry only when ReferenceCount is 1, so each reference added
            // here is released by one Disconnect.
            app.AddReference();
            return new WcfDiagnosticInfo(WcfStatusCode.Good);
        }
        
        /// <summary>
        /// An unknown id returns a diagnostic built from -1 and changes nothing. For a known id the
        /// device is stopped and disconnected on every call and one reference released; the entry
        /// is removed when ReferenceCount is 1, checked before RemoveReference.
        /// </summary>
        public WcfDiagnosticInfo Disconnect(string connectionId)
        {
            if (!_DPIApplications.ContainsKey(connectionId))
            {
                _Log.Error(string.Format("SchedulerService->Disconnect: Connection id {0} is not available in app dictionary",connectionId));
                return new WcfDiagnosticInfo(-1);
            }
            SOLRELIOServiceApplication app = _DPIApplications[connectionId];
            if (app.ReferenceCount == 1)
            {
                _DPIApplications.Remove(connectionId);
                _Log.Debug(string.Format("SchedulerService->Disconnect: Connection id {0} is removed from app dictionary", connectionId));
            }
            app.Device.Stop();
            app.Device.Disconnect();
            app.RemoveReference();
            return new WcfDiagnosticInfo(1);
        }

        #region IDataSource Members

        /// <summary>
        /// Converts the WCF request types into internal ones, reads through the connection's data
        /// source and converts the results back. An unknown connection gets one
        /// UNCERTAIN_INVALID_CONNECTION result and diagnostic per requested item. Exceptions are
        /// logged and the last assigned status is returned, with outputs possibly still null.
        /// </summary>
        public WcfStatusCode Read(string connectionID, WcfOperationContext context, WcfItemCollection itemsToRead, out WcfItemValueResultCollection values, out WcfDiagnosticInfoCollection diagnosticInfo)
        {
            SOLRELIOServiceApplication dpiApplication;
            // Initial status returned when an exception escapes before the data source returns a
            // status.
            StatusCode statusCode = (StatusCode)5100;
            values = null;
            diagnosticInfo = null;
            try
            {
                if (!_DPIApplications.TryGetValue(connectionID, out dpiApplication))
                {
                    values = new WcfItemValueResultCollection();
                    diagnosticInfo = new WcfDiagnosticInfoCollection();
                    foreach (WcfItem item in itemsToRead)
                    {
                        values.Add(new WcfItemValueResult(item.Name, StatusCode.UNCERTAIN_INVALID_CONNECTION));
                        diagnosticInfo.Add(new WcfDiagnosticInfo(StatusCode.UNCERTAIN_INVALID_CONNECTION));
                    }
                    return new WcfStatusCode(StatusCode.UNCERTAIN_INVALID_CONNECTION);
                }
                OperationContext wContext = context.CloneToOperationContext();
                ItemCollection Itemtoread = itemsToRead.CloneToItemCollection();
                ItemValueResultCollection wValues = null;
                DiagnosticInfoCollection wDiagnosticInfo = null;

                statusCode = dpiApplication.DataSource.Read(wContext, Itemtoread, out wValues, out wDiagnosticInfo);

                values = WcfItemValueResultCollection.CloneToWcfItemValueResultCollection(wValues);
                diagnosticInfo = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoCollection(wDiagnosticInfo);
            }
            catch (Exception ex)
            {
                DPI.Log.Error(string.Format("Exception occurred in SchedulerService:Read {0}", ex));
            }
            return new WcfStatusCode((uint)statusCode.Code);
        }

        /// <summary>
        /// Same flow with arrays. Results are copied element by element, so the output arrays take
        /// the data source's lengths; if it returns null arrays the copy throws, the error is
        /// logged and outputs stay null.
        /// </summary>
        public WcfStatusCode Read(string connectionID, WcfOperationContext context, WcfItemCollection itemsToRead, out WcfItemValueResult[] values, out WcfDiagnosticInfo[] diagnosticInfos)
        {
            SOLRELIOServiceApplication dpiApplication;
            StatusCode statusCode = (StatusCode)5100;
            values = null;
            diagnosticInfos = null;
            try
            {
                if (!_DPIApplications.TryGetValue(connectionID, out dpiApplication))
                {
                    values = new WcfItemValueResult[itemsToRead.Count];
                    diagnosticInfos = new WcfDiagnosticInfo[itemsToRead.Count];

                    for (int i = 0; i < itemsToRead.Count; i++)
                    {
                        values[i] = new WcfItemValueResult(itemsToRead[i].Name, StatusCode.UNCERTAIN_INVALID_CONNECTION);
                        diagnosticInfos[i] = new WcfDiagnosticInfo(StatusCode.UNCERTAIN_INVALID_CONNECTION);
                    }
                    return new WcfStatusCode(StatusCode.UNCERTAIN_INVALID_CONNECTION);
                }
                OperationContext wContext = context.CloneToOperationContext();
                ItemCollection Itemtoread = itemsToRead.CloneToItemCollection();
                ItemValueResult[] wValues = null;
                DiagnosticInfo[] wDiagnosticInfo = null;

                statusCode = dpiApplication.DataSource.Read(wContext, Itemtoread, out wValues, out wDiagnosticInfo);

                values = new WcfItemValueResult[wValues.Length];
                for (int i = 0; i < wValues.Length; i++)
                {
                    values[i] = WcfItemValueResult.CloneToWcfItemValueResult(wValues[i]);
                }
                diagnosticInfos = new WcfDiagnosticInfo[wDiagnosticInfo.Length];
                for (int i = 0; i < wDiagnosticInfo.Length; i++)
                {
                    diagnosticInfos[i] = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(wDiagnosticInfo[i]);
                }
            }
            catch (Exception ex)
            {
                DPI.Log.Error(string.Format("Exception occurred in SchedulerService:Read(Collection) {0}", ex));
            }
            return new WcfStatusCode((uint)statusCode.Code);
        }

        /// <summary>
        /// Single-item form of the read: the item and context are cloned to internal types, read,
        /// and the result and diagnostic cloned back.
        /// </summary>
        public WcfStatusCode Read(string connectionID, WcfOperationContext context, WcfItem itemToRead, out WcfItemValueResult resultValue, out WcfDiagnosticInfo diagnosticInfo)
        {
            SOLRELIOServiceApplication dpiApplication;
            StatusCode statusCode = (StatusCode)5100;
            resultValue = null;
            diagnosticInfo = null;
            try
            {
                if (!_DPIApplications.TryGetValue(connectionID, out dpiApplication))
                {
                    resultValue = new WcfItemValueResult(itemToRead.Name, StatusCode.UNCERTAIN_INVALID_CONNECTION);
                    diagnosticInfo = new WcfDiagnosticInfo(StatusCode.UNCERTAIN_INVALID_CONNECTION);
                    return new WcfStatusCode(StatusCode.UNCERTAIN_INVALID_CONNECTION);
                }

                OperationContext wContext = context.CloneToOperationContext();
                Item Itemtoread = itemToRead.CloneToItem();
                ItemValueResult wValue = null;
                DiagnosticInfo wDiagnosticInfo = null;

                statusCode = dpiApplication.DataSource.Read(wContext, Itemtoread, out wValue, out wDiagnosticInfo);

                resultValue = WcfItemValueResult.CloneToWcfItemValueResult(wValue);
                diagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(wDiagnosticInfo);
            }
            catch (Exception ex)
            {
                DPI.Log.Error(string.Format("Exception occurred in SchedulerService:Read {0}", ex));
            }
            return new WcfStatusCode((uint)statusCode.Code);
        }

        /// <summary>
        /// Any arrays the caller passes in are discarded: both refs are reset to null first, and
        /// the data source is called with null arrays of its own.
        /// </summary>
        public WcfStatusCode Write(string connectionID, WcfOperationContext context, WcfItemValueCollection itemsToWrite, ref WcfItemResult[] results, ref WcfDiagnosticInfo[] diagnosticInfos)
        {
            SOLRELIOServiceApplication dpiApplication;
            StatusCode statusCode = (StatusCode)5100;
            results = null;
            diagnosticInfos = null;
            try
            {
                if (!_DPIApplications.TryGetValue(connectionID, out dpiApplication))
                {
                    results = new WcfItemResult[itemsToWrite.Count];
                    diagnosticInfos = new WcfDiagnosticInfo[itemsToWrite.Count];

                    for (int i = 0; i < itemsToWrite.Count; i++)
                    {
                        results[i] = new WcfItemResult(itemsToWrite[i], StatusCode.UNCERTAIN_INVALID_CONNECTION);
                        diagnosticInfos[i] = new WcfDiagnosticInfo(StatusCode.UNCERTAIN_INVALID_CONNECTION);
                    }
                    return new WcfStatusCode(StatusCode.UNCERTAIN_INVALID_CONNECTION);
                }

                OperationContext wContext = context.CloneToOperationContext();
                ItemValueCollection ItemValuestowrite = itemsToWrite.CloneToItemValueCollection();
                ItemResult[] wResults = null;
                DiagnosticInfo[] wDiagnosticInfos = null;

                statusCode = dpiApplication.DataSource.Write(wContext, ItemValuestowrite, ref wResults, ref wDiagnosticInfos);

                results = new WcfItemResult[wResults.Length];
                for (int i = 0; i < wResults.Length; i++)
                {
                    results[i] = WcfItemResult.CloneToWcfItemResult(wResults[i]);
                }
                diagnosticInfos = new WcfDiagnosticInfo[wDiagnosticInfos.Length];
                for (int i = 0; i < wDiagnosticInfos.Length; i++)
                {
                    diagnosticInfos[i] = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(wDiagnosticInfos[i]);
                }
            }
            catch (Exception ex)
            {
                DPI.Log.Error(string.Format("Exception occurred in SchedulerService:Write {0}", ex));
            }
            return new WcfStatusCode((uint)statusCode.Code);
        }

        /// <summary>
        /// Single-item write with the same lookup, conversion and error handling as the collection
        /// overloads.
        /// </summary>
        public WcfStatusCode Write(string connectionID, WcfOperationContext context, WcfItemValue itemToWrite, out WcfItemResult result, out WcfDiagnosticInfo diagnosticInfo)
        {
            SOLRELIOServiceApplication dpiApplication;
            StatusCode statusCode = (StatusCode)5100;
            result = null;
            diagnosticInfo = null;
            try
            {
                if (!_DPIApplications.TryGetValue(connectionID, out dpiApplication))
                {
                    result = new WcfItemResult(itemToWrite, StatusCode.UNCERTAIN_INVALID_CONNECTION);
                    diagnosticInfo = new WcfDiagnosticInfo(StatusCode.UNCERTAIN_INVALID_CONNECTION);
                    return new WcfStatusCode(StatusCode.UNCERTAIN_INVALID_CONNECTION);
                }

                OperationContext wContext = context.CloneToOperationContext();
                ItemValue ItemValuetowrite = itemToWrite.CloneToItemValue();
                ItemResult wResult = null;
                DiagnosticInfo wDiagnosticInfo = null;

                statusCode = dpiApplication.DataSource.Write(wContext, ItemValuetowrite, out wResult, out wDiagnosticInfo);

                result = WcfItemResult.CloneToWcfItemResult(wResult);
                diagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(wDiagnosticInfo);
            }
            catch (Exception ex)
            {
                DPI.Log.Error(string.Format("Exception occurred in SchedulerService:Write {0}", ex));
            }
            return new WcfStatusCode((uint)statusCode.Code);
        }

        #endregion

        #region Internal IDataSource Members

        /// <summary>
        /// Internal-type counterparts of the public overloads, with no conversion. Only the
        /// dictionary lookup sits in the try; the data source call runs after it, so its exceptions
        /// reach the caller.
        /// </summary>
        private StatusCode Read(string connectionID, OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)

        {
            SOLRELIOServiceApplication app = null;
            StatusCode statusCode = (StatusCode)5100;
            values = null;
            diagnosticInfoCollection = null;
            try
            {
                if (!_DPIApplications.TryGetValue(connectionID, out app))
                {
                    values = new ItemValueResultCollection();
                    diagnosticInfoCollection = new DiagnosticInfoCollection();
                    foreach (Item item in itemsToRead)
                    {
                        values.Add(new ItemValueResult(item, (int)StatusCode.UNCERTAIN_INVALID_CONNECTION));
                        diagnosticInfoCollection.Add(new DiagnosticInfo((int)StatusCode.UNCERTAIN_INVALID_CONNECTION));
                    }
                    statusCode = (StatusCode)StatusCode.UNCERTAIN_INVALID_CONNECTION;
                    return statusCode;
                }
            }
            catch (Exception ex)
            {
                DPI.Log.Error(string.Format("Exception occurred in SchedulerService:Read {0}", ex));
            }
            statusCode = app.DataSource.Read(context, itemsToRead, out values, out diagnosticInfoCollection);
            return statusCode;
        }

        /// <summary>
        /// Single-item internal read; an unknown connection fills both outputs with
        /// UNCERTAIN_INVALID_CONNECTION and returns that code.
        /// </summary>
        private StatusCode Read(string connectionID, OperationContext context, Item itemToRead, out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo)
        {
            SOLRELIOServiceApplication app = null;
            StatusCode statusCode = (StatusCode)5100;
            resultValue = null;
            diagnosticInfo = null;
            try
            {
                if (!_DPIApplications.TryGetValue(connectionID, out app))
                {
                    resultValue = new ItemValueResult(itemToRead, (int)StatusCode.UNCERTAIN_INVALID_CONNECTION);
                    diagnosticInfo = new DiagnosticInfo((int)StatusCode.UNCERTAIN_INVALID_CONNECTION);
                    statusCode = (StatusCode)StatusCode.UNCERTAIN_INVALID_CONNECTION;
                    return statusCode;
                }
            }
            catch (Exception ex)
            {
                DPI.Log.Error(string.Format("Exception occurred in SchedulerService:Read {0}", ex));
            }
            statusCode = app.DataSource.Read(context, itemToRead, out resultValue, out diagnosticInfo);
            return statusCode;
        }

        /// <summary>
        /// Single-item internal write with the same lookup rule as the internal reads.
        /// </summary>
        private StatusCode Write(string connectionID, OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            SOLRELIOServiceApplication app = null;
            StatusCode statusCode = (StatusCode)5100;
            result = null;
            diagnosticInfo = null;
            try
            {
                if (!_DPIApplications.TryGetValue(connectionID, out app))
                {
                    result = new ItemResult(itemToWrite, (int)StatusCode.UNCERTAIN_INVALID_CONNECTION);
                    diagnosticInfo = new DiagnosticInfo((int)StatusCode.UNCERTAIN_INVALID_CONNECTION);
                    statusCode = (StatusCode)StatusCode.UNCERTAIN_INVALID_CONNECTION;
                    return statusCode;
                }
            }
            catch (Exception ex)
            {
                DPI.Log.Error(string.Format("Exception occurred in SchedulerService:Write {0}", ex));
            }
            statusCode = app.DataSource.Write(context, itemToWrite, out result, out diagnosticInfo);
            return statusCode;
        }

        /// <summary>
        /// Array form of the internal write; the incoming ref arrays are reset to null before
        /// either path fills them.
        /// </summary>
        private StatusCode Write(string connectionID, OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos)
        {
            SOLRELIOServiceApplication app = null;
            StatusCode statusCode = (StatusCode)5100;
            results = null;
            diagnosticInfos = null;
            try
            {
                if (!_DPIApplications.TryGetValue(connectionID, out app))
                {
                    results = new ItemResult[itemsToWrite.Count];
                    diagnosticInfos = new DiagnosticInfo[itemsToWrite.Count];

                    for (int i = 0; i < itemsToWrite.Count; i++)
                    {
                        // Each result wraps the requested value and gets its status set
                        // separately, whereas the other overloads pass the status to the
                        // constructor.
                        results[i] = new ItemResult(itemsToWrite[i]);
                        results[i].StatusCode = new StatusCode((int)StatusCode.UNCERTAIN_INVALID_CONNECTION);
                        diagnosticInfos[i] = new DiagnosticInfo((int)StatusCode.UNCERTAIN_INVALID_CONNECTION);
                    }
                    statusCode = (StatusCode)StatusCode.UNCERTAIN_INVALID_CONNECTION;
                    return statusCode;
                }
            }
            catch (Exception ex)
            {
                DPI.Log.Error(string.Format("Exception occurred in SchedulerService:Write {0}", ex));
            }
            statusCode = app.DataSource.Write(context, itemsToWrite, ref results, ref diagnosticInfos);
            return statusCode;
        }
        #endregion

        /// <summary>
        /// Returns null when the connection id is unknown.
        /// </summary>
        public IDevice GetDevice(string connectionID)
        {
            IDevice device = null;
            SOLRELIOServiceApplication app = null;
            if (_DPIApplications.TryGetValue(connectionID, out app))
            {
                device = app.Device;
            }

            return device;
        }

        /// <summary>
        /// Extracts four hex digits from the AMS device ID and returns them as an integer; protocol
        /// is compared in lower case. Other protocols, or an FF ID without the marker, return 0.
        /// </summary>
        public int ParseAndGetDeviceTypeCode(string AMSId, string protocol)
        {
            string DevTypeHex = "";
            if (protocol.ToLower() == "hart")
            {
                // HART takes characters 8 to 11: ABCD1234003C9999 gives 003C, which is 60. An ID
                // shorter than 12 characters throws ArgumentOutOfRangeException.
                DevTypeHex = AMSId.Substring(8, 4);
            }
            if (protocol.ToLower() == "ff")
            {
                // FF takes the four characters after the first "000310": an ID containing
                // 0003101A2B gives 1A2B, which is 6699.
                int intpos = AMSId.IndexOf("000310");
                if (intpos >= 0)
                {
                    DevTypeHex = AMSId.Substring(intpos + 6, 4);
                }
            }
            if (!string.IsNullOrEmpty(DevTypeHex))
            {
                // Base 16 conversion throws FormatException on non-hex characters.
                return Convert.ToInt32(DevTypeHex, 16);
            }
            return 0;
        }

        /// <summary>
        /// Starts a new foreground thread per call and returns true at once; the real outcome only
        /// shows in the log written by EmailNotifyThread.
        /// </summary>
        public bool SendMail(MeterVerificationTaskDefinition mvTask, int resultCode, string message, bool bTestEmail)
        {
            ThreadStart threadDelegate = new ThreadStart( () => { EmailNotifyThread(mvTask, resultCode, message, bTestEmail); });
            Thread EmailThread = new Thread(threadDelegate);
            EmailThread.Start();            
            return true;
        }

        /// <summary>
        /// Builds and sends one notification mail. Account settings come from the stored task or
        /// the global settings; incomplete settings, fail-only mode with a passing result, or
        /// missing global settings end the method without sending. Every exception, including SMTP
        /// and address errors, is logged and swallowed.
        /// </summary>
        private void EmailNotifyThread(MeterVerificationTaskDefinition mvTask, int resultCode, string message, bool testmail)
        {
            try
            {
                MeterVerificationEmailAccountInfo mvAccountInfo = null;
                string subject = "";
                string body = "";
                // A test mail uses fixed localized subject and body; a report uses the localized
                // report subject and the caller's message as body.
                if (testmail == true)
                {
                    subject = ResourceProvider.GetString("MVEmailTestMessage");
                    body = ResourceProvider.GetString("MVEmailTestMessageBody");
                }
                else
                {
                    subject = ResourceProvider.GetString("MVEmailReport");
                    body = message;
                }

                // A null result from the task lookup falls back to the global settings; missing
                // global settings or account info end the method silently.
                MeterVerificationEmailAccountInfo Emailinfo = GetUpdatedEmailInfoForTask(mvTask);

                if (Emailinfo != null)
                {
                    mvAccountInfo = Emailinfo;
                }
                else
                {
                    GlobalSettingsDefinition gsDefinition = GetGlobalSettingsDefinition();
                    if (gsDefinition == null) { return; }
                    if (gsDefinition.MeterVerificationEmailAccountInfo == null) { return; }
                    mvAccountInfo = gsDefinition.MeterVerificationEmailAccountInfo;
                }

                // Sending needs account name, address, password, server and at least one recipient
                // list, To or Cc.
                if ((string.IsNullOrEmpty(mvAccountInfo.AccountName)) ||
                    (string.IsNullOrEmpty(mvAccountInfo.EmailAddress)) ||
                    (string.IsNullOrEmpty(mvAccountInfo.Password)) ||
                    (string.IsNullOrEmpty(mvAccountInfo.PortNumber.ToString())) ||
                    (string.IsNullOrEmpty(mvAccountInfo.SMTPServerName)) ||
                    (string.IsNullOrEmpty(mvAccountInfo.ToList) && string.IsNullOrEmpty(mvAccountInfo.CcList)))
                {
                    return;
                }

                


                // In fail-only mode a passing result sends nothing; test mails also go through
                // this check with whatever resultCode the caller gave.
                if (mvAccountInfo.NotificationType == (int)EmailNotificationType.FailNotification)
                {
                    if (resultCode == (int)TaskResultCodes.MVPassed)
                    {
                        return;
                    }
                }

                //set up host credentials

                MailMessage msg = new MailMessage();
                msg.Subject = subject;
                msg.Body = body;
                if (!string.IsNullOrEmpty(mvAccountInfo.ToList))
                {
                    // Lists are split on ';', so two entries separated by one give two recipients;
                    // an empty piece, such as after a trailing ';', makes Add throw, the catch
                    // logs it and no mail is sent.
                    string[] toList = mvAccountInfo.ToList.Split(';');
                    foreach (string item in toList)
                    {
                        msg.To.Add(item);
                    }
                }
                if (!string.IsNullOrEmpty(mvAccountInfo.CcList))
                {
                    string[] ccList = mvAccountInfo.CcList.Split(';');
                    foreach (string item in ccList)
                    {
                        msg.CC.Add(item);
                    }
                }

                msg.From = new MailAddress(mvAccountInfo.EmailAddress);
                // The stored password is Base64 text and is decoded to the plain credential here;
                // invalid Base64 throws and is logged by the catch below.
                string unscrambledPassword = Base64Decode(mvAccountInfo.Password);
                SmtpClient client = new SmtpClient();
                client.Host = mvAccountInfo.SMTPServerName;
                client.Port = mvAccountInfo.PortNumber;
                client.UseDefaultCredentials = false;
                client.EnableSsl = mvAccountInfo.UseSSL;
                // The sender address, not AccountName, is used as the SMTP user name.
                client.Credentials = new NetworkCredential(mvAccountInfo.EmailAddress, unscrambledPassword);
                client.Send(msg);
            }
            catch (Exception ex)
            {
                DPI.Log.Error(string.Format("Exception occurred in SchedulerService:EmailNotifyThread {0}", ex));
            }
        }

        /// <summary>
        /// Fetches the stored task by ID so the latest saved email settings are used rather than
        /// the copy passed in. A missing task returns the passed-in info. The type checks run in
        /// order and the first match decides: a task definition returns its own info, a group
        /// returns its matching member's info or the group's own. Anything else gives null, which
        /// EmailNotifyThread treats as "use global settings".
        /// </summary>
        public MeterVerificationEmailAccountInfo GetUpdatedEmailInfoForTask(MeterVerificationTaskDefinition mvTaskDef)
        {
            SnapOnTaskDefinition updatedTask = GetTask(mvTaskDef.ID);
            if (updatedTask == null)
            {
                return mvTaskDef.MeterVerificationEmailAccountInfo;
            }
            if (updatedTask is MeterVerificationTaskDefinition)
            {
                MeterVerificationTaskDefinition onDemandMVTask = updatedTask as MeterVerificationTaskDefinition;
                return onDemandMVTask.MeterVerificationEmailAccountInfo;
            }

            if (updatedTask is MeterVerificationGroupTaskDefinition)
            {
                MeterVerificationGroupTaskDefinition mvGroupTask = (MeterVerificationGroupTaskDefinition)(updatedTask as MeterVerificationGroupTaskDefinition);
                // The group member is matched by the same ID that was used to look up the group.
                MeterVerificationTaskDefinition localMvTaskDef = mvGroupTask.DeviceList.Where(i => i.ID == mvTaskDef.ID).FirstOrDefault();
                if (localMvTaskDef != null)
                {
                    if (localMvTaskDef.MeterVerificationEmailAccountInfo != null)
                    {
                        return localMvTaskDef.MeterVerificationEmailAccountInfo;
                    }
                    else
                    { 
                        return ((MeterVerificationTaskDefinition)mvGroupTask).MeterVerificationEmailAccountInfo;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup and fallback order as GetUpdatedEmailInfoForTask, returning customer info
        /// instead.
        /// </summary>
        public MeterVerificationCustomerInfo GetUpdatedCustomerInfoForTask(MeterVerificationTaskDefinition mvTaskDef)
        {
            SnapOnTaskDefinition updatedTask = GetTask(mvTaskDef.ID);
            if (updatedTask == null)
            {
                return mvTaskDef.MeterVerificationCustomerInfo;
            }
            if (updatedTask is MeterVerificationTaskDefinition)
            {
                MeterVerificationTaskDefinition onDemandMVTask = updatedTask as MeterVerificationTaskDefinition;
                return onDemandMVTask.MeterVerificationCustomerInfo;
            }

            if (updatedTask is MeterVerificationGroupTaskDefinition)
            {
                MeterVerificationGroupTaskDefinition mvGroupTask = (MeterVerificationGroupTaskDefinition)(updatedTask as MeterVerificationGroupTaskDefinition);
                MeterVerificationTaskDefinition localMvTaskDef = mvGroupTask.DeviceList.Where(i => i.ID == mvTaskDef.ID).FirstOrDefault();
                if (localMvTaskDef != null)
                {
                    if (localMvTaskDef.MeterVerificationCustomerInfo != null)
                    {
                        return localMvTaskDef.MeterVerificationCustomerInfo;
                    }
                    else
                    {
                        return ((MeterVerificationTaskDefinition)mvGroupTask).MeterVerificationCustomerInfo;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup, but a matching group member's tag is returned even when it is null, with no
        /// fallback to the group.
        /// </summary>
        public string GetUpdatedTagForFFDevice(MeterVerificationTaskDefinition mvTaskDef)
        {
            SnapOnTaskDefinition updatedTask = GetTask(mvTaskDef.ID);
            if (updatedTask == null)
            {
                return mvTaskDef.FFDeviceTag;
            }
            if (updatedTask is MeterVerificationTaskDefinition)
            {
                MeterVerificationTaskDefinition onDemandMVTask = updatedTask as MeterVerificationTaskDefinition;
                return onDemandMVTask.FFDeviceTag;
            }

            if (updatedTask is MeterVerificationGroupTaskDefinition)
            {
                MeterVerificationGroupTaskDefinition mvGroupTask = (MeterVerificationGroupTaskDefinition)(updatedTask as MeterVerificationGroupTaskDefinition);
                MeterVerificationTaskDefinition localMvTaskDef = mvGroupTask.DeviceList.Where(i => i.ID == mvTaskDef.ID).FirstOrDefault();
                if (localMvTaskDef != null)
                {
                    return localMvTaskDef.FFDeviceTag;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads from the GlobalSettings object loaded in Initialize, not from the file.
        /// </summary>
        public GlobalSettingsDefinition GetGlobalSettingsDefinition()
        {
            return this.GlobalSettings.GetGlobalSettings();
        }

        public void SetSchedulerSate(bool bvalue)
        {
            IsSchedulerEnabled = bvalue;
        }

        public bool GetSchedulerState()
        {
            return IsSchedulerEnabled;
        }

        public void SetAMSUserName(string amsUserName)
        {
            AMSUserName = amsUserName;
        }

        /// <summary>
        /// Null or empty gives ""; otherwise UTF-8 bytes in Base64, e.g. "pass" becomes "cGFzcw==".
        /// </summary>
        public string Base64Encode(string plainText)
        {
            if (string.IsNullOrEmpty(plainText)) { return ""; }
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Inverse of Base64Encode; null or empty gives "", and invalid Base64 throws
        /// FormatException.
        /// </summary>
        public string Base64Decode(string base64EncodedData)
        {
            if (string.IsNullOrEmpty(base64EncodedData)) { return ""; }
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Reads the email account block directly from GlobalSettingsDef.xml, resolved through
        /// Global.GetAbsoultePath whereas Initialize uses Global.GetCommonAppDataPath. Returns null
        /// when the file or block is missing or any read or conversion fails; unlisted child
        /// elements are ignored and a repeated element overwrites the earlier value.
        /// </summary>
        public MeterVerificationEmailAccountInfo GetGlobalEmailInfo()
        {
            MeterVerificationEmailAccountInfo mvAccountInfo = null;
            try
            {
                if (!File.Exists(Global.GetAbsoultePath("GlobalSettingsDef.xml")))
                {
                    return mvAccountInfo;
                }

                XmlDocument xDoc = new XmlDocument();
                // The true argument lets StreamReader detect the encoding from a byte order mark.
                using (StreamReader reader = new StreamReader(Global.GetAbsoultePath("GlobalSettingsDef.xml"), true))
                {
                    xDoc.Load(reader);
                }

                XmlNode emailInfonode = xDoc.SelectSingleNode("/GlobalSettings/GlobalSettingsDefinition/MeterVerificationEmailAccountInfo");

                if (emailInfonode == null)
                {
                    return null;
                }

                mvAccountInfo = new MeterVerificationEmailAccountInfo();

                // An element with no content has no FirstChild and is skipped, leaving that field
                // at its default.
                foreach (XmlNode tmpNode in emailInfonode.ChildNodes)
                {
                    if (tmpNode.Name == "Server" && tmpNode.FirstChild != null)
                    {
                        mvAccountInfo.SMTPServerName = tmpNode.FirstChild.Value;
                    }
                    if (tmpNode.Name == "Password" && tmpNode.FirstChild != null)
                    {
                        mvAccountInfo.Password = tmpNode.FirstChild.Value;
                    }
                    if (tmpNode.Name == "AccountName" && tmpNode.FirstChild != null)
                    {
                        mvAccountInfo.AccountName = tmpNode.FirstChild.Value;
                    }
                    if (tmpNode.Name == "Email" && tmpNode.FirstChild != null)
                    {
                        mvAccountInfo.EmailAddress = tmpNode.FirstChild.Value;
                    }
                    if (tmpNode.Name == "To" && tmpNode.FirstChild != null)
                    {
                        mvAccountInfo.ToList = tmpNode.FirstChild.Value;
                    }
                    if (tmpNode.Name == "Cc" && tmpNode.FirstChild != null)
                    {
                        mvAccountInfo.CcList = tmpNode.FirstChild.Value;
                    }
                    if( tmpNode.Name == "Port" && tmpNode.FirstChild != null)
                    {
                        // "587" gives 587; a value beyond Int16 range such as "70000" throws
                        // OverflowException, so the method returns null.
                        mvAccountInfo.PortNumber = (int)Convert.ToInt16(tmpNode.FirstChild.Value);
                    }
                    if (tmpNode.Name == "NotificationType" && tmpNode.FirstChild != null)
                    {
                        mvAccountInfo.NotificationType = (int)Convert.ToInt16(tmpNode.FirstChild.Value);
                    }

                }
            }
            catch (Exception ex)
            {
                DPI.Log.Error("Exception occurred in SchedulerService:GetGlobalEmailInfo", ex);
                return null;
            }           
            return mvAccountInfo;
        }

        /// <summary>
        /// Same reading rules as GetGlobalEmailInfo for the customer block. The result object is
        /// created before the node check, yet a missing node still returns null.
        /// </summary>
        public MeterVerificationCustomerInfo GetGlobalCustomerInfo()
        {
            MeterVerificationCustomerInfo mvCustomerInfo = null;
            try
            {
                if (!File.Exists(Global.GetAbsoultePath("GlobalSettingsDef.xml")))
                {
                    return mvCustomerInfo;
                }

                XmlDocument xDoc = new XmlDocument();
                using (StreamReader reader = new StreamReader(Global.GetAbsoultePath("GlobalSettingsDef.xml"), true))
                {
                    xDoc.Load(reader);
                }

                mvCustomerInfo = new MeterVerificationCustomerInfo();
                XmlNode customerinfonode = xDoc.SelectSingleNode("/GlobalSettings/GlobalSettingsDefinition/MeterVerificationCustomerInfo");
                
                if (customerinfonode == null)
                {
                    return null;
                }

                foreach (XmlNode tmpNode in customerinfonode.ChildNodes)
                {
                    if (tmpNode.Name == "ContactName" && tmpNode.FirstChild != null)
                    {
                        mvCustomerInfo.ContactName = tmpNode.FirstChild.Value;
                    }
                    if (tmpNode.Name == "TelephoneNo"  && tmpNode.FirstChild != null)
                    {
                        mvCustomerInfo.ContactNumber = tmpNode.FirstChild.Value;
                    }
                    if (tmpNode.Name == "InstrumentOwner" && tmpNode.FirstChild != null)
                    {
                        mvCustomerInfo.InstrumentOwner = tmpNode.FirstChild.Value;
                    }
                    if (tmpNode.Name == "CompanyName" && tmpNode.FirstChild != null)
                    {
                        mvCustomerInfo.CompanyName = tmpNode.FirstChild.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                DPI.Log.Error("Exception occurred in SchedulerService:GetGlobalCustomerInfo", ex);
                return null;
            }
            return mvCustomerInfo;
        }

        /// <summary>
        /// Maps an exception to a resource key, then returns the localized string. FTP command
        /// errors, listed socket errors and access-denied errors get specific keys; anything else
        /// gets a per-source key for Local, Network or FTP.
        /// </summary>
        private string GetExceptionMsg(Exception ex, int ErrorType)
        {
            string ExceptionMsg = string.Empty;

            // Several socket codes share one key, e.g. ConnectionAborted and ConnectionReset both
            // give ConnectionRefused; codes missing from this table fall through to the per-source
            // key.
            Dictionary<SocketError, string> Socketexceptionmsg = new Dictionary<SocketError, string>();
            Socketexceptionmsg[SocketError.AccessDenied] = "AccessDenied";
            Socketexceptionmsg[SocketError.AddressNotAvailable] = "AddressNotAvailable";
            Socketexceptionmsg[SocketError.ConnectionAborted] = "ConnectionRefused";
            Socketexceptionmsg[SocketError.ConnectionRefused] = "ConnectionRefused";
            Socketexceptionmsg[SocketError.ConnectionReset] = "ConnectionRefused";
            Socketexceptionmsg[SocketError.HostDown] = "HostDown";
            Socketexceptionmsg[SocketError.HostNotFound] = "HostNotFound";
            Socketexceptionmsg[SocketError.HostUnreachable] = "HostDown";
            Socketexceptionmsg[SocketError.InvalidArgument] = "InvalidArgument";
            Socketexceptionmsg[SocketError.NetworkDown] = "NetworkDown";
            Socketexceptionmsg[SocketError.NetworkReset] = "NetworkDown";
            Socketexceptionmsg[SocketError.NetworkUnreachable] = "NetworkDown";
            Socketexceptionmsg[SocketError.NotConnected] = "NotConnected";            
            Socketexceptionmsg[SocketError.TimedOut] = "TimedOut";
            Socketexceptionmsg[SocketError.TryAgain] = "TryAgain";

            if (ex is FtpCommandException)
            {
                ExceptionMsg = "InvalidFTPCredentials";
            }
            if (ex is SocketException)
            {
                SocketException sockException = ex as SocketException;
                if (Socketexceptionmsg.ContainsKey(sockException.SocketErrorCode))
                {
                    ExceptionMsg = Socketexceptionmsg[sockException.SocketErrorCode];
                }
            }
            // Two distinct keys: AccessDeniedpath for the Local source and AccessPathDenied for
            // any other source.
            if (ex is UnauthorizedAccessException)
            {
                if (ErrorType == (int)AppConstants.SourceType.Local)
                {
                    ExceptionMsg = "AccessDeniedpath";
                }
                else
                {
                    ExceptionMsg = "AccessPathDenied";
                }
            }
            // A SocketException with code Shutdown, absent from the table, during an FTP test ends
            // here and gives VerifyFTPSettings.
            if (string.IsNullOrEmpty(ExceptionMsg))
            {
                switch (ErrorType)
                {
                    case (int)AppConstants.SourceType.Local:
                        ExceptionMsg = "VerifyFilePath";
                        break;
                    case (int)AppConstants.SourceType.Network:
                        ExceptionMsg = "VerifyNetworkSettings";
                        break;
                    case (int)AppConstants.SourceType.FTP:
                        ExceptionMsg = "VerifyFTPSettings";
                        break;
                }
            }

            // Resolved through ResourceProvider, which loads the language file on first use.
            ExceptionMsg = ResourceProvider.GetString(ExceptionMsg);
            return ExceptionMsg;
        }

        /// <summary>
        /// Raises MVStatusRequested synchronously on the caller's thread with the given tag;
        /// nothing happens when no handler is attached.
        /// </summary>
        public void RequestTaskStatus(string amsTag)
        {
            if (MVStatusRequested != null)
            {
                MVStatusRequested(amsTag);
            }
        }
    }
    #endregion
}
