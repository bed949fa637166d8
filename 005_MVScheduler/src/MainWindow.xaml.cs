/*
 * Runs the scheduler's main window. A MainWindowViewModel, set as DataContext, holds the
 * current-task, history and scheduler-history lists, and button handlers open modal dialogs to
 * add, edit, delete and inspect tasks, view reports, export CSV and set global options. Changes go
 * out through Global helpers. Updates arrive by WCF server callbacks, Global.TaskListModified and
 * a named pipe, and are marshalled to the UI dispatcher before touching controls. The code relies
 * on this order: construction, then Initialize (view model, menu items, pipe listener), then the
 * Loaded handler (callback subscriptions, system-menu items, window hook).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DPI;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;
using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.UI;
using DPI.Windows;
using DalraLor;

namespace MVScheduler
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, ISchedulerMainWindow
    {
        #region Constructors

        /// <summary>
        /// Parameterless constructor builds the XAML tree and hooks Loaded only; unlike the
        /// container constructor it sets no container, dialog owner, icon or height.
        /// </summary>
        public MainWindow()
            : base()
        {
            this.InitializeComponent();
            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Makes this window the shared dialog owner, keeps the container and registers this
        /// instance in it, then sets icon, global reference, service-status text and height.
        /// </summary>
        public MainWindow(IDPIContainer unityContainer) 
            : base()
        {
            // InitializeComponent has to come before any use of named elements such as
            // SchedulerServicetxt below, since they are created by it.
            this.InitializeComponent();
            // Opens above other windows; MainWindow_Loaded sets Topmost back to false, so the
            // window is brought to the front once rather than pinned there.
            this.Topmost = true;
            // Dialogs opened from the pipe handler, the Loaded handler and the About menu item use
            // this static as their owner, so it must point at this window before any of them run.
            MeterVerificationSchedulerWindowOwner.WindowOwner = this;
                        
            _DPIContainer = unityContainer;

            // Registers this instance in the supplied container under the name
            // "SchedulerMainWindow".
            unityContainer.RegisterInstanceWithLifetimeManager<MainWindow>(
               "SchedulerMainWindow", this);

            Loaded += MainWindow_Loaded;

            // The pack URI loads the icon from the MVScheduler assembly's resources; Initialize
            // assigns the same icon again.
            Icon = new BitmapImage(new Uri("pack://application:,,,/MVScheduler;component\\Images\\NewGalravioMvSchedulerIcon.ico"));
            // Global._MainWindow gives code outside this class a reference to this window.
            Global._MainWindow = this;

            // Visibility here follows GetServerConnectionStatus directly; Initialize and
            // UpdateServiceComunicationStatus set this same element again later.
            SchedulerServicetxt.Visibility = Global.WCFConnection.GetServerConnectionStatus() ? Visibility.Visible : Visibility.Collapsed;

            // Height is 90 percent of the primary screen height; for example, a screen 1080 pixels
            // tall gives 972.
            this.Height = SystemParameters.PrimaryScreenHeight * 0.9;  
        }


        #endregion

        #region Properties

        /// <summary>
        /// Device type code that, together with a device revision below 7, makes
        /// ShowCurrentTaskDeviceProperties show the transmitter tag fields.
        /// </summary>
        private const int FieldbusTransmitterDeviceTypeCode = GalravioTransmitter.TYPE_2700_FIELDBUS;

        /// <summary>
        /// Caption for the message boxes; it stays null until Initialize loads the localized
        /// MVSchedulerTitle string.
        /// </summary>
        private string _MSGBoxTitle;
        /// <summary>
        /// Created in Initialize; most handlers and callbacks dereference it, so they expect
        /// Initialize to have run first.
        /// </summary>
        private MainWindowViewModel _MainWindowViewModel;
        /// <summary>
        /// Created with the window, but it listens only after Initialize subscribes
        /// PipesMessageHandler and calls Listen.
        /// </summary>
        private PipeServer _pipeServer = new PipeServer();

        /// <summary>
        /// IDPIContainer
        /// </summary>
        public IDPIContainer _DPIContainer { get; set; }

        /// <summary>
        /// IWidgetController
        /// </summary>
        public IWidgetController Controller { get; set; }

        /// <summary>
        /// ControlDefinition
        /// </summary>
        public ControlDefinition Definition { get; set; }

        public MeterVerificationContext MeterVerificationContext = new MeterVerificationContext();
        /// <summary>
        /// Returns the view model's CurrentTask for the given tag; BtnEditTask_Click uses it to
        /// check whether the selected task is running.
        /// </summary>
        public CurrentTask GetCurrentTask(String ams)
        {            
            return _MainWindowViewModel.GetTask(ams);            
        }
        #endregion

        #region Methods
        /// <summary>
        /// Applies one status callback to the current-task rows on the UI thread, reached through
        /// OnMVStatusUpdate.
        /// </summary>
        public void MVStatusUpdate(MeterVerificationTaskDefinition MVTaskDef, string statusMsg, int progress, int testResult)
        {
            // Every row whose AMSTag equals the task definition's Name is updated, so more than
            // one row can change per call.
            foreach (CurrentTask task in _MainWindowViewModel.CurrentTasksList)
            {
                if (task.AMSTag == MVTaskDef.Name)
                {
                    // A new trigger is copied onto the row's display time, its task definition
                    // and, for a grouped row, the group definition, keeping all three in step.
                    if (MVTaskDef.Trigger != null)
                    {
                        if (MVTaskDef.Trigger.TriggerTime != null)
                        {
                            // NextTime holds the display string (full weekday and month names,
                            // 24-hour time, current culture), while CurrentTaskTime keeps the raw
                            // value.
                            task.NextTime = MVTaskDef.Trigger.TriggerTime.ToString("dddd, MMMM d, yyyy HH:mm", CultureInfo.CurrentCulture);
                            task.CurrentTaskTime = MVTaskDef.Trigger.TriggerTime;
                        }
                        task.MVTaskDefinition.Trigger = MVTaskDef.Trigger;

                        if (task.MVGroupDefinition != null)
                        {
                            task.MVGroupDefinition.Trigger = MVTaskDef.Trigger;
                        }
                    }

                    // The status text is replaced, not appended to, on each callback.
                    task.Status = statusMsg;

                    // A progress of -1 means no percentage; otherwise the percentage is appended,
                    // so status "Running" with progress 40 becomes "Running(40%).".
                    if (progress != -1)
                        task.Status = task.Status + "(" + progress.ToString() + "%).";

                    // testResult 0 marks the task as in progress and any other value clears the
                    // flag; BtnEditTask_Click reads this flag to block edits.
                    task.TaskInProgress = (testResult == 0);
                    // Results 1, 2 and 4 refresh the history list, and every positive result
                    // refreshes the scheduler history. So 3 refreshes only the scheduler history,
                    // 4 refreshes both, and 0 or a negative value refreshes neither.
                    if ((testResult == 1) || (testResult == 2) || (testResult == 4))
                        _MainWindowViewModel.UpdateHistoryWindow();

                    if (testResult > 0)
                    {
                        _MainWindowViewModel.UpdateSchedulerHistoryWindow();
                    }
                }
            }
        }


        /// <summary>
        /// Delegate types used to re-invoke UpdateServiceComunicationStatus and OnTasksListModifed
        /// on the dispatcher thread.
        /// </summary>
        private delegate void UpdateServiceComunicationStatusDelegate(bool Status);
        private delegate void UpdateCurrentTasksListDelegate();

        /// <summary>
        /// Handler subscribed to the server's MVStatusUpdated callback. BeginInvoke queues
        /// MVStatusUpdate on this window's dispatcher and returns at once, so the calling thread
        /// does not wait for the UI update.
        /// </summary>
        public void OnMVStatusUpdate(MeterVerificationTaskDefinition MVTaskDef, string statusMsg, int progress, int testResult)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                MVStatusUpdate(MVTaskDef, statusMsg, progress, testResult);
            }));
        }

        /// <summary>
		/// Called when the menu items collection is replaced.
		/// </summary>
		/// <param name="d">The d.</param>
		/// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
		private static void OnMenuItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only reacts for a MainWindow with a non-null new value, which is then assigned back
            // through MenuItems.
            MainWindow win = d as MainWindow;
            if (win != null)
            {               
                if (e.NewValue != null)
                {
                    win.MenuItems = e.NewValue as FreezableCollection<SystemMenuItem>;
                }
            }
        }
        #endregion
	 	
		#region Event Handlers

        /// <summary>
        /// Lets the user pick a file and passes it to Process.Start, which opens it with the
        /// program associated with its type; a cancelled dialog does nothing.
        /// </summary>
        private void BtnBrowseReports_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string fileToBeOpen = string.Empty;
                System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
                ofd.Filter = "Data Files (*.html)|*.*";

                ofd.DefaultExt = "html";

                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Process.Start(ofd.FileName);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in MainWindow.BtnBrowseReports_Click", ex);
            }
        }

        /// <summary>
        /// Edits the customer information kept in global settings. A temporary task definition
        /// carries the current value into the CustomInformation dialog by ref, and whatever
        /// customer info it holds after the dialog closes is saved back.
        /// </summary>
        private void BtnCustomInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MeterVerificationTaskDefinition meterVerificationTaskDef = new MeterVerificationTaskDefinition();
                GlobalSettingsDefinition globalSettingsDef = Global.GetGlobalSettings();

                if (globalSettingsDef != null)
                {
                    if (globalSettingsDef.MeterVerificationCustomerInfo != null)
                    {
                        meterVerificationTaskDef.MeterVerificationCustomerInfo = globalSettingsDef.MeterVerificationCustomerInfo;
                    }
                }

                CustomInformation frmCustomInformation = new CustomInformation(ref meterVerificationTaskDef);
                frmCustomInformation.Owner = this;
                frmCustomInformation.ShowDialog();

                if (meterVerificationTaskDef.MeterVerificationCustomerInfo != null)
                {
                    // When no global settings were returned, a new settings object is created so
                    // the customer info can still be saved.
                    if (globalSettingsDef == null)
                        globalSettingsDef = new GlobalSettingsDefinition();

                    globalSettingsDef.MeterVerificationCustomerInfo = meterVerificationTaskDef.MeterVerificationCustomerInfo;
                    Global.UpdateGlobalSettings(globalSettingsDef);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in MainWindow.BtnCustomInfo_Click", ex);
            }
        }

        /// <summary>
        /// Deletes the selected current tasks after a Yes/No confirmation; nothing happens when no
        /// row is selected or the answer is No.
        /// </summary>
        private void BtnDeleteTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lstCurrentSchedulerDevices.SelectedItems.Count <= 0)
                {
                    DPIMessageBox.Show(Global.GetString("SelectTask"), _MSGBoxTitle,
                                DPIMessageBoxButtons.OK,
                                System.Windows.MessageBoxImage.Asterisk);
                    return;
                }
                else
                {
                    DPIMessageBoxResults result;
                    result = DPIMessageBox.Show(Global.GetString("RemoveSelTask"), _MSGBoxTitle,
                                    DPIMessageBoxButtons.YesNo, System.Windows.MessageBoxImage.Question);
                    if (result == DPIMessageBoxResults.No || result == DPIMessageBoxResults.Cancel)
                    {
                        return;
                    }

                    // Selected rows are copied to a separate list so the loop below does not
                    // enumerate SelectedItems while tasks are being removed.
                    List<CurrentTask> toBeRemoved = new List<CurrentTask>();

                    foreach (CurrentTask currentTask in lstCurrentSchedulerDevices.SelectedItems)
                        toBeRemoved.Add(currentTask);

                    foreach (CurrentTask currentTask in toBeRemoved)
                    {
                        // An empty Group marks a stand-alone task, which is removed outright. For
                        // a grouped row, only that device is taken out of the group's DeviceList
                        // and the group is saved again.
                        if (currentTask.Group == "")
                        {
                            Global.RemoveTask(currentTask.MVTaskDefinition);
                        }
                        else
                        {
                            MeterVerificationGroupTaskDefinition meterVerificationGroupTaskDefinition = currentTask.MVGroupDefinition;
                            meterVerificationGroupTaskDefinition.DeviceList.Remove(currentTask.MVTaskDefinition);
                            Global.UpdateOrCreateTask(meterVerificationGroupTaskDefinition);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Debug("Exception occurred in MainWindow.BtnDeleteTask_Click", ex);
            }
        }

        /// <summary>
        /// Opens EditTask for the first selected row, unless nothing is selected or the view model
        /// reports that task as in progress.
        /// </summary>
        private void BtnEditTask_Click(object sender, RoutedEventArgs e)
        {
            CurrentTask task = (CurrentTask)lstCurrentSchedulerDevices.SelectedItem;

            if (task == null)
            {
                DPIMessageBox.Show(Global.GetString("SelectTask"), _MSGBoxTitle,
                    DPIMessageBoxButtons.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            // The in-progress check uses the task returned by GetCurrentTask for the row's tag;
            // when no task is found, the edit goes ahead.
            CurrentTask currentTask = GetCurrentTask(task.AMSTag);

            if (currentTask != null && currentTask.TaskInProgress)
            {
                DPIMessageBox.Show(Global.GetString("SchedulePropertiesEditWarning"), _MSGBoxTitle,
                  DPIMessageBoxButtons.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            EditTask editFrm = new EditTask(task.MVTaskDefinition, task.MVGroupDefinition);
            editFrm.Owner = (Window)this;
            editFrm.ShowDialog();
        }

        /// <summary>
        /// Same flow as BtnCustomInfo_Click, but for the email account info: it is pre-filled from
        /// global settings, edited in EmailNotification by ref, and saved back when non-null.
        /// </summary>
        private void BtnEmailNotification_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MeterVerificationTaskDefinition meterVerificationTaskDef = new MeterVerificationTaskDefinition();
                GlobalSettingsDefinition globalSettingsDef = Global.GetGlobalSettings();

                if (globalSettingsDef != null)
                {
                    if (globalSettingsDef.MeterVerificationEmailAccountInfo != null)
                    {
                        meterVerificationTaskDef.MeterVerificationEmailAccountInfo = globalSettingsDef.MeterVerificationEmailAccountInfo;
                    }
                }

                EmailNotification frmEmailNotification = new EmailNotification(ref meterVerificationTaskDef);
                frmEmailNotification.Owner = this;
                frmEmailNotification.ShowDialog();

                if (meterVerificationTaskDef.MeterVerificationEmailAccountInfo != null)
                {
                    if (globalSettingsDef == null)
                        globalSettingsDef = new GlobalSettingsDefinition();

                    globalSettingsDef.MeterVerificationEmailAccountInfo = meterVerificationTaskDef.MeterVerificationEmailAccountInfo;
                    Global.UpdateGlobalSettings(globalSettingsDef);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in MainWindow.BtnEmailNotification_Click", ex);
            }
        }

        /// <summary>
        /// Exports the selected history entry to a CSV file chosen by the user; it returns without
        /// exporting when no entry is selected or the save dialog is cancelled.
        /// </summary>
        private void BtnExportToCSV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                History history = (History)lstHistorySchedulerDevices.SelectedItem;

                if (history == null)
                {
                    DPIMessageBox.Show(Global.GetString("SelectTagFromHistoryList"), _MSGBoxTitle,
                    DPIMessageBoxButtons.OK, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }

                string destinationPath = GetDestinationPathFromUser();

                if (String.IsNullOrEmpty(destinationPath))
                    return;

                // The SaveReport window is constructed here only to use its export method and is
                // never shown.
                SaveReport saveReport = new SaveReport(Global.ResourceProvider, true);
                saveReport.ExportSMVDataToCSVFile(destinationPath, history.HistoryTime, history.AMSTag, Global.MeterVerificationContext, Global.FDADeviceConfiguration);

            }
            catch (Exception ex)
            {
                Log.Debug("Exception occurred in MainWindow.BtnExportToCSV_Click", ex);
            }

        }

        /// <summary>
        /// Open File Dialog to Browse the path and gets the path
        /// </summary>
        /// <returns>Path of destinatin folder</returns>
        private String GetDestinationPathFromUser()
        {
            // Returns the chosen file path, or an empty string when the dialog is cancelled;
            // BtnExportToCSV_Click treats an empty result as cancel.
            string destinationPath = string.Empty;
            using (System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog())
            {
                string reportFormat = Global.GetString("CSVReportDefaultName");
                // The default name is built from the localized CSVReportNameFormat, filled with
                // the report name and the current time as year, abbreviated month, day and
                // hour-minute joined by underscores.
                string defaultFileName = String.Format(Global.GetString("CSVReportNameFormat"), reportFormat, System.DateTime.Now.ToString("yyyy_MMM_dd_HHmm", CultureInfo.CurrentCulture));

                dlg.DefaultExt = "Csv";
                dlg.Filter = "Csv file (*.csv)|*.csv";
                dlg.AddExtension = true;
                // RestoreDirectory asks the dialog to restore the process working directory when
                // it closes.
                dlg.RestoreDirectory = true;
                dlg.Title = Global.GetString("SaveAs");
                dlg.FileName = defaultFileName;

                //For prevent folder lock
                string initialDirectory = SnapOnApplication.GetCommonAppDataPath("");
                dlg.InitialDirectory = initialDirectory;

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The working directory is set back to the app-data folder on both paths, so
                    // the folder the user browsed to is not left as the process's current
                    // directory.
                    Directory.SetCurrentDirectory(initialDirectory);
                    destinationPath = dlg.FileName;
                }

                Directory.SetCurrentDirectory(initialDirectory);
            }
            return destinationPath;
        }

        /// <summary>
        /// Opens the report viewer for the selected row of the tab in view: tab 1 uses the history
        /// list, tab 2 the scheduler history list, and tab 0 opens nothing.
        /// </summary>
        private void BtnGenrateReports_Click(object sender, RoutedEventArgs e)
        {

            MVReportWindow mvReportWindow;
            try
            {
                int index = this.TabCurrentHistory.SelectedIndex;          
                try
                {
                    if (index == 1)
                    {
                        History history = (History)lstHistorySchedulerDevices.SelectedItem;

                        if (history == null)
                        {
                            DPIMessageBox.Show(Global.GetString("SelectTagFromHistoryList"), _MSGBoxTitle,
                              DPIMessageBoxButtons.OK, System.Windows.MessageBoxImage.Asterisk);
                            return;
                        }

                        // The viewer is keyed by the run's tag and time stamp and gets the shared
                        // resource provider and device configuration before it is shown modally.
                        mvReportWindow = new MVReportWindow(history.AMSTag, history.HistoryTime);
                        mvReportWindow.Owner = this;
                        mvReportWindow.ResourceProvider = Global.ResourceProvider;
                        mvReportWindow.FDADeviceConfiguration = Global.FDADeviceConfiguration;

                        mvReportWindow.ShowDialog();

                        // The viewer is disposed once the modal dialog returns.
                        mvReportWindow.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug("Exception occurred in MainWindow.TabCurrentHistory_SelectionChanged", ex);
                }


                try
                {
                    if (index == 2)
                    {
                        SchedulerHistory history = (SchedulerHistory)lstSchedulerHistory.SelectedItem;
                        if (history == null)
                        {
                            DPIMessageBox.Show(Global.GetString("SelectTagFromScheHistoryList"), _MSGBoxTitle,
                                                         DPIMessageBoxButtons.OK, System.Windows.MessageBoxImage.Asterisk);
                            return;
                        }

                        // Scheduler-history rows supply their time through schedulerHistoryTime
                        // rather than HistoryTime.
                        mvReportWindow = new MVReportWindow(history.AMSTag, history.schedulerHistoryTime);
                        mvReportWindow.Owner = this;
                        mvReportWindow.ResourceProvider = Global.ResourceProvider;
                        mvReportWindow.FDADeviceConfiguration = Global.FDADeviceConfiguration;

                        mvReportWindow.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug("Exception occurred in MainWindow.BtnGenrateReports_Click", ex);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the help file at the topic for the selected tab.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ShowSnapOnHelpDocument();
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in MainWindow.BtnHelp_Click", ex);
            }
        }

        /// <summary>
        /// Routes to the properties view for the selected tab: 0 for current tasks, 1 for history,
        /// and any other index for scheduler history. Exceptions from those methods end here and
        /// are logged.
        /// </summary>
        private void BtnProperties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TabCurrentHistory.SelectedIndex == 0)
                {
                    ShowCurrentTaskDeviceProperties();
                }
                else if (TabCurrentHistory.SelectedIndex == 1)
                {
                    ShowHistoryTaskProperties();
                }
                else
                {
                    ShowSchedulerTaskProperties();
                }

            }
            catch (Exception ex)
            {
                Log.Debug("Exception occurred in MainWindow.BtnProperties_Click", ex);
            }
        }

        /// <summary>
        /// Opens SaveReport as a dialog; saveReport_PropertyChanged handles its "OnApply" change
        /// and runs the connection tests while the dialog is still open.
        /// </summary>
        private void btnSaveReport_Click(object sender, RoutedEventArgs e)
        {
            SaveReport saveReportWindow = new SaveReport(Global.ResourceProvider, true) { Owner = this, Title = Global.GetString("SaveReportOptional") };
            saveReportWindow.PropertyChanged += new PropertyChangedEventHandler(saveReport_PropertyChanged);
            saveReportWindow.ShowDialog();
        }

        /// <summary>
        /// Tests each report destination selected in the dialog and writes the outcome back into
        /// it. Each test assigns TestingStatus in turn, so the value left comes from the last
        /// destination tested, while messages from every test collect in ExceptionMessage.
        /// </summary>
        void saveReport_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveReport saveReport = sender as SaveReport;
            try
            {
                if (e.PropertyName == "OnApply")
                {
                    String exceptionMsg = String.Empty;

                    // The local folder test runs on the service through the WCF channel proxy with
                    // source type Local; a non-empty exceptionMsg is added to the dialog's list.
                    if (saveReport.IsSaveReportToFolder())
                    {
                        saveReport.TestingStatus = Global.WCFConnection._ChannelProxy.TestSaveReportToFolder(saveReport.SaveReportToFolderPath(), (int)AppConstants.SourceType.Local, out exceptionMsg);
                        if (exceptionMsg != String.Empty)
                        {
                            saveReport.ExceptionMessage.Add(exceptionMsg);
                        }
                    }

                    //Check connection to remote path
                    if (saveReport.IsSaveReportToNetwork())
                    {
                        // For a network path, ConnectToRemote first logs on with the domain, user
                        // and password. A non-null return is the error text and the folder test is
                        // skipped; otherwise the network folder is tested through the service with
                        // source type Network.
                        String errorMessage = null;
                        // The wait cursor stays from here until the finally block clears it.
                        Mouse.OverrideCursor = Cursors.Wait;
                        errorMessage = new ConnectToRemote(Global.ResourceProvider).connectToRemote(saveReport.NetworkDomainName(), saveReport.DomainUserName(), saveReport.DomainPassword());
                        if (errorMessage != null)
                        {
                            saveReport.TestingStatus = false;
                            saveReport.ExceptionMessage.Add(errorMessage);
                        }
                        else
                        {
                            saveReport.TestingStatus = Global.WCFConnection._ChannelProxy.TestSaveReportToFolder(saveReport.SaveReportToNetworkPath(), (int)AppConstants.SourceType.Network, out exceptionMsg);
                            if (exceptionMsg != String.Empty)
                            {
                                saveReport.ExceptionMessage.Add(exceptionMsg);
                            }
                        }
                    }

                    if (saveReport.IsSaveReportToFTP())
                    {
                        // The FTP settings dictionary must hold FilePath, Host, Port, UserName and
                        // Password keys; the indexer throws for a missing one, and the catch below
                        // records that as a failed test.
                        Dictionary<String, String> dict = saveReport.GetFTPSettings();
                        saveReport.TestingStatus = Global.WCFConnection._ChannelProxy.TestSaveReportinFTP(dict["FilePath"], dict["Host"], dict["Port"], dict["UserName"],
                                                                                                    dict["Password"],(int)AppConstants.SourceType.FTP, out exceptionMsg);
                        if (exceptionMsg != String.Empty)
                        {
                            saveReport.ExceptionMessage.Add(exceptionMsg);
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in MainWindow.saveReport_PropertyChanged" + ex);
                // When any test throws, the status is set to false, so the dialog shows a failed
                // test result with the exception's message.
                saveReport.TestingStatus = false;
                saveReport.ExceptionMessage.Add(ex.Message);
            }
            finally
            {
                // Clears the cursor override on every path, including when no network test set it.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Fills a TaskProperties window from the first selected current task. With more than one
        /// row selected, an information box is shown first and the first selection is still used.
        /// </summary>
        private void ShowCurrentTaskDeviceProperties()
        {
            CurrentTask currentTask = (CurrentTask)lstCurrentSchedulerDevices.SelectedItem;

            if (currentTask == null)
            {
                DPIMessageBox.Show(Global.GetString("SelectTag"), _MSGBoxTitle,
                     DPIMessageBoxButtons.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }
            if (lstCurrentSchedulerDevices.SelectedItems.Count > 1)
            {
                DPIMessageBox.Show(Global.GetString("DevicePropertiesInfo"), _MSGBoxTitle,
                     DPIMessageBoxButtons.OK, System.Windows.MessageBoxImage.Asterisk);
            }

            // A row without a task definition shows nothing.
            MeterVerificationTaskDefinition mvtask = currentTask.MVTaskDefinition;

            if (mvtask == null)
            {
                return;
            }

            string lblText = string.Empty;
            // The dialog gets the task definition by ref, and the FFDeviceTag it may set is read
            // after the dialog closes.
            TaskProperties propertiesWindow = new TaskProperties(ref mvtask);

            propertiesWindow.TxtAMSTag.Text = mvtask.AMSDeviceInfo.AMSTag;
            propertiesWindow.TxtManufacturer.Text = mvtask.AMSDeviceInfo.Manufacturer;
            propertiesWindow.TxtDeviceType.Text = mvtask.AMSDeviceInfo.DevType;
            propertiesWindow.TxtDeviceRev.Text = mvtask.AMSDeviceInfo.DevRev;
            propertiesWindow.TxtOutputBehavior.Text = Global.GetOutputType(mvtask.MVOutputType);

            // Protocol "ff" shows the FF device ID and "hart" the HART device ID, both compared in
            // lower case; any other protocol leaves the ID label and field unset here.
            if (String.Compare(mvtask.AMSDeviceInfo.Protocol.ToLower(), "ff", true) == 0)
            {
                propertiesWindow.LblDeviceID.Text = Global.GetString("FFDeviceID");
                propertiesWindow.TxtHARTDeviceID.Text = mvtask.AMSDeviceInfo.FFDeviceId;
            }
            else if (mvtask.AMSDeviceInfo.Protocol.ToLower() == "hart")
            {
                propertiesWindow.LblDeviceID.Text = Global.GetString("HARTDeviceID");
                propertiesWindow.TxtHARTDeviceID.Text = mvtask.AMSDeviceInfo.HartDeviceId;
            }

            // Missing test info, or an empty test name or note, shows the localized NotConfigured
            // text.
            if (mvtask.MeterVerificationTestInfo != null)
            {
                propertiesWindow.TxtTestName.Text = String.IsNullOrEmpty(mvtask.MeterVerificationTestInfo.TestName) ?
                    Global.GetString("NotConfigured") : mvtask.MeterVerificationTestInfo.TestName;

                propertiesWindow.TxtNote.Text = String.IsNullOrEmpty(mvtask.MeterVerificationTestInfo.TestNote) ? Global.GetString("NotConfigured")
                    : mvtask.MeterVerificationTestInfo.TestNote;
            }
            else
            {
                propertiesWindow.TxtTestName.Text = propertiesWindow.TxtNote.Text = Global.GetString("NotConfigured");
            }

            // The transmitter tag fields appear only for the fieldbus device type with a revision
            // below 7. The revision is converted only when the type matches; Convert.ToInt16
            // throws for a non-numeric revision, and BtnProperties_Click's catch logs it.
            int Devicetype = Global.ParseAndGetDeviceTypeCode(mvtask.AMSDeviceInfo.AMSId, mvtask.AMSDeviceInfo.Protocol);
            if (Devicetype == FieldbusTransmitterDeviceTypeCode && System.Convert.ToInt16(mvtask.AMSDeviceInfo.DevRev) < 7)
            {
                propertiesWindow.TxtTransmitterTag.Visibility = Visibility.Visible;
                propertiesWindow.LblTransmiterTag.Visibility = Visibility.Visible;
                if (!string.IsNullOrEmpty(mvtask.FFDeviceTag))
                {
                    propertiesWindow.TxtTransmitterTag.Text = mvtask.FFDeviceTag;
                }
            }

            propertiesWindow.NxtSchedldTime.Text = Global.GetString("NxtScheduledTest");
            // Shows the trigger time in the same long-date, 24-hour format used in the task list.
            propertiesWindow.TxtNextScheduledTime.Text = mvtask.Trigger.TriggerTime.ToString("dddd, MMMM d, yyyy HH:mm", CultureInfo.CurrentCulture);

            propertiesWindow.Owner = this;
            propertiesWindow.ShowDialog();

            // Changes are saved only when the task now has a device tag.
            if (!string.IsNullOrEmpty(mvtask.FFDeviceTag))
            {
                if (currentTask.MVGroupDefinition != null)
                {
                    // For a grouped task, the matching device is found by ID in the group's
                    // DeviceList. On a clone of the group that entry is replaced with the edited
                    // definition, and the clone is saved.
                    MeterVerificationTaskDefinition meterVerificationTaskDefinition = currentTask.MVGroupDefinition.DeviceList.Where(i => i.ID == mvtask.ID).FirstOrDefault();
                    if (meterVerificationTaskDefinition != null)
                    {
                        MeterVerificationGroupTaskDefinition meterVerificationGroupTaskDefinition = (MeterVerificationGroupTaskDefinition)currentTask.MVGroupDefinition.Clone();
                        meterVerificationGroupTaskDefinition.DeviceList.Remove(meterVerificationTaskDefinition);
                        meterVerificationGroupTaskDefinition.DeviceList.Add(mvtask);
                        Global.UpdateOrCreateTask(meterVerificationGroupTaskDefinition);
                    }
                }
                else
                {
                    Global.UpdateOrCreateTask(mvtask);
                }
            }

        }

        /// <summary>
        /// Shows a completed run from the history list, read back from the stored report for its
        /// time stamp and tag. If any lookup throws, the window is still shown with whatever fields
        /// were already filled.
        /// </summary>
        private void ShowHistoryTaskProperties()
        {
            History history = (History)lstHistorySchedulerDevices.SelectedItem;

            if (history == null)
            {
                DPIMessageBox.Show(Global.GetString("SelectTagFromHistoryList"), _MSGBoxTitle,
                    DPIMessageBoxButtons.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            TaskProperties propertiesWindow = new TaskProperties();

            try
            {
                MVReport MVReportTable = Global.MeterVerificationContext.GetReport(history.HistoryTime, history.AMSTag);
                MVDeviceInfo MVDeviceInfoTable = Global.MeterVerificationContext.GetDeviceInfo(MVReportTable);
                MVTestInfo MVTestInfoTable = Global.MeterVerificationContext.GetTestInfo(MVReportTable);

                propertiesWindow.TxtAMSTag.Text = MVReportTable.AMSTag;
                propertiesWindow.TxtDeviceType.Text = MVDeviceInfoTable.TransmitterModel;
                propertiesWindow.TxtDeviceRev.Text = Convert.ToString(MVDeviceInfoTable.TransmitterRevision);
                // Device data from GetAMSInfoByTag is preferred when the tag is still known.
                // Otherwise the protocol, ID and manufacturer come from the stored report, and any
                // protocol other than "ff" is labelled as a HART ID.
                AMSDeviceInfo amsdeviceInfo = Global.GetAMSInfoByTag(MVReportTable.AMSTag);
                if (amsdeviceInfo != null)
                {
                    if (amsdeviceInfo.Protocol.ToLower() == "ff")
                    {
                        propertiesWindow.LblDeviceID.Text = Global.GetString("FFDeviceID");
                        propertiesWindow.TxtManufacturer.Text = amsdeviceInfo.Manufacturer;
                        propertiesWindow.TxtHARTDeviceID.Text = amsdeviceInfo.FFDeviceId;
                    }
                    else if (amsdeviceInfo.Protocol.ToLower() == "hart")
                    {
                        propertiesWindow.LblDeviceID.Text = Global.GetString("HARTDeviceID");
                        propertiesWindow.TxtManufacturer.Text = amsdeviceInfo.Manufacturer;
                        propertiesWindow.TxtHARTDeviceID.Text = amsdeviceInfo.HartDeviceId;
                    }
                }
                else
                {
                    propertiesWindow.LblDeviceID.Text = MVDeviceInfoTable.Protocol != null && MVDeviceInfoTable.Protocol.ToLower() == "ff" ?
                        Global.GetString("FFDeviceID") : Global.GetString("HARTDeviceID");
                    propertiesWindow.TxtHARTDeviceID.Text = MVReportTable.CPHartUniqueID;
                    propertiesWindow.TxtManufacturer.Text = MVDeviceInfoTable.Manufacturer;
                }

                if (MVTestInfoTable != null)
                {
                    // Only an empty name or note is replaced by NotConfigured here.
                    propertiesWindow.TxtTestName.Text = MVTestInfoTable.TestName == "" ? Global.GetString("NotConfigured") : MVTestInfoTable.TestName;
                    propertiesWindow.TxtNote.Text = MVTestInfoTable.Note == "" ? Global.GetString("NotConfigured") : MVTestInfoTable.Note;
                    propertiesWindow.TxtOutputBehavior.Text = Global.GetOutputType(MVTestInfoTable.MVDeviceOutput);
                }

                // The label reads Completed_Time; the field shows the report's NextScheduledTime
                // when it has a value and is left blank otherwise.
                propertiesWindow.NxtSchedldTime.Text = Global.GetString("Completed_Time");
                if (MVReportTable.NextScheduledTime != null)
                {
                    propertiesWindow.TxtNextScheduledTime.Text = (MVReportTable.NextScheduledTime.Value).ToString("dddd, MMMM d, yyyy HH:mm", CultureInfo.CurrentCulture);
                }                
            }

            catch (Exception ex)
            {
                Log.Debug("Exception occurred in MainWindow.BtnProperties_Click", ex);
            }

            propertiesWindow.Owner = this;
            propertiesWindow.ShowDialog();

        }

        /// <summary>
        /// Shows a scheduler-history run the same way from its stored report. The ID label is
        /// always CP_HART_Device_ID, the time is the report's own DateTime, and a failed lookup
        /// still opens the window partly filled.
        /// </summary>
        private void ShowSchedulerTaskProperties()
        {
            SchedulerHistory schedulerHistory = (SchedulerHistory)lstSchedulerHistory.SelectedItem;

            if (schedulerHistory == null)
            {
                DPIMessageBox.Show(Global.GetString("SelectTagFromScheHistoryList"), _MSGBoxTitle,
                                             DPIMessageBoxButtons.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            if (lstSchedulerHistory.SelectedItems.Count > 1)
            {
                DPIMessageBox.Show(Global.GetString("DevicePropertiesInfo"), _MSGBoxTitle,
                                    DPIMessageBoxButtons.OK, System.Windows.MessageBoxImage.Asterisk);
            }

            TaskProperties propertiesWindow = new TaskProperties();

            try
            {
                MVReport MVReportTable = Global.MeterVerificationContext.GetReport(schedulerHistory.schedulerHistoryTime, schedulerHistory.AMSTag);
                MVDeviceInfo MVDeviceInfoTable = Global.MeterVerificationContext.GetDeviceInfo(MVReportTable);
                MVTestInfo MVTestInfoTable = Global.MeterVerificationContext.GetTestInfo(MVReportTable);

                propertiesWindow.TxtAMSTag.Text = MVReportTable.AMSTag;
                propertiesWindow.TxtManufacturer.Text = MVDeviceInfoTable.Manufacturer;
                propertiesWindow.TxtDeviceType.Text = MVDeviceInfoTable.TransmitterModel;
                propertiesWindow.TxtDeviceRev.Text = Convert.ToString(MVDeviceInfoTable.TransmitterRevision);
                propertiesWindow.LblDeviceID.Text = Global.GetString("CP_HART_Device_ID");
                propertiesWindow.TxtHARTDeviceID.Text = MVReportTable.CPHartUniqueID;
                // A null test name or note becomes an empty string here.
                propertiesWindow.TxtTestName.Text = MVTestInfoTable.TestName == null ? "" : MVTestInfoTable.TestName;
                propertiesWindow.TxtNote.Text = MVTestInfoTable.Note == null ? "" : MVTestInfoTable.Note;
                propertiesWindow.TxtOutputBehavior.Text = Global.GetOutputType(MVTestInfoTable.MVDeviceOutput);
                propertiesWindow.NxtSchedldTime.Text = Global.GetString("Completed_Time");
                propertiesWindow.TxtNextScheduledTime.Text = (MVReportTable.DateTime.Value).ToString("dddd, MMMM d, yyyy HH:mm", CultureInfo.CurrentCulture);

            }
            catch (Exception ex)
            {
                Log.Debug("Exception occurred in MainWindow.ShowSchedulerTaskProperties", ex);
            }

            propertiesWindow.Owner = this;
            propertiesWindow.ShowDialog();
        }

        /// <summary>
        /// Opens the compiled help file at a topic chosen from the selected tab; language ID 1041
        /// selects the _JP file and any other ID the default one.
        /// </summary>
        private void ShowSnapOnHelpDocument()
        {
            try
            {
                String helpFile = Global.GetLangID() == 1041 ? "GALRAVIOMvScheduler_JP.chm" : "GALRAVIOMvScheduler.chm";
                string helpPath = SnapOnApplication.GetAbsoultePath("\\" + helpFile);
                string selectedTopic = string.Empty;
                // The checks run in order and a later match overwrites an earlier one; with no tab
                // selected the topic stays empty.
                if (TbItemCurrent.IsSelected)
                {
                    selectedTopic = "ViewingCurrentTestStatus.htm";
                }
                if (TbItemHistory.IsSelected)
                {
                    selectedTopic = "ViewingTestHistory.htm";
                }
                if (TbItemSchedulerHistory.IsSelected)
                {
                    selectedTopic = "AboutTheMeterVerificationScheduler.htm";
                }

                // A null parent control means the help window is not owned by this window.
                System.Windows.Forms.Help.ShowHelp(null, helpPath, selectedTopic);

            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in MainWindow.ShowSnapOnHelpDocument", ex);
            }
        }

        /// <summary>
        /// Keeps the view model's three tab flags in step with the selected tab, with exactly one
        /// of them Visible, then recomputes the button states.
        /// </summary>
        private void TabCurrentHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectionChanged also bubbles up from the lists inside the tabs; only events
                // raised by a TabControl are handled, so selecting a row does not reset the tab
                // flags.
                if (e.OriginalSource is TabControl)
                {
                    int index = TabCurrentHistory.SelectedIndex;

                    if (index == 0)
                    {
                        _MainWindowViewModel.IsHistoryTab = Visibility.Collapsed;
                        _MainWindowViewModel.IsCurrentTab = Visibility.Visible;
                        _MainWindowViewModel.IsSchedulerHistoryTab = Visibility.Collapsed;
                    }
                    if (index == 1)
                    {
                        _MainWindowViewModel.IsHistoryTab = Visibility.Visible;
                        _MainWindowViewModel.IsCurrentTab = Visibility.Collapsed;
                        _MainWindowViewModel.IsSchedulerHistoryTab = Visibility.Collapsed;
                    }
                    if (index == 2)
                    {
                        _MainWindowViewModel.IsHistoryTab = Visibility.Collapsed;
                        _MainWindowViewModel.IsCurrentTab = Visibility.Collapsed;
                        _MainWindowViewModel.IsSchedulerHistoryTab = Visibility.Visible;
                    }

                    EnableDisableControls();
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Exception occurred in MainWindow.TabCurrentHistory_SelectionChanged", ex);
            }
        }

        /// <summary>
        /// Recomputes the button states when the current-task selection changes.
        /// </summary>
        private void lstCurrentSchedulerDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableDisableControls();
        }
        #endregion


        #region CommandBindings

        /// <summary>
        /// Command handler for ApplicationCommands.Help, bound in Initialize so the standard F1
        /// gesture opens help.
        /// </summary>
        private void HelpExecuted(object target, ExecutedRoutedEventArgs e)
        {
            ShowSnapOnHelpDocument();
        }

        private void CanHelpExecute(object target, CanExecuteRoutedEventArgs e)
        {
            // Help is always available.
            e.CanExecute = true;
        }

        #endregion

        /// <summary>
        /// Checking the box hides the element bound to EnableScheduler and tells the service the
        /// scheduler is on; unchecking reverses both.
        /// </summary>
        private void ChkEnableSheduler_Checked(object sender, RoutedEventArgs e)
        {
            _MainWindowViewModel.EnableScheduler = Visibility.Collapsed;
            Global.NotifySchedulerStateToService(true);
        }

        private void ChkEnableSheduler_Unchecked(object sender, RoutedEventArgs e)
        {
            _MainWindowViewModel.EnableScheduler = Visibility.Visible;
            Global.NotifySchedulerStateToService(false);
        }

        /// <summary>
        /// Close raises Window_Closing, which asks for confirmation and can cancel.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in MainWindow.CloseBtn_Click" + ex);
            }
        }

        /// <summary>
        /// Second stage of setup after construction: builds the system-menu item list, the view
        /// model and data context, the pipe listener, labels, history lists and the help binding.
        /// MainWindow_Loaded reads MenuItems, so this is expected to run before the window loads.
        /// </summary>
        public void Initialize()
        {
            Log.Debug("MainWindow Initialize Method : Begin");
            MenuItems = new FreezableCollection<SystemMenuItem>();
            // WndProc finds this item by Id and then recognises it by this localized header.
            SystemMenuItem MenuItem = new SystemMenuItem();
            MenuItem.Header = Global.GetString("AboutMVScheduler");
            MenuItems.Add(MenuItem);

            // The view model must exist before the scheduler state and history updates below,
            // which use it.
            _MainWindowViewModel = new MainWindowViewModel();
            this.DataContext = _MainWindowViewModel;
            Global.SetAMSUserName(AMSComLaunch.AMSUserName);

            //to pipe from the MV App
            Log.Debug("MainWindow:Initialize- Initializing the LaunchSchedulerFromMVPipe!!");
            // Messages arriving on the pipe named LaunchSchedulerFromMVPipe are passed to
            // PipesMessageHandler.
            _pipeServer.PipeMessage += new PipeServer.DelegateMessage(this.PipesMessageHandler);
            _pipeServer.Listen("LaunchSchedulerFromMVPipe");

            _MSGBoxTitle = Global.GetString("MVSchedulerTitle");

            // Setting IsChecked to true raises Checked, which also notifies the service; the next
            // line sets EnableScheduler directly for either state.
            ChkEnableSheduler.IsChecked = Global.GetSchedulerState();
            _MainWindowViewModel.EnableScheduler = Global.GetSchedulerState() ? Visibility.Collapsed : Visibility.Visible;
            ApplyLabels();
            // History lists are loaded before EnableDisableControls, so the history buttons
            // reflect their counts.
            _MainWindowViewModel.UpdateHistoryWindow();
            _MainWindowViewModel.UpdateSchedulerHistoryWindow();
            Icon = new BitmapImage(new Uri("pack://application:,,,/MVScheduler;component\\Images\\NewGalravioMvSchedulerIcon.ico"));

            EnableDisableControls();
            // The help command binding routes ApplicationCommands.Help to HelpExecuted and
            // CanHelpExecute.
            CommandBinding helpBinding = new CommandBinding(ApplicationCommands.Help);
            helpBinding.CanExecute += CanHelpExecute;
            helpBinding.Executed += HelpExecuted;
            this.CommandBindings.Add(helpBinding);

            // Here the service-lost text is shown when the connection status is false, the same
            // mapping UpdateServiceComunicationStatus uses.
            SchedulerServicetxt.Visibility = Global.WCFConnection.GetServerConnectionStatus() ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Subscribes to the server's status and task-list refresh callbacks and to
        /// Global.TaskListModified; it is called from MainWindow_Loaded and from
        /// UpdateServiceComunicationStatus.
        /// </summary>
        public void Refresh_Window()
        {
            // register for Status Update callback event
            Global.WCFConnection.ServerCallback.MVStatusUpdated += OnMVStatusUpdate;
            Global.WCFConnection.ServerCallback.MVCurrentHistoryRefresh += ServerCallback_MVCurrentHistoryRefresh;
            Global.TaskListModified += OnTasksListModifed;
        }

        /// <summary>
        /// Shows or hides the service-lost text for the given status and subscribes the callbacks
        /// again. From another thread it re-enters itself through a synchronous Dispatcher.Invoke,
        /// so the caller waits until the UI thread has run it.
        /// </summary>
        public void UpdateServiceComunicationStatus(Boolean Status)
        {
            if (this.Dispatcher.CheckAccess())
            {
                SchedulerServicetxt.Visibility = Status ? Visibility.Collapsed : Visibility.Visible;

                Refresh_Window();
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new UpdateServiceComunicationStatusDelegate(UpdateServiceComunicationStatus), Status);
            }
        }

        /// <summary>
        /// Rebuilds the current-task list and button states on the UI thread. When called from
        /// another thread, such as the server refresh callback, it re-enters itself through a
        /// synchronous Invoke.
        /// </summary>
        private void OnTasksListModifed()
        {
            if (this.Dispatcher.CheckAccess())
            {
                _MainWindowViewModel.UpdateCurrentTasksList();
                EnableDisableControls();
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new UpdateCurrentTasksListDelegate(OnTasksListModifed));
            }
        }

        /// <summary>
        /// Loads every visible caption through Global.GetString; the names used here must match the
        /// elements declared in the XAML.
        /// </summary>
        private void ApplyLabels()
        {
            MVMainWindow.Title = Global.GetString("MVMainWindowTitle");

            GrpSheduleProperties.Header = Global.GetString("ScheduleProperties");
            ChkEnableSheduler.Content = Global.GetString("chkEnableScheduler");
            btnSaveReport.Content = Global.GetString("SaveReportOptional");
            BtnCustomInfo.Content = Global.GetString("CustomerInfo");
            BtnEmailNotification.Content = Global.GetString("EmailNotification");
            tbRunScheduledTask.Text = Global.GetString("EnableScheduler");
            TbItemCurrent.Header = Global.GetString("Current");
            AMSTag.Header = Global.GetString("AMSTag");
            Group.Header = Global.GetString("Group");
            TaskType.Header = Global.GetString("TaskType");
            Status.Header = Global.GetString("Status");
            Frequency.Header = Global.GetString("Frequency");
            NextTime.Header = Global.GetString("NextTime");

            TbItemHistory.Header = Global.GetString("History");
            HistoryAMSTag.Header = Global.GetString("AMSTag");
            HistoryGroup.Header = Global.GetString("Group");
            HistoryTaskType.Header = Global.GetString("TaskType");
            HistoryStatus.Header = Global.GetString("Status");
            HistoryTimeStamp.Header = Global.GetString("HistoryTimeStamp");

            TbItemSchedulerHistory.Header = Global.GetString("SchedulerHistory");
            SHAMSTag.Header = Global.GetString("AMSTag");
            SHGroup.Header = Global.GetString("Group");
            SHTaskType.Header = Global.GetString("TaskType");
            SHRunResult.Header = Global.GetString("RunResult");
            SHRunTime.Header = Global.GetString("RunTime");

            BtnAddTask.Content = Global.GetString("AddTask");
            BtnEditTask.Content = Global.GetString("EditTask");
            BtnDeleteTask.Content = Global.GetString("DeleteTask");
            BtnExportToCSV.Content = Global.GetString("export_data_to_CSV_file");

            BtnProperties.Content = Global.GetString("Properties");
            BtnCurrentProperties.Content = Global.GetString("Properties");
            BtnGenrateReports.Content = Global.GetString("ViewReports");
            BtnClose.Content = Global.GetString("Close");
            BtnHelp.Content = Global.GetString("Help");
            SchedulerServicetxt.Text = Global.GetString("SchedulerServiceLost");
        }

        /// <summary>
        /// Current-task buttons are enabled only when CurrentTasksList has rows, and history
        /// buttons only when HistoryList has rows. For example, 0 tasks and 3 history rows disables
        /// Properties, Delete and Edit on the current tab and enables export, properties and
        /// reports.
        /// </summary>
        private void EnableDisableControls()
        {
            try
            {
                if (_MainWindowViewModel.CurrentTasksList.Count < 1)
                {
                    BtnCurrentProperties.IsEnabled = false;
                    BtnDeleteTask.IsEnabled = false;
                    BtnEditTask.IsEnabled = false;
                }
                else
                {
                    BtnCurrentProperties.IsEnabled = true;
                    BtnDeleteTask.IsEnabled = true;
                    BtnEditTask.IsEnabled = true;
                }
                if (_MainWindowViewModel.HistoryList.Count < 1)
                {
                    BtnExportToCSV.IsEnabled = false;
                    BtnProperties.IsEnabled = false;
                    BtnGenrateReports.IsEnabled = false;
                }
                else
                {
                    BtnExportToCSV.IsEnabled = true;
                    BtnProperties.IsEnabled = true;
                    BtnGenrateReports.IsEnabled = true;
                }
            }

            catch (Exception ex)
            {
                Log.Debug("Exception occurred in MainWindow.EnableDisableControls", ex);
            }
        }

        /// <summary>
        /// Runs once the window is shown: subscribes the callbacks, drops the Topmost set in the
        /// constructor, adds the custom items to the system menu and hooks WndProc to receive their
        /// commands. When Global.launchMethod is LaunchFrmMV, it then opens EditTask with the
        /// stored launch data.
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh_Window();
            Topmost = false;

            WindowInteropHelper interop = new WindowInteropHelper(this);
            // Passing false returns the window's current system menu for changes instead of
            // resetting it.
            this.systemMenu = GetSystemMenu(interop.Handle, false);

            // A separator is appended at the end (position -1, by position) when there is at least
            // one custom item.
            if (MenuItems.Count > 0)
            {
                //add separator
                InsertMenu(this.systemMenu, -1, MF_BYPOSITION | MF_SEPARATOR, 0, string.Empty);
            }

            // Each item is inserted with its Id as the command ID, the value WndProc later
            // compares with wParam on WM_SYSCOMMAND.
            foreach (SystemMenuItem item in MenuItems)
            {
                InsertMenu(this.systemMenu, item.Id, MF_BYCOMMAND, (uint)item.Id, item.Header);
            }

            // The hook needs the window handle, which exists by Loaded, so it is added here.
            HwndSource source = HwndSource.FromHwnd(interop.Handle);
            source.AddHook(new HwndSourceHook(WndProc));

            if (Global.launchMethod == Global.LaunchMethod.LaunchFrmMV)
            {
                // EditTask opens modally after the hook is in place, and this handler does not
                // return until it closes.
                EditTask editFrm = new EditTask(Global.xmlDataFrmMV, true);
                editFrm.Owner = (Window)MeterVerificationSchedulerWindowOwner.WindowOwner;
                editFrm.ShowDialog();
            }
        }

        /// <summary>
        /// Win32 flags for InsertMenu and EnableMenuItem, and the two window messages WndProc
        /// handles.
        /// </summary>
        private const uint MF_SEPARATOR = 0x00000800;
        private const uint MF_BYPOSITION = 0x00000400;
        private const uint MF_STRING = 0x00000000;
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_ENABLED = 0x00000000;
        private const uint MF_DISABLED = 0x00000002;

        private const uint WM_SYSCOMMAND = 0x112;
        private const uint WM_INITMENUPOPUP = 0x117;

        #region Menu

        /// <summary>
        /// Custom system-menu items, held in a dependency property whose change callback is
        /// OnMenuItemsChanged.
        /// </summary>
        public FreezableCollection<SystemMenuItem> MenuItems
        {
            get { return (FreezableCollection<SystemMenuItem>)GetValue(MenuItemsProperty); }
            set { SetValue(MenuItemsProperty, value); }
        }

        public static readonly DependencyProperty MenuItemsProperty =
           DependencyProperty.Register("MenuItems", typeof(FreezableCollection<SystemMenuItem>), typeof(MainWindow), new PropertyMetadata(OnMenuItemsChanged));
        /// <summary>
        /// Handle of this window's system menu, set in MainWindow_Loaded and compared with wParam
        /// on WM_INITMENUPOPUP.
        /// </summary>
        private IntPtr systemMenu;

        /// <summary>
        /// SetLastError lets the Win32 error be read after a failed insert; the item text is
        /// marshalled as a platform string.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool InsertMenu(IntPtr hmenu, int position, uint flags, uint item_id, [MarshalAs(UnmanagedType.LPTStr)] string item_text);

        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Window hook for the custom system-menu items. WM_SYSCOMMAND with a matching Id opens the
        /// About dialog when the header is the About text, and WM_INITMENUPOPUP for this system
        /// menu re-enables every custom item each time the menu opens. It always returns zero;
        /// handled is set only in those two cases.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                switch ((uint)msg)
                {
                    case WM_SYSCOMMAND:
                        // wParam carries the command ID; a command not found in MenuItems leaves
                        // handled false, so normal processing goes on.
                        SystemMenuItem menuItem = (SystemMenuItem)MenuItems.Where(mi => mi.Id == wParam.ToInt32()).FirstOrDefault();

                        if (menuItem != null)
                        {
                            if (menuItem.Header == Global.GetString("AboutMVScheduler"))
                            {
                                AboutMeterVerification aboutwindow = new AboutMeterVerification()
                                {
                                    Owner = MeterVerificationSchedulerWindowOwner.WindowOwner
                                };
                                aboutwindow.ShowDialog();
                            }

                            handled = true;
                        }

                        break;
                    case WM_INITMENUPOPUP:
                        // Only the popup for this window's system menu is handled, compared by
                        // handle.
                        if (systemMenu == wParam)
                        {
                            foreach (SystemMenuItem item in MenuItems)
                            {
                                EnableMenuItem(systemMenu, (uint)item.Id, MF_ENABLED);
                            }
                            handled = true;
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Exception occurred in MainWindow.WndProc", ex);
            }
            return IntPtr.Zero;
        }
        #endregion

        /// <summary>
        /// Brings the owner window to the front and opens an EditTask for the pipe message, both
        /// queued on the application dispatcher so the UI objects are used on its thread.
        /// </summary>
        private void PipesMessageHandler(string message)
        {
            Log.Debug(string.Format("PipesMessageHandler - {0}", message));

            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (MeterVerificationSchedulerWindowOwner.WindowOwner != null)
                {
                    MeterVerificationSchedulerWindowOwner.WindowOwner.Activate();
                    // Setting Topmost to true and straight back to false raises the window above
                    // others without leaving it pinned.
                    MeterVerificationSchedulerWindowOwner.WindowOwner.Topmost = true;
                    MeterVerificationSchedulerWindowOwner.WindowOwner.Topmost = false;
                }
            }));

            // The catch covers only queuing the work; an exception inside the queued delegate is
            // raised later on the dispatcher.
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    // Skips when Global.AddTaskWndFromMVIsOpen is true, so a further pipe message
                    // does not open another EditTask over the one already open.
                    if (Global.AddTaskWndFromMVIsOpen == true)
                        return;

                    EditTask editFrm = new EditTask(message, true);
                  
                    editFrm.Owner = (Window)MeterVerificationSchedulerWindowOwner.WindowOwner;
                    editFrm.ShowDialog();
                }));
            }
            catch (Exception exception)
            {
                Log.Debug("Exception occurred in MainWindow:PipesMessageHandlerwhile opening AddTask window from MV", exception);
            }

        }

        /// <summary>
        /// Replaces Global.TaskDefinitionList with the list pushed by the server and refreshes the
        /// view through OnTasksListModifed, which marshals to the UI thread.
        /// </summary>
        private void ServerCallback_MVCurrentHistoryRefresh(SnapOnTaskDefinitionList TaskList)
        {
            try
            {
                Global.TaskDefinitionList = TaskList;
                OnTasksListModifed();
            }
            catch (Exception ex)
            {
                Log.Debug("Exception occurred in MainWindow_MVCurrentHistoryRefresh.WndProc", ex);
            }
        }

        /// <summary>
        /// Asks before closing. No or Cancel cancels the close, and Yes shuts down the whole
        /// application, not just this window.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            DPIMessageBoxResults result = DPIMessageBox.Show(Global.GetString("MVSchedulerCloseWarning"), 
                Global.GetString("MVSchedulerTitle"),
                DPIMessageBoxButtons.YesNo, System.Windows.MessageBoxImage.Question);

            if (result == DPIMessageBoxResults.No || result == DPIMessageBoxResults.Cancel)
            {
                e.Cancel = true;
                return;
            }
            Application.Current.Shutdown();
         }

        /// <summary>
        /// Returns the folder of the executing assembly from its CodeBase URI.
        /// Path.GetDirectoryName leaves a form starting with file:\, and that prefix is stripped to
        /// leave a plain path.
        /// </summary>
        public string GetAppPath()
        {
            string appPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            if (appPath.Contains("file:\\"))
            {
                appPath = appPath.Replace("file:\\", "");
            }
            return appPath;
        }

        /// <summary>
        /// Shows a wait cursor on this window while AddTask is built and shown modally; the finally
        /// block returns it to the arrow whether or not the dialog throws.
        /// </summary>
        private void BtnAddTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                AddTask addFrm = new AddTask();
                addFrm.Owner = (Window)this;
                addFrm.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Debug("Exception occurred in MainWindow.BtnAddTask_Click", ex);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }
    }
}
