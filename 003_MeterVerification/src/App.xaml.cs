using System;
using DPI.Windows;
using Microsoft.Practices.Unity;
using NLog;
using SingleInstanceDemoApp.ConsoleApp;
using SciChart.Charting.Visuals;
using MVScheduler;

namespace MeterVerification
{
    public partial class App : System.Windows.Application
    {
        private Bootstrapper _BootStrapper;
        private static readonly Logger  _Log = LogManager.GetLogger("App");

        bool CommandLineLaunch = false;          //debug command line launch
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);
            // Logging is configured before the first log call. The static logger picks up the new
            // configuration.
            Log();

            _Log.Debug("\n\n Enter App.OnStartup!");
           
            // Keyed by assembly name. A later launch is refused here, and the running copy gets
            // SingleInstanceCallback instead.
            if (!ApplicationInstanceManager.CreateSingleInstance(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, SingleInstanceCallback))
            {
                _Log.Debug("An instance of the Meter Verification SNAP-ON is already running.", "Meter Verification v3.4");
                DPIMessageBox.Show("An instance of the Meter Verification SNAP-ON is already running.", "Meter Verification v3.4");
                return;
            }
           
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the executable path, so at least two real switches are needed. For
            // example, "app.exe /dX /uY" has Length 3.
            CommandLineLaunch = (args.Length > 2);

            // Only an automation launch starts the COM server. The command-line path reads its
            // identity from the arguments and AMSDeviceList.xml instead.
            if (CommandLineLaunch == false)
            {
                 // Run the com server
                 AMSComServer.Instance.Run();
                 _Log.Debug(" AMSComServer.Instance.Run() Exit!");
            }

            // Now create the prism application (to replace the need to declare statrup uri in app.xaml
            _Log.Debug("OnStartup: Before initializing BootStrapper");
            try
            {
                // Identity is resolved before Run. BeginInvoke defers Run until after OnStartup
                // returns.
                _BootStrapper = new Bootstrapper()
                {
                    Identity = CommandLineLaunch ? LaunchIdentity.GetDeviceCommandLineLaunch(args) : LaunchIdentity.GetDeviceCOMLaunch(AMSComLaunch.AMSdata)
                };
          
                // Run the bootstrapper. Note we aren't using a synchronization context here.
                Current.Dispatcher.BeginInvoke(new Action(() => _BootStrapper.Run(true)));
                SciChartSurface.SetRuntimeLicenseKey("YOUR_SCICHART_LICENSE_KEY");
            }
            catch (Exception ex)
            {
                _Log.Error("Exception Captured in App:OnStartup ", ex);
            }

            _Log.Debug("\n Exit App.OnStartup!\n\n");
        }
        // Callback for SNAPON is already running
        void SingleInstanceCallback(object sender, InstanceCallbackEventArgs args)
        {
            if (args == null || this.Dispatcher == null)
            {
                return;        // get out its not initialised
            }

            Action<bool> action = (x =>
            {
                // A second launch can arrive before Run has built the container. In that case no
                // window is activated.
                if (_BootStrapper != null && _BootStrapper.Container != null)
                {
                    try
                    {
                        var mainWindow = _BootStrapper.Container.Resolve<MainWindow>("MeterVerificationWindow");
                        if (mainWindow != null)
                        {
                            mainWindow.Activate();
                        }
                    }
                    catch (Exception e)
                    {
                        _Log.Error("Exception Captured in App:SingleInstanceCallback", e);
                    }
                }
            });

            // Force it to run in the main UI thread
            this.Dispatcher.Invoke(action, true);
        }
        private void Log()
        {
            var config = new NLog.Config.LoggingConfiguration();

            // Targets where to log to: File
            var fileTarget = new NLog.Targets.FileTarget();
            config.AddTarget("file", fileTarget);

            fileTarget.FileName = "${specialfolder:folder=CommonApplicationData}/GALRAVIO/AMS Snap-On/Meter Verification/logs/MeterVerification1.log";
            // With rolling numbering, archive .00000 is always the newest. Beyond 20 archives the
            // oldest is deleted, which caps the archives at about 20 × 256000 bytes.
            fileTarget.ArchiveFileName = "${specialfolder:folder=CommonApplicationData}/GALRAVIO/AMS Snap-On/Meter Verification/logs/MeterVerification1.{#####}.log";
            fileTarget.ArchiveAboveSize = 2*128000;	// (2 * 128000) size in bytes before file will be archived i.e. 256000 = 250KB.
            fileTarget.MaxArchiveFiles = 20;        // Max number of log files to archive
            fileTarget.ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.Rolling;
            // Allows more than one process to append to the same log file.
            fileTarget.ConcurrentWrites = true;
            fileTarget.Layout = "${longdate} ${level} ${message}";
            var asyncFileTarget = new NLog.Targets.Wrappers.AsyncTargetWrapper(fileTarget);//Use async override so that it doesn't block calling code execution on I/O
            config.AddTarget("file", asyncFileTarget);

            // Rules for mapping loggers to targets            
            var rule = new NLog.Config.LoggingRule("*", LogLevel.Debug, asyncFileTarget);
            // The rule targets the async wrapper directly, so every logger at Debug or above
            // writes through it.
            config.LoggingRules.Add(rule);

            // Apply config           
            NLog.LogManager.Configuration = config;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        protected override void OnLoadCompleted(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnLoadCompleted(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
        }

    }
}
