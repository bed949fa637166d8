using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Threading;
using Velledex.AMS.Public.AmsAtTlb.Interop;
using SingleInstanceDemoApp.ConsoleApp;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;

namespace MVScheduler
{
    /// <summary>
    /// static class to manage instances of applications
    /// </summary>
    public static class ApplicationInstanceManager
    {
        #region Public Methods

        /// <summary>
        /// Creates a single instance application.
        /// </summary>
        /// <param name="name">Name of the application.</param>
        /// <param name="callback">Callback to be executed when activating first instance from another instance.</param>
        /// <returns>Returns true if server instance.</returns>
        public static bool CreateSingleInstance(string name, EventHandler<InstanceCallbackEventArgs> callback)
        {
            EventWaitHandle eventWaitHandle = null;
            // The handle name joins the machine name and the given name, so only launches on this
            // machine that pass the same name find each other.
            string eventName = $"{Environment.MachineName}-{name}";
            InstanceProxy.IsFirstInstance = false;
            InstanceProxy.CommandLineArgs = Environment.GetCommandLineArgs();
            try
            {
                // An existing handle means another instance has already created it; this launch
                // then forwards its arguments, signals that instance and exits with code 0.
                if (EventWaitHandle.TryOpenExisting(eventName, out eventWaitHandle))
                {   
                    DPI.Log.Info("MeterVerification SNAP-ON instance is already running");
                    // Arguments are pushed over IPC before the handle is set, so the signalled
                    // instance reads this launch's arguments and not stale ones.
                    UpdateRemoteObject(name);
                    if (eventWaitHandle != null)
                        eventWaitHandle.Set();
                    // Exit(0) ends the process here, so CreateSingleInstance never returns true or
                    // false to a second instance.
                    System.Environment.Exit(0);
                }
                else
                {
                    InstanceProxy.IsFirstInstance = true;
                    DPI.Log.Info("Launching DPI");
                    // AutoReset releases one waiting thread per Set, so each later launch triggers
                    // one callback run.
                    eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);
                    // The wait is registered with an infinite timeout and executeOnlyOnce false,
                    // so the callback runs on a pool thread after every signal for the life of the
                    // process.
                    ThreadPool.RegisterWaitForSingleObject(eventWaitHandle, WaitOrTimerCallback, callback, -1, false);

                    
                    // Closing this reference leaves the registered wait in place; the wait keeps
                    // its own reference to the handle.
                    eventWaitHandle.Close();

                    // This runs after the handle exists, so a launch that follows closely can find
                    // the handle before the IPC service is registered; UpdateRemoteObject then
                    // logs its error and the launch still exits.
                    RegisterRemoteType(name);
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged; the return value still reflects whether
                // IsFirstInstance was set before the failure.
                DPI.Log.Error("Exception occurred in SNAP-ON ApplicationInstanceManagerg", ex);
            }
            return InstanceProxy.IsFirstInstance;
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Updates the remote object.
        /// </summary>
        /// <param name="uri">The URI.</param>
        private static void UpdateRemoteObject(string uri)
        {
            try
            {
                IpcClientChannel clientChannel = new IpcClientChannel();
                ChannelServices.RegisterChannel(clientChannel, true);

                InstanceProxy proxy = Activator.GetObject(typeof(InstanceProxy), string.Format("ipc://{0}{1}/{1}", Environment.MachineName, uri)) as InstanceProxy;
                if (proxy != null)
                    proxy.SetCommandLineArgs(InstanceProxy.IsFirstInstance, InstanceProxy.CommandLineArgs);

                // The client channel is unregistered right after the one call, so a later
                // registration in this process does not clash with it.
                ChannelServices.UnregisterChannel(clientChannel);
            }
            catch (Exception ex)
            {
                DPI.Log.Error("Error ", ex);
            }
        }

        /// <summary>
        /// Registers the remote object.
        /// </summary>
        /// <param name="uri">The URI.</param>
        private static void RegisterRemoteType(string uri)
        {
            try
            {
                IDictionary properties = new Hashtable();
                // This port name must stay identical to the one built in UpdateRemoteObject, or
                // clients cannot connect.
                properties["portName"] = Environment.MachineName + uri;
                using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
                {
                    // Only the account running this instance is authorized on the pipe, so
                    // launches by other users cannot pass their arguments.
                    properties["authorizedGroup"] = currentIdentity.Name;
                }

                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                // Low filter level limits which types the binary formatter will deserialize from
                // clients.
                serverProvider.TypeFilterLevel = TypeFilterLevel.Low;

                IpcServerChannel clientChannel = new IpcServerChannel(properties, serverProvider);
                ChannelServices.RegisterChannel(clientChannel, true);
                // Singleton mode makes all clients share one InstanceProxy object.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(InstanceProxy), uri, WellKnownObjectMode.Singleton);
                // The channel is unregistered only when the Exited event of this process object is
                // raised.
                System.Diagnostics.Process.GetCurrentProcess().Exited += (sender, e) => { ChannelServices.UnregisterChannel(clientChannel); }; ;
            }
            catch (Exception ex)
            {
                DPI.Log.Error("Error ", ex);
            }
        }

        /// <summary>
        /// Waits the or timer callback.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <param name="timedOut">if set to <c>true</c> [timed out].</param>
        private static void WaitOrTimerCallback(object state, bool timedOut)
        {
            // The state passed to the registered wait is the callback itself.
            EventHandler<InstanceCallbackEventArgs> callback = state as EventHandler<InstanceCallbackEventArgs>;
            if (callback == null)
                return;

            // The sender passed is the callback delegate, not an instance manager; arguments are
            // read from the static InstanceProxy fields.
            callback?.Invoke(state, new InstanceCallbackEventArgs(InstanceProxy.IsFirstInstance, InstanceProxy.CommandLineArgs));
        }
        #endregion // Private Methods
    }

    public static class AuditTrail
    {
        /// <summary>
        /// These values are the status codes LogEvent can return; 5000 (0x1388) means success.
        /// </summary>
        public enum AmsAtTlb_0133_0001 : short
        {
            S_EWBP_METHOD_EXECUTION_SUCCESS = 5000,
            E_EWBP_AMS_SERVER_ACCESS_FAILURE = 5001,
            E_EWBP_SENDING_EVENT_TO_AMS_SERVER_FAILURE = 5002,
            E_EWBP_AMS_FILE_SERVER_NOT_FOUND = 5003,
            E_EWBP_UNSUPPORTED_EVENT_CATEGORY = 5004,
            E_EWBP_UNSUPPORTED_EVENT_GROUP = 5005,
            E_EWBP_REQUIRED_EVENT_DETAILED_DATA_NOT_ENTERED = 5006,
            E_EWBP_DLL_INITIALIZATION__FAILURE = 5007,
            E_EWBP_AMS_DCI_OPERATION_FAILURE = 5008,
            E_EWBP_WRONG_EVENT_DETAILED_DATA = 5009,
            E_EWBP_UNSUPPORTED_EVENT_CATEGORY_TYPE = 5010,
            E_EWBP_DEVICE_NOT_FOUND = 5011,
            E_EWBP_DATABASE_ACCESS_FAILURE = 5012,
            E_EWBP_INVALID_DATA_ENTERED = 5013,
            E_EWBP_SCHEMA_VALIDATION_FAILURE = 5014,
            E_EWBP_INVALID_ALERT_ID = 5015,
            E_EWBP_INVALID_ALERT_TYPE = 5016
        };

        private enum AmsAtTlb_0133_0002 : short
        {
            S_EWI_METHOD_EXECUTION_SUCCESS = 5000,
            E_EWI_METHOD_NOT_IMPLEMENTED = 5001
        };
        public static SOLRELIO.DortaTro.AMSDeviceIdentity Identity;

        /// <summary>
        /// Writes the event for the AMS user of the device identity (the verification program's form).
        /// </summary>
        public static void WriteEventLog(string group, string cateogory, string auditReason)
        {
            WriteEventLog(group, cateogory, auditReason, Identity == null ? null : Identity.AMSUserName);
        }

        public static void WriteEventLog(string group, string cateogory, string auditReason, string amsusername)
        {

            try
            {

                // 0x1388 is 5000, the success value in both status enums.
                short Response = 0x1388;
                short SUCCESS = 0x1388;
                Guid CatClsid = Guid.Empty;

                string AmsIdentity = "";
                // ProgID lookup fails on machines where the audit COM server is not registered;
                // the exception is caught below and only logged at debug level.
                int retval = COMNative.CLSIDFromProgID("AmsAtInter.EvtWriteIter", ref CatClsid);
                if (retval != 0)
                    throw new ApplicationException("CLSIDFromProgID failed w/err 0x" + retval.ToString("X"));

                IIterByName eventCategory = (IIterByName)Activator.CreateInstance(Type.GetTypeFromCLSID(CatClsid));
                IData data = (IData)eventCategory;

                // The data and iterator refer to the same COM object, viewed through two
                // interfaces.
                if (data == null || eventCategory == null)
                {
                    return;
                }

                // Each field is set independently; a failed field is logged and the event is still
                // sent.
                Response = eventCategory.SetItemByName("EventCategoryProgID", cateogory);
                if (Response != SUCCESS)
                {
                    DPI.Log.Error(string.Format("AuditTrail EventCat failed with error code = {0}", Response));
                }

                Response = eventCategory.SetItemByName("AmsUserName", amsusername);
                if (Response != SUCCESS)
                {
                    DPI.Log.Error(string.Format("AuditTrail EventCat failed with error code = {0}", Response));
                }

                Response = eventCategory.SetItemByName("EventSourceApplication", "Meter Verification Scheduler");
                if (Response != SUCCESS)
                {
                    DPI.Log.Error(string.Format("AuditTrail EventCat failed with error code = {0}", Response));
                }

                Response = eventCategory.SetItemByName("EventReason", auditReason);
                if (Response != SUCCESS)
                {
                    DPI.Log.Error(string.Format("AuditTrail EventCat failed with error code = {0}", Response));
                }

                Response = eventCategory.SetItemByName("EventGroupProgID", group);
                if (Response != SUCCESS)
                {
                    DPI.Log.Error(string.Format("AuditTrail EventCat failed with error code = {0}", Response));
                }

                // The identity field is always sent as an empty string.
                Response = eventCategory.SetItemByName("950E42B3-FC4F-11d4-A746-006008AF8F0C", AmsIdentity);
                if (Response != SUCCESS)
                {
                    DPI.Log.Error(string.Format("AuditTrail EventCat failed with error code = {0}", Response));
                }

                retval = COMNative.CLSIDFromProgID("AmsAtInter.EvtWriteBrokerProxy", ref CatClsid);
                if (retval != 0)
                    throw new ApplicationException("CLSIDFromProgID failed w/err 0x" + retval.ToString("X"));


                IEventWriteBrokerProxy EventWriteBrokerProxy = (IEventWriteBrokerProxy)Activator.CreateInstance(Type.GetTypeFromCLSID(CatClsid));
                short AMS_SUCCESS = 0x1388;

                short lStatus = AMS_SUCCESS;
                lStatus = EventWriteBrokerProxy.LogEvent(data);

                // Known codes get a specific message; unknown codes go to the default branch with
                // the raw value.
                if (lStatus != AMS_SUCCESS)
                {
                    switch (lStatus)
                    {
                        case (short)AmsAtTlb_0133_0001.E_EWBP_AMS_SERVER_ACCESS_FAILURE:
                            DPI.Log.Error("AMS ERROR: AMS server access Failure");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_SENDING_EVENT_TO_AMS_SERVER_FAILURE:
                            DPI.Log.Error("AMS ERROR: Sending event to AMS server Failure");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_AMS_FILE_SERVER_NOT_FOUND:
                            DPI.Log.Error("AMS ERROR: AMS File Server Not found");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_DLL_INITIALIZATION__FAILURE:
                            DPI.Log.Error("AMS ERROR: DLL Initiatialization failure");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_AMS_DCI_OPERATION_FAILURE:
                            DPI.Log.Error("AMS ERROR: AMS DCI Operation Failure");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_UNSUPPORTED_EVENT_CATEGORY:
                            DPI.Log.Error("SNAPON ERROR: Unsupported event cateory");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_UNSUPPORTED_EVENT_GROUP:
                            DPI.Log.Error("SNAPON ERROR: Unsupported event group");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_REQUIRED_EVENT_DETAILED_DATA_NOT_ENTERED:
                            DPI.Log.Error("SNAPON ERROR: Reqd Event detail data not entered");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_WRONG_EVENT_DETAILED_DATA:
                            DPI.Log.Error("SNAPON ERROR: Wrong Event detail data");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_UNSUPPORTED_EVENT_CATEGORY_TYPE:
                            DPI.Log.Error("SNAPON ERROR: Wrong Event detail data");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_DEVICE_NOT_FOUND:
                            DPI.Log.Error("Audit Trail ERROR: Device not found");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_DATABASE_ACCESS_FAILURE:
                            DPI.Log.Error("Audit Trail ERROR: Database Access Failed");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_INVALID_DATA_ENTERED:
                            DPI.Log.Error("Audit Trail ERROR: Invalid data entered");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_SCHEMA_VALIDATION_FAILURE:
                            DPI.Log.Error("Audit Trail ERROR: Schema Validation Failure");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_INVALID_ALERT_ID:
                            DPI.Log.Error("Audit Trail ERROR: Invalid Alert ID");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_INVALID_ALERT_TYPE:
                            DPI.Log.Error("Audit Trail ERROR: Invalid Alert Type");
                            break;
                        default:
                            DPI.Log.Error(string.Format(" Audit Trail write Failed with Error code = {0}", lStatus));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {

                // Failures are logged at debug level only, so an audit trail write never stops the
                // caller.
                DPI.Log.Debug("Exception occured in AuditTrail.WriteEventLog", ex);
            }
        }

    }
}
