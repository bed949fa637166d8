/*
 * Hosts a device widget in a dialog window, along two paths. LaunchWidget wraps a widget in a new
 * one-tab launcher, shows the Apply/Cancel panel and opens the window modally. LaunchMethodWidget
 * instead puts a method widget straight into the content area, hides that panel and hands
 * ShowMethodWindow to the widget as the callback that opens the dialog. _SelectedLauncher is set
 * only by LaunchWidget and drives Apply, Remove, RemoveAll and tab selection. The menu and
 * disposal code find the method widget through popupContent.Content, and finishing a method closes
 * the window.
 */
using DPI;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MeterVerification
{
    public partial class PopupWindow : WindowControl, IWidgetLauncher
    {        
        /// <summary>
        /// Stays null on the method-widget path, so OnApply and RemoveAll do nothing there.
        /// </summary>
        private ITabWidgetLauncher _SelectedLauncher = null;
        private BrushConverter brushConverter = new BrushConverter();
        public WidgetDefinition widgetdef { get; set; }
        public IDPIContainer _Container { get; set; }
        public IDevice Device { get; set; }

        /// <summary>
        /// The device must already have its resource provider, because ApplyLabel reads localized
        /// text from it during construction.
        /// </summary>
        public PopupWindow(IDevice device)
        {
            InitializeComponent();
            // Manual sizing keeps the window's own dimensions instead of growing to fit the hosted
            // widget.
            this.SizeToContent = SizeToContent.Manual;
            this.ShowInTaskbar = true;
            // Pack URI that loads the window icon from a resource inside the module's assembly.
            this.Icon = new BitmapImage(new Uri("pack://application:,,,/MeterVerification;component\\" +
                "AppData\\Images\\NewGalravioMeterVerificationIcon.ico"));
            this.Device = device;
            this.ApplyLabel();            
        }

        private void ApplyLabel()
        {
            // Button texts use "res_" prefixed keys, while the menu headers below are looked up by
            // their plain names.
            this.btnApply.Content = this.Device.ResourceProvider.GetString("res_Apply");
            this.btnCancel.Content = this.Device.ResourceProvider.GetString("res_Cancel");
            this.File.Header = this.Device.ResourceProvider.GetString("File");
            this.Exit.Header = Device.ResourceProvider.GetString("Exit");
            this.Tools.Header = this.Device.ResourceProvider.GetString("Tools");
            this.Options.Header = Device.ResourceProvider.GetString("Options");
            this.Help.Header = Device.ResourceProvider.GetString("Help");
            this.About.Header = Device.ResourceProvider.GetString("About");
        }

        public void Dispose()
        {

        }

        public void Launch(string widgetSetName)
        {

        }

        /// <summary>
        /// Apply is enabled only when the newly selected tab holds a named widget whose definition
        /// allows saving. A tab with no widget, or an unnamed one, leaves the button as it was.
        /// </summary>
        private void PopupWindow_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = this._SelectedLauncher as TabControl;
            var selectedTab = tabControl.SelectedItem as TabItem;
            if (selectedTab == null)
            {
                return;
            }

            IWidget widget = selectedTab.Content as IWidget;
            if (widget == null || string.IsNullOrEmpty(widget.WidgetName))
            {
                return;
            }
            bool canSave = (widget.Definition as WidgetDefinition).CanSave;
            this.btnApply.IsEnabled = canSave;

        }

        public void LaunchWidget(string widgetName)
        {
            TabWidgetLauncher tabLauncher = new TabWidgetLauncher();
            tabLauncher.Device = this.Device;
            // The widget's definition comes from the device configuration by name. Its Label is a
            // resource key, used for both the tab header and the title.
            WidgetDefinition widgetDef = this.Device.DeviceConfiguration.GetWidgetDefinition(widgetName);
            IWidget widget = (IWidget)this.Device.ControlFactory.CreateWidget(null, this.Device, null, widgetDef);
            widget.WidgetName = widgetName;
            widget.EnableCloseWidget = true;
            TabItem newTab = new TabItem()
            {
                Header = this.Device.ResourceProvider.GetString(widgetDef.Label),
                Content = widget
            };
            // Turns off keyboard Tab navigation within the new tab item.
            KeyboardNavigation.SetTabNavigation(newTab, KeyboardNavigationMode.None);
            ((TabControl)tabLauncher).Items.Add(newTab);
            popupContent.Content = tabLauncher;            
            this.SetWindowTitle(this.Device.ResourceProvider.GetString(widgetDef.Label));            
            this._SelectedLauncher = tabLauncher;
            ((TabControl)this._SelectedLauncher).SelectionChanged += new SelectionChangedEventHandler(PopupWindow_SelectionChanged);
            this.actionPanel.Visibility = Visibility.Visible;
            // Blocks until the window closes.
            this.ShowDialog();
        }

        public void LaunchMethodWidget(string widgetName)
        {
            // Caps the height at 90% of the primary screen; on a 1080-pixel screen that is 972.
            this.MaxHeight = SystemParameters.PrimaryScreenHeight * 0.9; //PA2.5-#33- MethodSet Window Exceeds Screen

            MethodWidgetDefinition methodWidgetDef = this.Device.DeviceConfiguration.GetWidgetDefinition(widgetName)
                                               as MethodWidgetDefinition;
            // Unlike LaunchWidget, this passes the DPI container to the factory.
            MethodWidget mWidget = this.Device.ControlFactory.CreateWidget(this._Container,
                this.Device, null, methodWidgetDef) as MethodWidget; //PA2.5-#29- Method Finished Not Contributing to Overall Test Status
            // Removed again in DisposeMethodWidget.
            mWidget.FinishMethodClicked += OnMethodFinish;
            mWidget.WidgetName = widgetName;
            mWidget.EnableCloseWidget = true;

            //PA2.5 - START: Idle Screen Properties
            // Set the Idle Screen properties
            mWidget.MethodWidgetDefinition = methodWidgetDef;
            mWidget.ParentWindow = this;
            //PA2.5 - STOP: Idle Screen Properties

            popupContent.Content = mWidget;
            // Method widgets don't use the Apply/Cancel panel.
            this.actionPanel.Visibility = Visibility.Collapsed;
            // The window is not shown here; ShowMethodWindow opens it when called back.
            mWidget.ChooseOrLoadMethodPath(new GenericCallback(this.ShowMethodWindow));            
        }

        //PA2.5 - START: Properties for the Options window
        private void Options_Click(object sender, RoutedEventArgs e)
        {
            // Options does nothing unless a method widget is hosted.
            MethodWidget mWidget = this.popupContent.Content as MethodWidget;
            if (mWidget != null)
            {
                MethodPageDefinition activeWidget = mWidget.GetActiveWidget() as MethodPageDefinition;
                LanguageOptions opt = new LanguageOptions(this.Device);
                if (activeWidget != null)
                {
                    //PA2.5 - START: Disable the Result Page properties in the Options window
                    string pageName =  activeWidget.Name;
                    // On these two result pages, report, graph and signature options are disabled
                    // and a note is shown instead.
                    if (pageName == "PreviousMVResultPage" || pageName == "PreviousTestReport")
                    {
                        opt.SnapOnReportOptions.IsEnabled = false;
                        opt.TubeStiffnessGraph.IsEnabled = false;
                        opt.TubeStiffnessConfidenceIntervals.IsEnabled = false;
                        opt.CustomerSignature.IsEnabled = false;
                        opt.WitnessSignature.IsEnabled = false;
                        opt.SnapOnNote.Visibility = Visibility.Visible;
                    }
                    //PA2.5 - END: Disable the Result Page properties in the Options window
                }
                // Loads the format settings before the modal dialog opens.
                opt.LoadSMVFormat();
                opt.ShowDialog();
            }
        }
        //PA2.5 - STOP: Properties for the Options window

        private void About_Click(object sender, RoutedEventArgs e)
        {
            AboutMeterVerification about = new AboutMeterVerification(this.Device);
            about.ShowDialog();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        
        private void OnMethodFinish(object sender, IMethodPage currentPage)
        {
            // Finishing the method ends the whole popup session.
            this.Close();
        }

        /// <summary>
        /// Ignores the loaded-method argument and only opens the window modally.
        /// </summary>
        public void ShowMethodWindow(object methodLoaded)
        {
            this.ShowDialog();
        }

        private void widget_FinishMethodClicked(object sender, IMethodPage currentPage)
        {
            this.Close();
        }

        private void SetWindowTitle(string windowName)
        {
            // With device "D1" and label text "Setup", the title becomes "D1 - Setup".
            if (this.Device.DeviceName != null)
            {
                this.Title = this.Device.DeviceName + " - " + windowName;
            }
            else
            {
                this.Title = windowName;
            }
        }
    
        public void Remove(string widgetName)
        {
            this._SelectedLauncher.Remove(widgetName);
        }

        /// <summary>
        /// Always detaches the finish handler, but disposes the widget only when it has a
        /// controller.
        /// </summary>
        private void DisposeMethodWidget()
        {
            MethodWidget mWidget = this.popupContent.Content as MethodWidget;
            if (mWidget != null)
            {
                mWidget.FinishMethodClicked -= OnMethodFinish;
                if (mWidget.Controller != null)
                {
                    mWidget.Dispose();
                    mWidget = null;
                }
            }
        }

        protected override void Dispose(bool isDisposable)
        {
            // Only method-widget content gets disposed; the tab launcher path has nothing released
            // here.
            if (isDisposable &&  popupContent.Content is MethodWidget)
            {
                DisposeMethodWidget();                
            }
        }

        public void RemoveAll()
        {
            if (this._SelectedLauncher != null)
            {
                ((TabWidgetLauncher)this._SelectedLauncher).Items.Clear();
                this._SelectedLauncher.RemoveAll();
            }            
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            if (this._SelectedLauncher != null)
            {
                IWidget widget = this._SelectedLauncher.GetActiveWidget();
                if (widget != null)
                {
                    // The controller is looked up by the widget's string form.
                    IWidgetController controller = this.Device.GetWidget(widget.ToString());
                    //Hot Couple the Hot Items list which don't have EffectGroup
                    controller.AsyncIO.WriteHotItemsAsync(1, delegate (WriteResponse writeResponse)
                    {
                        // Only a good status with results clears the written items from the
                        // controller's list; other responses leave them pending and report
                        // nothing.
                        if (StatusCode.IsGood(writeResponse.Status) && (writeResponse.ResultCollection != null))
                        {
                            Log.Debug("Write Value Sucessful");
                            controller.ClearHotItems(writeResponse.ResultCollection);
                        }
                    });
                }
            }
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// PA2.5-#33- MethodSet Window Exceeds Screen
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Closes without writing anything, unlike Apply.
            Close(); //Close the PopUp window
        }
    }
}
