/*
 * Runs as a Windows service that hosts one SchedulerService instance over WCF. OnStart calls
 * StartSchedulerWPFServer, which reads the first service and its first endpoint from the exe's
 * serviceModel configuration. That method splits the endpoint address into a base address and a
 * relative path, opens a ServiceHost around the instance and reports success as a bool. OnStart
 * turns a false result into an exception, so the start is reported as failed. OnStop reaches the
 * same instance through the host's SingletonInstance and disposes it.
 */
namespace SOLRELIO.DortaTro.Service
{
    using SOLRELIO.DortaTro.WPFCore;
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Configuration;
    using System.ServiceProcess;
    using NLog;

        /// <summary>
        /// Windows service host that exposes the scheduler over the endpoint taken from
        /// the exe configuration.
        /// </summary>
        public class SnapOnService : ServiceBase
    {
        /// <summary>
        /// Assigned in StartSchedulerWPFServer; it stays null if startup fails before the host is
        /// built, and OnStop checks for that.
        /// </summary>
        public ServiceHost _ServiceHost;
        private IContainer components = null;
        private SchedulerService _SchedulerService;
	private static readonly Logger _Log = LogManager.GetLogger("SnapOnService");

        public SnapOnService()
        {	
            ServiceName = "LantaRo";	
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            DPI.Log.Debug("OnStart method called!");

            // Startup failures are logged and then reported to the service control manager.
            if (!StartSchedulerWPFServer())
            {
                // Throwing from OnStart makes the service control manager treat the start as
                // failed.
                throw new InvalidOperationException("The scheduler service host could not be started.");
            }
        }

        #region Methods

        public bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// Returns false when the host could not be started; details are in the log.
        /// </summary>
        public bool StartSchedulerWPFServer()
        {
           _Log.Debug("StartSchedulerWPFServer function entry!");
            // Only the line after Open sets this, so a null section group and every caught
            // exception all return false.
            bool started = false;
            try
            {
                ServiceModelSectionGroup serviceGroup =
                    ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));
		    _Log.Debug("StartSchedulerWPFServer function entry 2!");
		if (serviceGroup == null)
                 {
                    _Log.Error("serviceGroup is null!!!");
               	 }
               	 else
               	 {
		   _Log.Debug("StartSchedulerWPFServer function entry 3!");
		   // Only the first configured service and its first endpoint are used; an empty
		   // collection throws here, and the general catch logs it.
		   ServiceElement currentService = serviceGroup.Services.Services[0];
		   _Log.Debug("StartSchedulerWPFServer function entry 4!");
		   string baseAddress = currentService.Endpoints[0].Address.AbsoluteUri.Replace(currentService.Endpoints[0].Address.AbsolutePath, string.Empty);
		   _Log.Debug("StartSchedulerWPFServer function entry 5!");
           		_SchedulerService = new SchedulerService();
		   _Log.Debug("StartSchedulerWPFServer function entry 6!");
           		// Passing an instance makes the host serve that single object; WCF requires such a
           		// service to use InstanceContextMode.Single, or Open throws.
           		_ServiceHost = new ServiceHost(_SchedulerService, new Uri(baseAddress));
		   _Log.Debug("StartSchedulerWPFServer function entry 7!");
            		ServiceBehaviorAttribute smb = _ServiceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>();
			_Log.Debug("StartSchedulerWPFServer function entry 8!");
           		// The address's scheme picks the binding: net.pipe as on Windows, net.tcp (security
           		// none) where named pipes are not available.
           		Binding binding = currentService.Endpoints[0].Address.Scheme == Uri.UriSchemeNetTcp
           		    ? (Binding)new NetTcpBinding(SecurityMode.None) { ReceiveTimeout = TimeSpan.MaxValue }
           		    : new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue };
           		// The relative path is resolved against the base address, which rebuilds the
           		// configured address. A ReceiveTimeout of MaxValue keeps idle sessions from being
           		// closed.
           		_ServiceHost.AddServiceEndpoint(

                	typeof(ISchedulerService), binding, currentService.Endpoints[0].Address.AbsolutePath);
		   _Log.Debug("StartSchedulerWPFServer function entry 9!");
	
           		_Log.Debug("Starting wpf service");
           		// Binding to the address happens here, so address-in-use or permission errors end
           		// up in the catches below.
           		_ServiceHost.Open();
		   _Log.Debug("StartSchedulerWPFServer function entry 10!");
		   started = true;
           		_Log.Debug("Service started!!!");
           
           	} 
            }
            catch (CommunicationObjectFaultedException ex)
            {
                // These two catches log only the exception message, while the general catch logs
                // the whole exception.
                _Log.Error(string.Format("Failed to Launch the service due to CommunicationObjectFaultedException {0}", ex.Message, ex));
            }
            catch (System.TimeoutException ex)
            {
                _Log.Error(string.Format("Failed to Launch the service due to TimeoutException {0}", ex.Message, ex));
            }
            catch (Exception ex)
            {
                _Log.Error(string.Format("Failed to launch the scheduler service {0}", ex));
            }

            _Log.Debug("StartSchedulerWPFServer function exit!");
            return started;
        }
        #endregion

        protected override void OnStop()
        {
		_Log.Debug("OnStop method called!");
          if(_ServiceHost != null)

          {
              // SingletonInstance returns the object that was passed to the ServiceHost
              // constructor, which is the SchedulerService created at startup.
              SchedulerService mProcscheduler = _ServiceHost.SingletonInstance as SchedulerService;
              if (mProcscheduler != null)
              {
                  mProcscheduler.Dispose();
		   _Log.Debug("OnStop Service stopped!!!");
              }
          }
            base.OnStop();
        }

        protected override void Dispose(bool disposing)
        {
            // components is only set by InitializeComponent, so the null check covers disposal
            // before it has run.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ServiceName = "LantaRo";
        }
    }    
}
