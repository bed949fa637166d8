/*
 * Builds the application's main window at startup. CreateShell shows a splash, reads a language
 * code from a settings INI file, and constructs the application object. It then runs four startup
 * checks in a fixed order and stops at the first that returns false. Once all pass, it loads
 * features and attaches a control factory and a widget controller to the device. It then hides the
 * splash and opens the main window on the verification widget. Modules come from a catalog read
 * from the application configuration.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using DPI;
using SOLRELIO.Core;
using SOLRELIO.UI;
using SOLRELIO.DortaTro;

using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.UnityExtensions;
using NLog;
using SingleInstanceDemoApp.ConsoleApp;
using MVScheduler;

namespace MeterVerification
{
    class Bootstrapper : UnityBootstrapper
    {
        protected ISnapOnApplication _SnapOnApplication = null;
        protected IDPIPackage _Package = null;

        [DllImport("user32.dll")]
        private static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Passed to the application constructor in CreateShell, so it should be assigned before
        /// the shell is created.
        /// </summary>
        public AMSDeviceIdentity Identity { get; set; }

        public Bootstrapper()
            : base()
        {
            Log.Debug("Initialized Bootstrapper");
        }

        protected bool Initialize()
        {
            return true;
        }

        public IWidgetController Controller { get; set; }

        /// <summary>
        /// Returns null when any startup step fails, so no main window is shown; each failure path
        /// sets MeterVerificationApplication.Exit, ends the COM server loop and closes the splash.
        /// </summary>
        protected override DependencyObject CreateShell()
        {
            Log.Debug("\nEnter CreateShell");

            // Topmost is switched on for the Show call and off right after, which brings the
            // splash to the front without keeping it above other windows.
            Splasher.Splash = new Splash();
            Splasher.Splash.Topmost = true;
            Splasher.Show();
            Splasher.Splash.Topmost = false;

            string strCurrentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            //For Unit debugging purpose
            if (strCurrentPath.Contains("file:\\"))
            {
                strCurrentPath = strCurrentPath.Replace("file:\\", "");
            }

            DalraLor.IniFile _IniFile = new DalraLor.IniFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GALRAVIO\\AMS Snap-On\\Meter Verification\\Settings.ini");
            // Default used when the Language key is missing or empty; a non-numeric value makes
            // Convert.ToInt16 throw, and nothing here catches it.
            int _nLanguage = 1033;
            string strLanguage = _IniFile.ReadValue("General", "Language");
            if (!(String.IsNullOrEmpty(strLanguage)))
            {
                _nLanguage = Convert.ToInt16(strLanguage);
            }

            _SnapOnApplication = new MeterVerificationApplication(Identity, strCurrentPath, _nLanguage);
            _SnapOnApplication.LoadResourceFile();

            // Each later step runs only if every earlier one returned true.
            if ( false == _SnapOnApplication.StartOPCServer() )
            {
                Log.Error("StartOPCServer Failed. Exit Application!");
                MeterVerificationApplication.Exit = true;
                AMSComServer.Instance.Exit();
                Splasher.Splash.Close();
                return null;
            }

            if(false == _SnapOnApplication.InitializeDataSource())
            {
                Log.Error("InitializeDataSource Failed. Exit Application!");
                MeterVerificationApplication.Exit = true;
                AMSComServer.Instance.Exit();
                Splasher.Splash.Close();
                return null;
            }

            if (false == _SnapOnApplication.BuildDevice())
            {
                Log.Error("BuildDevice Failed. Exit Application!");
                MeterVerificationApplication.Exit = true;
                AMSComServer.Instance.Exit();
                Splasher.Splash.Close();
                return null;
            }

            if (false == _SnapOnApplication.CheckDeviceValidity())
            {
                Log.Error("Device Validity Failed. Exit Application!");
                MeterVerificationApplication.Exit = true;
                AMSComServer.Instance.Exit();
                // Only this failure path stops and disconnects the device, since BuildDevice has
                // already returned true by this point.
                _SnapOnApplication.Device.Stop();
                _SnapOnApplication.Device.Disconnect();
                Splasher.Splash.Close();
                return null;
            }

            _SnapOnApplication.ReadFeatures();

            // The factory is attached before the controller and main window are created from this
            // device.
            _SnapOnApplication.Device.ControlFactory = new SnapOnControlFactory();

            this.Controller = new WidgetController(_SnapOnApplication.Device);
            // Looked up under the same name that LaunchMethodWidget opens below.
            this.Controller.Definition = _SnapOnApplication.Device.DeviceConfiguration.GetWidgetDefinition("MeterWidgetVerification");

            // On success the splash is emptied and collapsed rather than closed, unlike the
            // failure paths.
            Splasher.Splash.Content = null;
            Splasher.Splash.Visibility = Visibility.Collapsed;

            IDPIContainer _Container = new DPIContainer(this.Container);

            // Invoke runs synchronously on the UI dispatcher, so the wait cursor is in place
            // before the main window is built.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate { Mouse.OverrideCursor = Cursors.Wait; }));

            // The object initializer runs after the constructor, so the window's _Container member
            // ends up as the application's container, while the constructor received the
            // DPIContainer wrapping the bootstrapper's Unity container.
            MainWindow _MainWindow = new MainWindow(_SnapOnApplication.Device, _Container)
            {
                _Container = _SnapOnApplication.Container,
            };

            // Set the ResourceElement for Error-Recovery
            SnapOnControlFactory.ResourceElement = _MainWindow.popupContent;

            // Display the Launch Widget
            _MainWindow.LaunchMethodWidget("MeterWidgetVerification");

            // The "as" cast leaves AuditTrail.Identity null if the device identity is not an
            // AMSDeviceIdentity.
            AuditTrail.Identity = _SnapOnApplication.Device.Identity as AMSDeviceIdentity;

            Log.Debug("Exit CreateShell\n\n");

            return _MainWindow;
        }

        void SingleInstanceCallback(object sender, InstanceCallbackEventArgs args)
        {
        }

        protected override void InitializeModules()
        {
            base.InitializeModules();
        }

        protected override IModuleCatalog GetModuleCatalog()
        {
            return new ConfigurationModuleCatalog();
        }

    }

}
