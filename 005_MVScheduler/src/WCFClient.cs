/*
 * Connects the scheduler UI to a duplex WCF service and tracks whether that link is up. Connect
 * reads the client endpoint from the calling assembly's config and builds a channel factory with a
 * callback object. It creates the channel on a pool thread while polling a flag, then opens the
 * channel and registers for callbacks. Channel events update ServerConnection, call
 * ThreadExecutionState start on open and stop on close or fault, and, with AutoReconnect set,
 * enable a 5-second timer that retries Connect. Each change to ServerConnection is pushed to the
 * main window when one exists.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Configuration;
using SOLRELIO.DortaTro.WPFCore;
using System.Threading;
using System.Timers;
using System.Reflection;
using System.Linq;

namespace MVScheduler
{
    /// <summary>
    /// Raises IsCreateChannelProcessed after creating a channel, so another thread can tell that
    /// creation has finished.
    /// </summary>
    public class SchedulerDuplexChannelFactory<TChannel> : DuplexChannelFactory<TChannel>
    {

        /// <summary>
        /// Connect polls this from its own thread while a pool thread sets it.
        /// </summary>
        public bool IsCreateChannelProcessed = false;


        /// <summary>
        /// Call the base class constructor
        /// </summary>
        /// <param name="callbackObject"></param>
        /// <param name="endpointConfigurationName"></param>
        public SchedulerDuplexChannelFactory(object callbackObject, string endpointConfigurationName)
            : base(callbackObject, endpointConfigurationName)
        {
        }


        /// <summary>
        /// Hides rather than overrides the base CreateChannel, so the flag is set only when the
        /// call goes through this derived type. If the base call throws, the flag stays false and
        /// the caller must set it.
        /// </summary>
        public TChannel CreateChannel()
        {
            var channel = base.CreateChannel();
            IsCreateChannelProcessed = true;
            return channel;
        }
    }

    /// <summary>
    /// This class will Creates a wcf connection to server and allowing to use the server functions
    /// </summary>
    public class WCFClient
    {

        /// <summary>
        /// Channelfactory
        /// </summary>
        private SchedulerDuplexChannelFactory<ISchedulerService> _ChannelFactory;
        /// <summary>
        /// Channelproxy to be used in the client to call functions
        /// </summary>
        public ISchedulerService _ChannelProxy;
        /// <summary>
        /// Callback class to be used to handle call backs from service to client
        /// </summary>
        public ServerCallback ServerCallback;
        /// <summary>
        /// Server connection status
        /// </summary>
        private bool _ServerConnection;

        /// <summary>
        /// Retrycount
        /// </summary>
        private int _RetryCount;
        /// <summary>
        /// Triger Timer
        /// </summary>
        private System.Timers.Timer _triggerTimer;

        /// <summary>
        /// Server connection status
        /// </summary>
        public bool ServerConnection
        {
            get
            {
                return _ServerConnection;
            }
            set
            {
                _ServerConnection = value;
                // The status push is skipped while no main window exists. The setter runs on
                // whichever thread changes the state, including timer and channel-event threads.
                if (!Object.ReferenceEquals(Global._MainWindow, null))
                {
                    Global._MainWindow.UpdateServiceComunicationStatus(_ServerConnection);
                }
            }
        }

        /// <summary>
        /// AutoReconnect
        /// </summary>
        public bool AutoReconnect
        {
            get;
            set;
        }

        /// <summary>
        /// GetServerConnectionStatus
        /// </summary>
        public bool GetServerConnectionStatus()
        {
            return ServerConnection;
        }

        /// <summary>
        /// GetServiceCommunicationStatus
        /// </summary>
        public bool GetServiceCommunicationStatus()
        {
            return _ServerConnection;
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public WCFClient()
        {
            this.AutoReconnect = false;

            _triggerTimer = new System.Timers.Timer();
            _triggerTimer.Elapsed += new ElapsedEventHandler(_triggerTimer_Elapsed);
            // The timer starts disabled. Only Closed or Faulted enable it, and only while
            // AutoReconnect is set. It then fires every 5000 ms until a retry succeeds or Opened
            // or Disconnect turns it off.
            _triggerTimer.Interval = 5000;
        }

        void _triggerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The && short-circuits, so a connected client or a disabled AutoReconnect makes no
            // call. A successful Connect stops the timer, though Opened already does so during
            // Open.
            if (this.AutoReconnect && !ServerConnection && Connect())
            {
                _triggerTimer.Enabled = false;
            }

        }

        /// <summary>
        /// Creates the Client-Server connection
        /// </summary>
        public bool Connect()
        {
            DPI.Log.Debug("Enter Connect!");

            // Endpoints come from the config file beside the assembly that called Connect.
            ServiceModelSectionGroup serviceModelGroup = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(Assembly.GetCallingAssembly().Location));
            ServiceModelSectionGroup userServiceModelGroup = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));


            if (serviceModelGroup != null)
            {
                ChannelEndpointElement selectedendpoint = null;

                // The endpoint collection is copied into an array so LINQ can search it. The first
                // endpoint with that exact, case-sensitive name is used, and null means none
                // matched.
                ChannelEndpointElement[] endpoints = new ChannelEndpointElement[serviceModelGroup.Client.Endpoints.Count];

                serviceModelGroup.Client.Endpoints.CopyTo(endpoints, 0);

                if (endpoints != null)
                {
                    selectedendpoint = endpoints.Where(EP => EP.Name == "GALRAVIOSnapOnServiceEndpoint").FirstOrDefault();
                }

                if (selectedendpoint != null)
                {

                    this.ServerCallback = new ServerCallback();

                    // The factory takes the endpoint name, so WCF reads that endpoint's binding
                    // and address from configuration. The new ServerCallback receives calls from
                    // the service.
                    _ChannelFactory = new SchedulerDuplexChannelFactory<ISchedulerService>(this.ServerCallback, selectedendpoint.Name);

                    // Creation runs on a pool thread while this thread checks the flag every 200
                    // ms. The wait ends whether creation succeeds or fails, and there is no
                    // timeout, so Connect blocks until the work item finishes.
                    ThreadPool.QueueUserWorkItem(delegate(object obj)
                    {
                        try
                        {
                            _ChannelProxy = _ChannelFactory.CreateChannel();
                        }
                        catch (Exception ex)
                        {
                            DPI.Log.Error(ex.Message, ex);
                            _ChannelProxy = null;
                            // The factory sets the flag only after a successful create, so it is
                            // set here to end the wait below.
                            _ChannelFactory.IsCreateChannelProcessed = true;
                        }

                    });

                    while (true)
                    {
                        if (_ChannelFactory.IsCreateChannelProcessed)
                        {
                            break;
                        }
                        Thread.Sleep(200);//0.2 sec
                    }
                    _ChannelFactory.IsCreateChannelProcessed = false;


                    // Counts attempts since the last success and is reset to zero once Open and
                    // RegisterCallback both succeed.
                    _RetryCount += 1;



                    // If creation failed, _ChannelProxy is null, and the first event subscription
                    // throws into the catch below.
                    try
                    {

                        ((IClientChannel)_ChannelProxy).Faulted += WcfNetworkService_Faulted;
                        ((IClientChannel)_ChannelProxy).Closed += WcfNetworkService_Closed;
                        ((IClientChannel)_ChannelProxy).Opened += WcfNetworkService_Opened;

                        ((ICommunicationObject)_ChannelProxy).Open();
                        // Open has already raised Opened, which set ServerConnection and called
                        // ThreadExecutionStart before this call runs.
                        _ChannelProxy.RegisterCallback();


                        _RetryCount = 0;
                        this.ServerConnection = true;
                        DPI.Log.Debug("Exit Connect!");
                        return true;


                    }
                    catch (Exception ex)
                    {
                        // Failures in Open or RegisterCallback are logged and swallowed; Connect
                        // then returns the connection state.
                        DPI.Log.Error(ex.Message, ex);
                    }
                }
                else
                {
                    DPI.Log.Error("Failed to initialize the service .Service end point is not defined.");
                }
            }
            else
            {
                DPI.Log.Error("Failed to initialize the service");
            }

            DPI.Log.Debug("Exit Connect!");
            // After a failure this returns the current flag. It stays true if Opened fired before
            // RegisterCallback threw, and keeps its earlier value otherwise.
            return this.ServerConnection;
        }

        /// <summary>
        /// Closes thw WCF connection and disconnects from the server
        /// </summary>
        public void Disconnect()
        {
            // Closing the channel raises Closed, which enables this timer again when AutoReconnect
            // is set. Errors from unregistering or closing are ignored.
            _triggerTimer.Enabled = false;
            try
            {
                _ChannelProxy.UnRegisterCallback();
                ((ICommunicationObject)_ChannelProxy).Close();
            }
            catch (Exception)
            {

            }

            // Set false even when unregistering or closing threw.
            this.ServerConnection = false;

        }

        #region Service Events

        private void WcfNetworkService_Opened(object sender, System.EventArgs e)
        {
            // Adds one keep-awake request through ThreadExecutionStart and stops the retry timer.
            this.ServerConnection = true;
            this._triggerTimer.Enabled = false;
            ThreadExecutionState.ThreadExecutionStart();
        }

        private void WcfNetworkService_Closed(object sender, System.EventArgs e)
        {
            // Stop runs only while the link is marked up, and both Closed and Faulted clear the
            // flag. So a Faulted followed by Closed calls ThreadExecutionStop once.
            if (this.ServerConnection)
                ThreadExecutionState.ThreadExecutionStop();
            this.ServerConnection = false;

            if (this.AutoReconnect)
            {
                _triggerTimer.Enabled = true;
            }
        }

        private void WcfNetworkService_Faulted(object sender, System.EventArgs e)
        {
            if (this.ServerConnection)
                ThreadExecutionState.ThreadExecutionStop();
            this.ServerConnection = false;
            // Unlike Closed, this checks the timer first. Enabling an already enabled timer would
            // have no extra effect.
            if (this.AutoReconnect && !_triggerTimer.Enabled)
            {
                _triggerTimer.Enabled = true;
            }
        }

        #endregion
    }

}
