/*
 * Hosts the meter verification main window: the constructor builds an About entry for the window's
 * system menu, labels the menus from the device's resource strings and registers the window in the
 * container. Once loaded, the window adds that entry to the native system menu and hooks its
 * message loop, so picking the entry opens the About dialog. LaunchMethodWidget puts a method
 * widget into popupContent and shows the window modally once the widget has loaded its method
 * path. Help, Options and closing then depend on that widget's active page or on whether it is
 * ready to close. Closing with a ready widget stops the device and ends the process.
 */
using System;
using DPI;
using SOLRELIO.Common;
using SOLRELIO.Network;
using System.Windows;
using SOLRELIO.UI;
using SOLRELIO.Controls;
using SOLRELIO.DortaTro;
using System.Linq;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.ComponentModel;


namespace MeterVerification
{
    public partial class MainWindow : WindowControl, IWidgetLauncher
    {

        /// <summary>
        /// Backs MenuItems, the entries that MainWindow_Loaded adds to the native system menu and
        /// that WndProc matches against WM_SYSCOMMAND.
        /// </summary>
        public static readonly DependencyProperty MenuItemsProperty =
                DependencyProperty.Register("MenuItems", typeof(FreezableCollection<SystemMenuItem>), typeof(MainWindow),
                new PropertyMetadata(OnMenuItemsChanged));

        /// <summary>
        /// Win32 message ids handled in WndProc: WM_SYSCOMMAND arrives when a system menu command
        /// is picked, and WM_INITMENUPOPUP arrives just before a menu opens.
        /// </summary>
        private const UInt32 WM_SYSCOMMAND = 0x0112;
        private const UInt32 WM_INITMENUPOPUP = 0x0117;
        /// <summary>
        /// Flags combined in the InsertMenu and EnableMenuItem calls; MF_STRING and MF_ENABLED are
        /// zero, so ORing them in changes nothing and only names the intent.
        /// </summary>
        private const uint MF_SEPARATOR = 0x00000800;
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_BYPOSITION = 0x00000400;
        private const uint MF_STRING = 0x00000000;
        private const uint MF_ENABLED = 0x00000000;
        private const uint MF_DISABLED = 0x00000002;

        /// <summary>
        /// Passing false for bRevert returns the window's own modifiable copy of the system menu
        /// instead of resetting it.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// InsertMenu reads position as an item id or as a zero-based index, depending on whether
        /// flags holds MF_BYCOMMAND or MF_BYPOSITION.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InsertMenu(IntPtr hmenu, int position, UInt32 flags, UInt32 item_id,
            [MarshalAs(UnmanagedType.LPTStr)] string item_text);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// These record the window's laid-out size on first load; MainWindow_Loaded copies the
        /// width into MaxWidth.
        /// </summary>
        protected static DependencyProperty InitialMinHeightProperty = DependencyProperty.Register("InitialMinHeight", typeof(Double), typeof(MainWindow));
        protected static DependencyProperty InitialMinWidthProperty = DependencyProperty.Register("InitialMinWidth", typeof(Double), typeof(MainWindow));

        /// <summary>
        /// Handle of the system menu, fetched in MainWindow_Loaded; WndProc compares it with the
        /// WM_INITMENUPOPUP wParam to tell the system menu apart from other popups, so it stays
        /// zero until the window has loaded.
        /// </summary>
        IntPtr systemMenu;

        /// <summary>
        /// Remove and RemoveAll forward to this launcher; RemoveAll skips the call when it is null.
        /// </summary>
        private ITabWidgetLauncher _SelectedLauncher;

        public FreezableCollection<SystemMenuItem> MenuItems
        {
            get { return (FreezableCollection<SystemMenuItem>)GetValue(MenuItemsProperty); }
            set { SetValue(MenuItemsProperty, value); }
        }

        public WidgetDefinition widgetdef { get; set; }

        /// <summary>
        /// Passed to the control factory when LaunchMethodWidget creates the method widget.
        /// </summary>
        public IDPIContainer _Container { get; set; }

        /// <summary>
        /// Assigned at the end of the constructor; WndProc, the Help, Options and About handlers,
        /// Disconnect and LaunchMethodWidget all read it.
        /// </summary>
        public IDevice Device { get; set; }

        protected Double InitialMinHeight
        {
            get { return (Double)GetValue(InitialMinHeightProperty); }
            set { SetValue(InitialMinHeightProperty, value); }
        }

        protected Double InitialMinWidth
        {
            get { return (Double)GetValue(InitialMinWidthProperty); }
            set { SetValue(InitialMinWidthProperty, value); }
        }


        /// <summary>
        /// For a non-null value on a MainWindow, this assigns the same collection to MenuItems
        /// again; a null value gets no further handling here.
        /// </summary>
        private static void OnMenuItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MainWindow window = d as MainWindow;

            if (window != null)
            {
                if (e.NewValue != null)
                {
                    window.MenuItems = e.NewValue as FreezableCollection<SystemMenuItem>;
                }
            }
        }


        /// <summary>
        /// Hook added to the window's HwndSource in MainWindow_Loaded, so it sees the window's
        /// messages; it returns zero and sets handled only for the two messages it acts on.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch ((UInt32)msg)
            {
                case WM_SYSCOMMAND:
                    // For WM_SYSCOMMAND, wParam carries the id of the chosen command, so a match
                    // means one of this window's own entries was picked rather than a built-in
                    // command.
                    SystemMenuItem menuItem =
                        MenuItems.Where(mi => mi.Id == wParam.ToInt32()).FirstOrDefault();

                    if (menuItem != null)
                    {
                        if (Device != null)
                        {
                            // Entries are recognised by their header text, and both About titles
                            // are tested because the constructor picks one of the two depending on
                            // the IsOnlineMV feature.
                            if (menuItem.Header == Device.ResourceProvider.GetString("MVSmartAboutWindowTitle") ||
                                menuItem.Header == Device.ResourceProvider.GetString("MVAboutWindowTitle"))
                            {
                                AboutMeterVerification ab = new AboutMeterVerification(Device);
                                // The shared WindowOwner, which the constructor points at this
                                // window, makes the main window own the dialog.
                                ab.Owner = MeterVerificationWindowOwner.WindowOwner;
                                ab.ShowDialog();
                            }
                        }

                        // Any matched entry is marked handled, even when Device is null or the
                        // header is not an About title, so the default processing does not receive
                        // these ids.
                        handled = true;
                    }
                    break;
                case WM_INITMENUPOPUP:
                    // wParam is the handle of the menu about to open; only the system menu is
                    // touched, and its custom entries are enabled again each time it opens.
                    if (systemMenu == wParam)
                    {
                        foreach (SystemMenuItem mi in MenuItems)
                        {
                            EnableMenuItem(systemMenu, (UInt32)mi.Id, MF_ENABLED);
                        }

                        handled = true;
                    }
                    break;
            }

            return IntPtr.Zero;
        }

        System.Windows.Media.BrushConverter brushConverter = new System.Windows.Media.BrushConverter();
        

        public MainWindow(IDevice device, SOLRELIO.UI.IDPIContainer DPIUnityContainer)
        {
            this.InitializeComponent();

            // Topmost is set here and cleared in MainWindow_Loaded, so the window comes up in
            // front of others but does not stay on top.
            this.Topmost = true;

            // The collection must exist before the About entry is added; MainWindow_Loaded later
            // inserts whatever it holds.
            MenuItems = new FreezableCollection<SystemMenuItem>();
            // Each new MainWindow replaces the shared owner used for the About dialog opened from
            // the system menu.
            MeterVerificationWindowOwner.WindowOwner = this;

            SystemMenuItem meterVerAbout = new SystemMenuItem();

            // Example: with IsOnlineMV enabled the entry reads the MVSmartAboutWindowTitle string,
            // otherwise MVAboutWindowTitle.
            if (device.IsFeatureEnabled("IsOnlineMV"))
            {
                meterVerAbout.Header = device.ResourceProvider.GetString("MVSmartAboutWindowTitle");
            }
            else
            {
                meterVerAbout.Header = device.ResourceProvider.GetString("MVAboutWindowTitle");
            }

            MenuItems.Add(meterVerAbout);

            // Uses the device parameter, because the Device property is only assigned further
            // down.
            ApplyLabels(device);

            // Registers this instance in the DPI container under the name MeterVerificationWindow.
            DPIUnityContainer.RegisterInstanceWithLifetimeManager<MainWindow>("MeterVerificationWindow", this);


            this.ShowInTaskbar = true;
            // Native menu changes need the window handle, so they wait for the Loaded event.
            this.Loaded += MainWindow_Loaded;
            this.Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MeterVerification;component" +
               "\\AppData\\Images\\NewGalravioMeterVerificationIcon.ico"));
            System.Windows.Media.Imaging.BitmapImage bmi = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MeterVerification;component" +
               "\\AppData\\Images\\NewGalravioMeterVerificationIcon.ico"));

            Device = device;
            this.Focus();
            Closing += MainWindow_Closing;
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Runs once the window has a handle and a layout: it clears Topmost, edits the system
        /// menu, installs the message hook and the F1 help binding, and fixes the size limits.
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;

            WindowInteropHelper wih = new WindowInteropHelper(this);
            systemMenu = GetSystemMenu(wih.Handle, false);

            // A separator goes in only when there are entries to set apart from the built-in
            // commands.
            if (MenuItems.Count > 0)
            {
                InsertMenu(systemMenu, -1, MF_BYCOMMAND | MF_SEPARATOR, 0, string.Empty);
            }

            foreach (SystemMenuItem mi in MenuItems)
            {
                // Each entry's Id is used both as its insert position and as the command id that
                // WndProc later receives in wParam.
                InsertMenu(systemMenu, mi.Id, MF_BYPOSITION | MF_STRING, (UInt32)mi.Id, mi.Header);
            }

            HwndSource source = HwndSource.FromHwnd(wih.Handle);
            // From here on, WndProc receives the window's messages.
            source.AddHook(new HwndSourceHook(WndProc));

            // Binds ApplicationCommands.Help, which WPF raises for F1, to HelpExecuted;
            // CanHelpExecute always reports it as available.
            System.Windows.Input.CommandBinding cb = new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Help);
            cb.CanExecute += new System.Windows.Input.CanExecuteRoutedEventHandler(CanHelpExecute);
            cb.Executed += new System.Windows.Input.ExecutedRoutedEventHandler(HelpExecuted);
            this.CommandBindings.Add(cb);


            // Layout has finished by Loaded, so ActualWidth and ActualHeight hold real sizes; the
            // width becomes MaxWidth, so the window cannot grow wider than it first appeared.
            InitialMinWidth = this.ActualWidth;
            InitialMinHeight = this.ActualHeight;

            MaxWidth = InitialMinWidth;
            // Height may grow to 96% of the primary screen, for example 1036.8 on a
            // 1080-pixel-high screen.
            MaxHeight = SystemParameters.PrimaryScreenHeight * .96;

        }



        /// <summary>
        /// Replaces the menu headers with localized strings from the device's resource provider,
        /// looked up by keys equal to the menu names.
        /// </summary>
        public void ApplyLabels(IDevice device)
        {
            File.Header = device.ResourceProvider.GetString("File");
            Exit.Header = device.ResourceProvider.GetString("Exit");
            Tools.Header = device.ResourceProvider.GetString("Tools");
            Options.Header = device.ResourceProvider.GetString("Options");
            Help.Header = device.ResourceProvider.GetString("Help");
            About.Header = device.ResourceProvider.GetString("About");
        }

        private void CanHelpExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Opens the compiled help file at a topic chosen from the active method page.
        /// </summary>
        private void HelpExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {

            string userPath = SnapOnApplication.GetCommonAppDataPath("\\Settings.ini");
            string languageString = string.Empty;

            // Language stays empty when no settings path is returned, and an empty value selects
            // the default help file.
            if (userPath != null)
            {
                DalraLor.IniFile ini = new DalraLor.IniFile(userPath);
                languageString = ini.ReadValue("General", "Language");
            }

            // A Language value of 1041 picks the Japanese help file; any other value, including
            // empty, picks MeterVerification.chm.
            string helpFileName = languageString == "1041" ? "MeterVerification_JP.chm" : "MeterVerification.chm";
            string helpPath = SnapOnApplication.GetAbsoultePath("\\" + helpFileName);
            // Default topic, used when no method widget is loaded, when the widget has no active
            // page, or when the page name is not listed below; for example, MVResultPage opens
            // Test Results Panel.htm.
            string topic = "Sensor and Transmitter Configuration Panel.htm";

            MethodWidget mw = popupContent.Content as MethodWidget;

            if (mw != null)
            {
                MethodPageDefinition methodPageDef = mw.GetActiveWidget();

                if (methodPageDef != null)
                {
                    switch (methodPageDef.Name)
                    {
                        case "DeviceInfoPage":
                            topic = "Sensor and Transmitter Configuration Panel.htm";
                            break;
                        case "TestDefinitionPage":
                            topic = "Test Definition Panel.htm";
                            break;
                        case "MVStartPage":
                            topic = "Start Panel.htm";
                            break;
                        case "MVResultPage":
                            topic = "Test Results Panel.htm";
                            break;
                        case "MVReportPage":
                            topic = "Report Panel.htm";
                            break;
                        default:
                            break;
                    }
                }
            }

            System.Windows.Forms.Help.ShowHelp(null, helpPath, topic);
        }

        /// <summary>
        /// Can perform closing checks, such as if there are unsaved changes, and cancel the closing event.
        /// Calls base class if not overridden.
        /// </summary>
        /// <param name="sender">Source of closing event.</param>
        /// <param name="e">Indicates whether the closing event should be cancelled.</param>
        public override void WindowClosing(object sender, CancelEventArgs e)
        {
            // Only a loaded method widget can stop the close: if PrepareToClose returns false the
            // close is cancelled, and if it returns true Disconnect shuts down the device and the
            // process; with no widget the window closes without Disconnect.
            MethodWidget mw = popupContent.Content as MethodWidget;

            if (mw != null)
            {
                if (mw.PrepareToClose())
                {
                    Disconnect();
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Stops the server and the device and then ends the whole process, so nothing after a
        /// successful call runs.
        /// </summary>
        void Disconnect()
        {
            // The flag is set first so that code checking MeterVerificationApplication.Exit sees shutdown before the server
            // and the device are stopped.
            MeterVerificationApplication.Exit = true;

            //Kill the ServerApplication.
            AMSComServer.Instance.Exit();

            // The device is stopped before it is disconnected.
            Device.Stop();
            Device.Disconnect();
            try
            {
                // Environment.Exit ends the process with code 0; the catch only logs an exception
                // thrown by that call itself.
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
            }

        }

        public void Launch(string widgetSetName)
        {
        }

        /// <summary>
        /// Builds the widget named widgetName from the device configuration and places it in
        /// popupContent; the window itself is shown modally only from ShowMethodWindow, which the
        /// widget calls back when its method path is ready.
        /// </summary>
        public void LaunchMethodWidget(string widgetName)
        {
            MethodWidgetDefinition methodWidgetDef = Device.DeviceConfiguration.GetWidgetDefinition(widgetName) as MethodWidgetDefinition;
            MethodWidget widget = Device.ControlFactory.CreateWidget(_Container, Device, null, methodWidgetDef) as MethodWidget;

            // Finishing the method calls OnMethodFinish, which closes this window;
            // DisposeMethodWidget later removes this handler.
            widget.FinishMethodClicked += OnMethodFinish;
            widget.WidgetName = widgetName;
            widget.EnableCloseWidget = true;
            widget.MethodWidgetDefinition = methodWidgetDef;
            widget.SetParentWindow(this);
            popupContent.Content = widget;

            // The action panel is hidden while a method widget fills the window.
            actionPanel.Visibility = Visibility.Collapsed;

            //Launch widget, but have to wait for methods to be loaded first
            widget.ChooseOrLoadMethodPath(new GenericCallback(ShowMethodWindow));
        }

        private  void OnMethodFinish(object sender, IMethodPage currentPage)
        {
            //Close popup in launcherwindow
            Close();
        }

        /// <summary>
        /// ShowDialog blocks until the window closes.
        /// </summary>
        public void ShowMethodWindow(object methodLoaded)
        {
          this.ShowDialog();
        }

        private void widget_FinishMethodClicked(object sender, IMethodPage currentPage)
        {
            this.Close();
        }

        /// <summary>
        /// Example: DeviceName "Meter1" with windowName "Report" gives "Meter1 - Report"; without a
        /// device name, the title is windowName alone.
        /// </summary>
        private void SetWindowTitle(string windowName)
        {
            if (Device.DeviceName != null)
            {
                this.Title = Device.DeviceName + " - " + windowName;
            }
            else
            {
                this.Title = windowName;
            }
        }

        public void Remove(string widgetName)
        {
            _SelectedLauncher.Remove(widgetName);
        }


        // Clean up the form
        private void DisposeMethodWidget()
        {
            MethodWidget wdgt = popupContent.Content as MethodWidget;

            if (wdgt != null)
            {
                // The handler is removed before disposing, so the widget no longer calls back into
                // this window, and the widget is disposed only when it has a Controller.
                wdgt.FinishMethodClicked -= OnMethodFinish;
                if (wdgt.Controller != null)
                {
                    wdgt.Dispose();
                    wdgt = null;
                }
            }
        }

        /// <summary>
        /// Disposes the method widget only on an explicit dispose, and only while popupContent
        /// holds one.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable && popupContent.Content is MethodWidget)
            {
                DisposeMethodWidget();
            }
        }

        /// <summary>
        /// Clears the launcher's Items before asking it to remove all widgets.
        /// </summary>
        public void RemoveAll()
        {
            if (_SelectedLauncher != null)
            {
                (_SelectedLauncher as TabWidgetLauncher).Items.Clear();
                _SelectedLauncher.RemoveAll();
            }
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
           
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens the options dialog only when a method widget is loaded; report choices are enabled
        /// on the device information page, while on the later pages the report, graph and signature
        /// options are locked and the note is shown.
        /// </summary>
        private void Options_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MethodWidget mw = popupContent.Content as MethodWidget;

            if (mw != null)
            {
                MethodPageDefinition methodPageDef = mw.GetActiveWidget();
                LanguageOptions langOptions = new LanguageOptions(Device);
                
                if (methodPageDef != null)
                {
                    switch (methodPageDef.Name)
                    {
                        case "DeviceInfoPage":
                            langOptions.SnapOnReportOptions.IsEnabled = true;
                            langOptions.SnapOnNote.Visibility = Visibility.Hidden;
                            break;

                        case "TestDefinitionPage":
                        case "MVStartPage":
                        case "MVResultPage":
                        case "MVReportPage":
                            langOptions.SnapOnReportOptions.IsEnabled = false;
                            langOptions.TubeStiffnessGraph.IsEnabled = false;
                            langOptions.TubeStiffnessConfidenceIntervals.IsEnabled = false;
                            langOptions.CustomerSignature.IsEnabled = false;
                            langOptions.WitnessSignature.IsEnabled = false;
                            langOptions.SnapOnNote.Visibility = Visibility.Visible;
                            break;
                        default:
                            break;
                    }

                }

                // LoadSMVFormat runs after the page-specific settings are applied and before the
                // modal dialog opens.
                langOptions.LoadSMVFormat();
                langOptions.ShowDialog();
            }
        }

        private void About_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unlike the About dialog opened from the system menu in WndProc, this dialog is given
            // no owner.
            AboutMeterVerification about = new AboutMeterVerification(Device);
            about.ShowDialog();
        }

        private void Exit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();

        }

        
    }

    /// <summary>
    /// Static holder for the window that owns About dialogs opened from the system menu; the
    /// constructor sets it, so the last MainWindow created wins.
    /// </summary>
    public static class MeterVerificationWindowOwner
    {
        public static Window WindowOwner
        {
            get;
            set;
        }
    }

}
