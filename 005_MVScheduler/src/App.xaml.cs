/*
 * Application startup connects to the WCF service with auto-reconnect and configures file logging.
 * It then reads the command line to choose the launch method and starts the COM server when the
 * method is still COMInterface. It also makes sure only one instance runs. The bootstrapper is
 * created here, and its Run is queued on the dispatcher, so it executes after OnStartup returns.
 * The callback given to the single-instance check brings the main window from the bootstrapper's
 * container to the front, and OnExit closes the WCF connection.
 */
using System;
using System.Windows;
using Microsoft.Practices.Unity;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Wrappers;
using SingleInstanceDemoApp.ConsoleApp;

namespace MVScheduler
{
    public partial class App : Application
    {
        #region Data
        /// <summary>
        /// Log file
        /// </summary>
        private static readonly Logger _Log = LogManager.GetLogger("App");

        /// <summary>
        /// Bootstrapper Instance 
        /// </summary>
        private static Bootstrapper BootStrapper = null;
        #endregion

        /// <summary>
        /// UTT/AMS Error codes
        /// </summary>
        public enum AmsAtTlb_0133_0001 : short
        {
            /// <summary>
            /// Success is 5000 and failures run from 5001 to 5016; the DPI enum below reuses 5000
            /// and 5001 with other meanings, so a number alone does not tell which enum it came
            /// from.
            /// </summary>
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
            E_EWBP_INVALID_ALERT_TYPE = 5016,
        };

        /// <summary>
        /// DPI error codes
        /// </summary>
        private enum AmsAtTlb_0133_0002 : short
        {
            S_EWI_METHOD_EXECUTION_SUCCESS = 5000,
            E_EWI_METHOD_NOT_IMPLEMENTED = 5001,
        };
        #region METHODS

        /// <summary>
        /// To launch MV scheduler when launching from MV or MV scheduler standalone.
        /// </summary>
        /// <param name="e">Startup event.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            _Log.Debug("\n\nEnter App.OnStartup!");

            //Connect to the WCF service:
            Global.WCFConnection.AutoReconnect = true;
            // AutoReconnect is set before Connect; the matching Disconnect call is in OnExit.
            Global.WCFConnection.Connect();

            Log();
            // AMSComLaunch gets the application dispatcher before the COM server is started
            // further down.
            AMSComLaunch.dispatcher = this.Dispatcher;
            // Index 0 of GetCommandLineArgs is the executable path, so the loop checks that entry
            // too.
            string[] currentArgv = System.Environment.GetCommandLineArgs();
            for (int i = 0; i < currentArgv.Length; i++)
            {
                // The user name is the text after the argument's first two characters; for
                // example, "/uOperator1" gives "Operator1".
                if (currentArgv[i].Contains("/u"))
                {
                    AMSComLaunch.AMSUserName = currentArgv[i].Substring(2);
                    Global.launchMethod = Global.LaunchMethod.CommandLineInterface;

                }
                // Both checks run on each argument, and a later match overwrites launchMethod, so
                // the last matching argument decides.
                if (currentArgv[i].Contains("/launchFromMV"))
                {
                    Global.launchMethod = Global.LaunchMethod.LaunchFrmMV;                        
                    // Everything after the switch is kept as the XML data; for example,
                    // "/launchFromMV<Data/>" stores "<Data/>".
                    Global.xmlDataFrmMV = currentArgv[i].Substring("/launchFromMV".Length);
                }
            }

            // COMInterface is the method still in place when neither switch above changed
            // launchMethod.
            if (Global.launchMethod == Global.LaunchMethod.COMInterface)
            {
                AMSComServer.Instance.Run();
            }

            // The check is keyed on the assembly name; when it returns false, the process exits
            // with code 1 before a bootstrapper is created.
            if (!ApplicationInstanceManager.CreateSingleInstance(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, SingleInstanceCallback))
            {
                try
                {
                    //another instance is already running: exit the current process.
                    System.Environment.Exit(1);
                }
                catch (Exception ex1)
                {
                    _Log.Error(@"Exception Captured in AMSComLaunch:launchSnapOn", ex1);
                    return;
                }
            }

            try
            {
                BootStrapper = new Bootstrapper();
                // BeginInvoke only queues Run on this dispatcher, so the license call below
                // executes before the bootstrapper runs.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    BootStrapper.Run(true);
                }));

                SciChart.Charting.Visuals.SciChartSurface.SetRuntimeLicenseKey("<YOUR-SCICHART-RUNTIME-LICENSE-KEY>");
            }
            catch (Exception ex)
            {
                _Log.Error(@"Exception Captured in AMSComLaunch:launchSnapOn", ex);
            }
            _Log.Debug("Exit App.OnStartup!\n\n");
        }

        /// <summary>
        /// Process the exit event.
        /// </summary>
        /// <param name="e">Event.</param>
        protected override void OnExit(ExitEventArgs e)
        {
            Global.WCFConnection.Disconnect();
            base.OnExit(e);
        }

        /// <summary>
        /// SingleInstanceCallback returns early on null arguments, then switches to the UI thread
        /// with a blocking Invoke, because the window must be activated on the thread that owns it.
        /// </summary>
        private static void SingleInstanceCallback(object sender, InstanceCallbackEventArgs args)
        {
            if (args == null)
            {
                return;
            }

            try
            {
                Application.Current.Dispatcher.Invoke(new Action<Boolean>((x) =>
                {
                    // The callback can arrive before the queued Run has finished building the
                    // container, so both the bootstrapper and its container are checked for null.
                    if (BootStrapper != null)
                    {
                        if (BootStrapper.Container != null)
                        {
                            try
                            {
                                // The window is resolved by the registration name
                                // "SchedulerMainWindow"; a resolve failure is logged and does not
                                // reach the outer catch.
                                var window = BootStrapper.Container.Resolve<MainWindow>("SchedulerMainWindow");
                                if (window != null)
                                {
                                    window.Activate();
                                }
                            }
                            catch (Exception ex)
                            {
                                _Log.Error(@"Exception Captured in AMSComLaunch:SingleInstanceCallback ", ex);
                            }
                        }
                    }
                }), true);
            }
            catch (Exception ex)
            {
                _Log.Error(@"Exception Captured in AMSComLaunch:SingleInstanceCallback ", ex);
            }
        }

        /// <summary>
        /// Set up logging
        /// </summary>
        private void Log()
        {
            // Log builds a new NLog configuration with a file target wrapped for asynchronous
            // writing. Loggers use it only once it is assigned to LogManager.Configuration at the
            // end of the method.
            LoggingConfiguration config = new LoggingConfiguration();
            FileTarget file = new FileTarget();
            config.AddTarget("file", file);

            // The log lives under the machine-wide CommonApplicationData folder, so every user on
            // the machine writes to the same file.
            file.FileName = "${specialfolder:folder=CommonApplicationData}/GALRAVIO/AMS Snap-On/Meter Verification/logs/MVScheduler1.log";
            file.ArchiveFileName = "${specialfolder:folder=CommonApplicationData}/GALRAVIO/AMS Snap-On/Meter Verification/logs/MVScheduler1.{#####}.log";
            // Once the file passes 256000 bytes it is archived under a five-digit number from the
            // {#####} pattern, and at most 20 archives are kept.
            file.ArchiveAboveSize = 256000;
            file.MaxArchiveFiles = 20;
            file.ArchiveNumbering = ArchiveNumberingMode.Rolling;
            // ConcurrentWrites lets several processes append to the same log file.
            file.ConcurrentWrites = true;

            file.Layout = "${longdate} ${level} ${message}";
            // The async wrapper queues messages and writes them on a background thread, so callers
            // do not wait on file I/O.
            AsyncTargetWrapper asyncWrapper = new AsyncTargetWrapper(file);

            config.AddTarget("file", asyncWrapper);
            // The "*" pattern matches every logger name, and Debug is the lowest level this rule
            // sends to the file.
            LoggingRule rule = new LoggingRule("*", LogLevel.Debug, asyncWrapper);
            config.LoggingRules.Add(rule);
            LogManager.Configuration = config;
        }
        #endregion METHODS
    }
}
