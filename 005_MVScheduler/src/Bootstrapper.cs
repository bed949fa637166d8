using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.UnityExtensions;
using System;
//
// This is the Prism.Bootstrapper class.  This class is the initialized object that sets up the PrismApplication (Microsoft.Practices.Composite.UnityExtensions).
// The PrismApplication in turn will start up and initialize EventAggregator, ModuleManager.
//
using System.Windows;
using SOLRELIO.UI;
using SOLRELIO.Common;
using System.Linq;
using NLog;

namespace MVScheduler
{
    /// <summary>
    /// Unity-based Prism bootstrapper. CreateShell builds the one main window and hands it to the
    /// base class as the shell.
    /// </summary>
    class Bootstrapper : UnityBootstrapper
    {
        // Class Static Data Members
        private static readonly Logger _Log = LogManager.GetLogger("Bootstrapper");

        // Class Data Members
        private IDPIContainer _DPIContainer;

        protected DPI.Localization.IResourceProvider _ResourceProvider;
        protected SOLRELIO.Core.IDPIPackage _Package = null;

        //Properties
        public DeviceIdentity Identity { get; set; }

        // Class Constructors
        public Bootstrapper()
            : base()
        {
            _Log.Debug("Bootstrapper Initialized");
            
        }

        // Bootstrapper methods
        protected bool Initialize()
        {
            
            return true;
        }

        /// <summary>
        ///   The Shell creation methods call the initialization for the application and will create the Views and start threads
        /// </summary>
        /// <returns></returns>
        protected override DependencyObject CreateShell()
        {
            _Log.Debug("\n\nEnter CreateShell");

            // Single instance application, switch to this application if it is running
            // Only an instance in this user's session counts, as for the instance manager's handle.
            System.Diagnostics.Process current = System.Diagnostics.Process.GetCurrentProcess();
            System.Diagnostics.Process[] arrProcess = System.Diagnostics.Process.GetProcessesByName("MVScheduler").Where(p => p.Id != current.Id && p.SessionId == current.SessionId).ToArray();

            if (arrProcess.Count() > 0)
            {
                SetForegroundWindow(arrProcess[0].MainWindowHandle);
                Application.Current.Shutdown();
                return null;
            }
            // MainWindow takes the DPI wrapper around the Unity container rather than the raw
            // container.
            _DPIContainer = new SOLRELIO.Core.DPIContainer(Container);
            MainWindow mainwnd = new MainWindow(_DPIContainer);

            // Initialize and Show are queued on the window's dispatcher, so they run only after
            // CreateShell has returned and the bootstrapper has finished its own startup work. The
            // window is returned before it has been initialized or shown.
            mainwnd.Dispatcher.BeginInvoke((Action)(() =>
            {
                mainwnd.Initialize();
                mainwnd.Show();
            }));
            _Log.Debug("Exit CreateShell\n\n");
            return mainwnd;
        }

        protected override void InitializeModules()
        {
            base.InitializeModules();
        }

        protected override IModuleCatalog GetModuleCatalog()
        {
            // Module list comes from the modules section of the application configuration file. An
            // empty section means no modules are loaded.
            ConfigurationModuleCatalog moduleCatalog = new ConfigurationModuleCatalog();
            return moduleCatalog;
        }
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SetForegroundWindow(IntPtr hWnd);
    }
}
