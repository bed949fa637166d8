/*
 * Hosts a page-by-page wizard. Pages named in a configured method path become PageNode entries in
 * a linked list, and each page's IMethodPage object is created the first time Load reaches it;
 * later visits call ReEnter instead. The Back, Next, Finish, Cancel and Help buttons work through
 * the current page (OnNext with a callback, OnBack, OnFinish, OnCancel), then move _CurrentPage
 * along the list or raise FinishMethodClicked. Pages share values through a string-keyed
 * dictionary and report run and saving state through setters, which PrepareToClose reads when
 * Cancel or the window tries to close. ChooseOrLoadMethodPath needs Initialize to have set
 * MethodWidgetDefinition first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using DPI;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;
using DPI.Util;
using DPI.Windows;
using DalraLor;
using Cursors = System.Windows.Input.Cursors;
using Help = System.Windows.Forms.Help;

namespace MeterVerification
{
    public partial class MethodWidget : WidgetControl, IWizardContainer
    {
        /// <summary>
        /// Ordered wizard pages; navigation follows the node links, and Dispose sets the list to
        /// null.
        /// </summary>
        LinkedList<PageNode> _PageList = new LinkedList<PageNode>();
        /// <summary>
        /// Node now shown; null until the first Load, after which Back and Next move it to its
        /// Previous or Next node.
        /// </summary>
        private LinkedListNode<PageNode> _CurrentPage;
        /// <summary>
        /// Node of the page whose definition is marked IsLast, found or appended by LoadLastPage.
        /// </summary>
        private LinkedListNode<PageNode> _MethodCompletePage;
        /// <summary>
        /// Set by AddMethodPath even when the path is not found; RemoveCurrentMethodPath uses it to
        /// remove the same pages again.
        /// </summary>
        private string _CurrentMethodPath = string.Empty;
        /// <summary>
        /// Backing delegate for the custom event accessors; Finish and Cancel invoke it with the
        /// current page object.
        /// </summary>
        private FinishMethodEventHandler _FinishMethodClicked;

        /// <summary>
        /// Values that pages share through SetValue and GetValue; Dispose disposes each value that
        /// implements IDisposable.
        /// </summary>
        private Dictionary<string, object> _TempDictionary;
        /// <summary>
        /// Written only through SetMVProgressState; when true, PrepareToClose asks before closing
        /// and may write items back to the device.
        /// </summary>
        private bool IsMVInProgress;
        /// <summary>
        /// Written through SetDataSavingState; while true, the unexported-report block is skipped,
        /// and a discard warning appears if the communication status is not 1.
        /// </summary>
        private bool IsDataSavingInProgress;
        /// <summary>
        /// Read once in Initialize and used by PrepareToClose to skip the unexported-report check.
        /// </summary>
        private bool _isOfflineMV;
        /// <summary>
        /// Caption for every message box in this widget, chosen in Initialize from the IsOnlineMV
        /// feature.
        /// </summary>
        private string MsgBoxTitle;
        /// <summary>
        /// Last run state stored by SaveMVRunState, starting at Idle; IsMVCompleted treats Passed,
        /// Completed and Failed as finished.
        /// </summary>
        public MVState _MVState = MVState.Idle;

        /// <summary>
        /// The accessors only combine delegates, so a handler subscribed twice runs twice.
        /// </summary>
        public event FinishMethodEventHandler FinishMethodClicked
        {
            add { _FinishMethodClicked += value; }
            remove { _FinishMethodClicked -= value; }
        }

        /// <summary>
        /// Set in Initialize with an as-cast, so it is null when Definition is of another type.
        /// </summary>
        public MethodWidgetDefinition MethodWidgetDefinition { get; set; }
        public bool IsMethodAborted { get; set; }

        public MethodWidget()
        {
            InitializeComponent();
            IsMethodAborted = false;
            _TempDictionary = new Dictionary<string, object>();
            // Lets the current page react when the widget unloads; Dispose detaches this handler
            // again.
            Unloaded += new RoutedEventHandler(MethodWidget_Unloaded);
        }

        void MethodWidget_Unloaded(object sender, RoutedEventArgs e)
        {
            // Each link is checked because the widget can unload before any page has been loaded.
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
            {
                _CurrentPage.Value.Page.WidgetClosing();
            }
        }

        /// <summary>
        /// A controller is built only when a device is attached; otherwise null is returned.
        /// </summary>
        protected override IWidgetController CreateDeviceWidget()
        {
            if (Device != null)
            {
                return new MethodWidgetController(Device);
            }

            return null;
        }

        public override void Initialize()
        {
            base.Initialize();

            MethodWidgetDefinition = Definition as MethodWidgetDefinition;

            // The message box caption key depends on the feature flag: "Meter_Verfication" when
            // IsOnlineMV is on, "MV_Label" otherwise.
            if (Controller.Device.IsFeatureEnabled("IsOnlineMV"))
            {
                MsgBoxTitle = Controller.ResourceProvider.GetString("Meter_Verfication");
            }
            else
            {
                MsgBoxTitle = Controller.ResourceProvider.GetString("MV_Label");
            }

            ApplyLabel();

            // Read once here; SetWindowTitle checks the same feature again on every page load.
            _isOfflineMV = Device.IsFeatureEnabled("IsOfflineMV");
        }




        /// <summary>
        /// Button captions are looked up by resource key, so they follow the controller's resource
        /// language.
        /// </summary>
        void ApplyLabel()
        {
            btnBack.Content = Controller.ResourceProvider.GetString("Back");
            btnNext.Content = Controller.ResourceProvider.GetString("Next");
            btnFinish.Content = Controller.ResourceProvider.GetString("Finish");
            btnCancel.Content = Controller.ResourceProvider.GetString("res_Cancel");
            btnHelp.Content = Controller.ResourceProvider.GetString("Help");
        }

        /// <summary>
        /// Appends the default path's pages, creates every page view before Controller.Initialize,
        /// then shows the first page and passes null to the callback. Any exception is logged and
        /// the callback is not called, so the caller gets no reply on failure.
        /// </summary>
        public void ChooseOrLoadMethodPath(GenericCallback callback)
        {
            try
            {
                AddMethodPath(MethodWidgetDefinition.DefaultMethodPath);
                // The pages' views are built before the mediators start: they look up the controls.
                foreach (PageNode page in _PageList)
                    page.View = Device.ControlFactory.CreateControl(Controller, this, page.Definition) as UIElement;
                Controller.Initialize();
                BuildLayout();
                callback(null);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Exception at ChooseOrLoadMethodPath : {0}", e));
            }
        }

        /// <summary>
        /// Appends each page named by the path's children, in their order. Each child is cast
        /// directly, so a child of another type throws InvalidCastException. A name with no view
        /// definition still appends an entry whose value is null.
        /// </summary>
        public void AddMethodPath(string pathName)
        {
            _CurrentMethodPath = pathName;
            MethodPathDefinition MethodPathDefinition = GetMethodPath(pathName);
            if (MethodPathDefinition != null)
            {
                foreach (IConfigurationElement eachcongElement in MethodPathDefinition.Children)
                {
                    MethodPageNameDefinition MethodPageNameDefinition = (MethodPageNameDefinition)eachcongElement;
                    AddLast(MethodPageNameDefinition.Name);
                }
            }
        }

        /// <summary>
        /// Removes each page of the path last added; RemovePage needs every one of those names to
        /// still be in the list.
        /// </summary>
        public void RemoveCurrentMethodPath()
        {
            MethodPathDefinition MethodPathDefinition = GetMethodPath(_CurrentMethodPath);
            if (MethodPathDefinition != null)
            {
                foreach (IConfigurationElement eachcongElement in MethodPathDefinition.Children)
                {
                    MethodPageNameDefinition MethodPageNameDefinition = (MethodPageNameDefinition)eachcongElement;
                    RemovePage(MethodPageNameDefinition.Name);
                }
            }
        }

        /// <summary>
        /// Same removal as RemoveCurrentMethodPath but for a named path; _CurrentMethodPath is left
        /// unchanged.
        /// </summary>
        public void RemoveMethodPath(string name)
        {
            MethodPathDefinition MethodPathDefinition = GetMethodPath(name);
            if (MethodPathDefinition != null)
            {
                foreach (IConfigurationElement eachcongElement in MethodPathDefinition.Children)
                {
                    MethodPageNameDefinition MethodPageNameDefinition = (MethodPageNameDefinition)eachcongElement;
                    RemovePage(MethodPageNameDefinition.Name);
                }
            }
        }

        /// <summary>
        /// Resolves the "methodPaths" element and then the named path inside it. It returns null
        /// when either is missing or of another type, and callers then add or remove nothing.
        /// </summary>
        private MethodPathDefinition GetMethodPath(string pathName)
        {
            if (!Definition.ContainsElement("methodPaths"))
            {
                return null;
            }

            MethodPathCollectionDefinition methodPathCollectionDefinition =
                    Definition.GetElement("methodPaths") as MethodPathCollectionDefinition;

            if (methodPathCollectionDefinition == null)
            {
                return null;

            }

            return (methodPathCollectionDefinition.GetElement(pathName)) as MethodPathDefinition;
        }

        /// <summary>
        /// Building the layout amounts to showing the first page of the list.
        /// </summary>
        private void BuildLayout()
        {
            FirstPage();
        }

        /// <summary>
        /// Returns a node holding only the page definition looked up by name in the view; Page and
        /// View stay null until Load or ChooseOrLoadMethodPath fills them. Returns null when the
        /// name is absent or not a MethodPageDefinition.
        /// </summary>
        PageNode createPageNode(String name)
        {
            MethodPageDefinition md = MethodWidgetDefinition.View.GetElement(name) as MethodPageDefinition;
            PageNode newPage = null;
            if (md != null)
            {
                newPage = new PageNode { Definition = md };
            }

            return newPage;
        }


        public void AddLast(String name)
        {
            var newPage = createPageNode(name);
            _PageList.AddLast(newPage);
        }

        public void RemovePage(String name)
        {
            // GetNode returns null when no page has that name, so .Value throws
            // NullReferenceException.
            PageNode newPage = GetNode(name).Value;
            // Remove by value drops the first entry equal to this PageNode; if it was
            // _CurrentPage, that node is detached, and its Next and Previous become null.
            _PageList.Remove(newPage);
        }

        /// <summary>
        /// Scans from the head and returns the first node whose definition name matches, or null
        /// once the loop runs past the last node.
        /// </summary>
        private LinkedListNode<PageNode> GetNode(String name)
        {
            var node = _PageList.First;
            for (; node != null; node = node.Next)
            {
                if (node.Value.Definition.Name == name)
                {
                    break;
                }
            }
            return node;
        }

        /// <summary>
        /// Inserts a new page right after the named one; if that name is not found, GetNode gives
        /// null and LinkedList.AddAfter throws ArgumentNullException.
        /// </summary>
        public void AddPageAfter(String after, String name)
        {
            var node = GetNode(after);
            var newPage = createPageNode(name);
            _PageList.AddAfter(node, newPage);
        }

        public void AddFirst(String name)
        {
            // A new page node is created from the view definition, as in AddLast.
            PageNode newPage = createPageNode(name);
            _PageList.AddFirst(newPage);

            // The new head is a starting page: Back hidden, Next shown and enabled, Finish hidden.
            SetButtonState(MethodPageButtonState.Start);
        }

        /// <summary>
        /// Inserts right after the shown page, so the next forward move loads it; a page must
        /// already be loaded, because AddAfter rejects a null node.
        /// </summary>
        public void AddNext(String name)
        {
            PageNode newPage = createPageNode(name);
            _PageList.AddAfter(_CurrentPage, newPage);
        }

        /// <summary>
        /// Inserts right before the shown page, so Back leads to it next.
        /// </summary>
        public void AddBefore(String name)
        {
            PageNode newPage = createPageNode(name);
            _PageList.AddBefore(_CurrentPage, newPage);
        }

        /// <summary>
        /// Same insertion rule as AddPageAfter, but before the named page.
        /// </summary>
        public void AddPageBefore(String page, String pagetoAdd)
        {
            var node = GetNode(page);
            PageNode pageToAdd = createPageNode(pagetoAdd);
            _PageList.AddBefore(node, pageToAdd);
        }

        /// <summary>
        /// Does nothing on an empty list.
        /// </summary>
        public void FirstPage()
        {
            if (_PageList.Count > 0)
                Load(_PageList.First);
        }

        public void GotoPage(string pageName)
        {
        }
        /// <summary>
        /// Switches to the given node. The old page gets Leave, then a first visit builds the view
        /// if needed, creates and wires the page object and calls Enter, while a later visit calls
        /// ReEnter. Then the title, the Finish state for the last page and the shown content are
        /// updated. A null node, such as Next at the end of the list, leaves everything unchanged.
        /// </summary>
        private void Load(LinkedListNode<PageNode> newPage)
        {
            if (newPage == null)
            {
                return;
            }

            if (_CurrentPage != null)
            {
                // Leave is skipped for a node whose page object was never created.
                if (_CurrentPage.Value != null && _CurrentPage.Value.Page != null)
                {
                    _CurrentPage.Value.Page.Leave();
                }
            }
            _CurrentPage = newPage;

            // A null page object marks the first visit to this node.
            if (newPage.Value.Page == null)
            {
                // Keeps a view already built in ChooseOrLoadMethodPath; only pages added
                // afterwards get their view created here.
                newPage.Value.View = newPage.Value.View ?? Device.ControlFactory.CreateControl(Controller, this, newPage.Value.Definition) as UIElement;

                if (!string.IsNullOrEmpty(newPage.Value.Definition.Type))
                {
                    // The page class is named in configuration; the as-cast gives null when that
                    // type does not implement IMethodPage.
                    Type pageType = TypeLoader.LoadType(newPage.Value.Definition.Type);
                    newPage.Value.Page = Activator.CreateInstance(pageType) as IMethodPage;
                }
                else
                {
                    newPage.Value.Page = new MethodPage();
                }

                // All four links are set before Enter, so the page can use the wizard, controller
                // and definition while entering.
                newPage.Value.Page.Wizard = this;
                newPage.Value.Page.Controller = Controller;
                newPage.Value.Page.PageDefinition = newPage.Value.Definition;
                newPage.Value.Page.WizardContainer = this;

                newPage.Value.Page.Enter();
            }
            else
            {
                // Revisiting a page keeps its earlier object and state rather than creating a new
                // one.
                newPage.Value.Page.ReEnter();
            }

            SetWindowTitle(_CurrentPage.Value.Definition.Label);

            // Only a page marked IsLast forces the Finish state; other pages keep whatever button
            // state was last set.
            if (newPage.Value.Definition.IsLast)
            {
                // For the times when the wizard is reloaded
                SetButtonState(MethodPageButtonState.Finish);
            }

            // The view is swapped in last, after the page has entered.
            WidgetPlaceHolder.Content = newPage.Value.View;

        }

        /// <summary>
        /// In offline mode, five SMV_ title keys are replaced by their MV_ counterparts before
        /// lookup; for example "SMV_StartPageTitle" becomes "MV_StartPageTitle". Any other key is
        /// looked up unchanged.
        /// </summary>
        private void SetWindowTitle(string PageLabel)
        {
            if (Device.IsFeatureEnabled("IsOfflineMV"))
            {
                if (PageLabel == "SMV_DeviceInfoPageTitle")
                {
                    PageLabel = "MV_DeviceInfoPageTitle";
                }
                if (PageLabel == "SMV_TestDefinitionPageTitle")
                {
                    PageLabel = "MV_TestDefinitionPageTitle";
                }
                if (PageLabel == "SMV_StartPageTitle")
                {
                    PageLabel = "MV_StartPageTitle";
                }
                if (PageLabel == "SMV_TestResultsPageTitle")
                {
                    PageLabel = "MV_TestResultsPageTitle";
                }
                if (PageLabel == "SMV_ReportPageTitle")
                {
                    PageLabel = "MV_ReportPageTitle";
                }
            }

            ParentWindow.Title = Device.ResourceProvider.GetString(PageLabel);
        }

        /// <summary>
        /// Finds the page marked IsLast in the list, or else appends each IsLast definition from
        /// the view, then loads the resulting node.
        /// </summary>
        private void LoadLastPage()
        {
            // SingleOrDefault throws InvalidOperationException when more than one listed page is
            // marked IsLast.
            PageNode lastPage = _PageList.Where(p => p.Definition.IsLast).SingleOrDefault();
            if (lastPage != null)
            {
                _MethodCompletePage = _PageList.Find(lastPage);
            }
            else if (MethodWidgetDefinition.View != null)
            {
                foreach (IConfigurationElement eachconfigElem in MethodWidgetDefinition.View.Children)
                {
                    MethodPageDefinition methodPageDefinition = (MethodPageDefinition)eachconfigElem;
                    if (methodPageDefinition.IsLast)
                    {
                        // If several view definitions are marked IsLast, all are appended and
                        // _MethodCompletePage ends at the last one.
                        PageNode newPage = createPageNode(methodPageDefinition.Name);
                        _PageList.AddLast(newPage);
                        _MethodCompletePage = _PageList.Find(newPage);
                    }
                }
            }

            // When no last page is found, _MethodCompletePage keeps its earlier value; if that is
            // null, Load does nothing.
            Load(_MethodCompletePage);
        }




        #region Written for temporary storage of Key - Value pair
        /// <summary>
        /// Null values are ignored, so a key that already exists keeps its previous value; a
        /// non-null value overwrites it.
        /// </summary>
        public void SetValue(string key, object value)
        {
            if (value != null)
            {
                Log.Debug("Method : SetValue key: " + key);
                _TempDictionary[key] = value;
            }
        }
        /// <summary>
        /// Throws KeyNotFoundException for a key never set, including one only ever set with null.
        /// </summary>
        public object GetValue(string key)
        {
            return _TempDictionary[key];
        }
        #endregion

        #region To Set MV and Saving State
        /// <summary>
        /// PrepareToClose reads this flag to decide whether closing must be confirmed.
        /// </summary>
        public void SetMVProgressState(bool bValue)
        {
            IsMVInProgress = bValue;
        }

        public void SetDataSavingState(bool isSaving)
        {
            IsDataSavingInProgress = isSaving;
        }
        /// <summary>
        /// The stored state is what IsMVCompleted checks when the widget is closing.
        /// </summary>
        public void SaveMVRunState(MVState mvstate)
        {
            _MVState = mvstate;
        }

        public MVState GetPreviousRunState()
        {
            return _MVState;
        }
        #endregion

        /// <summary>
        /// Safe to call from a worker thread: Dispatcher.Invoke runs the update on the UI thread
        /// and blocks the caller until the buttons have changed.
        /// </summary>
        public void SetButtonState(MethodPageButtonState state)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => buttonstate(state));
                return;
            }
            buttonstate(state);
        }

        /// <summary>
        /// A run counts as finished only in the Passed, Completed or Failed states.
        /// </summary>
        private Boolean IsMVCompleted()
        {
            if (_MVState != MVState.Passed && _MVState != MVState.Completed && _MVState != MVState.Failed)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false to keep the widget open. During a run, the user must confirm with Yes,
        /// after which device items may be written back. Otherwise, closing is blocked while a
        /// finished report is unexported, and a discard warning appears while saving. Report and
        /// chart controls are closed only when true is returned.
        /// </summary>
        public override bool PrepareToClose()
        {
            // Fetched up front but only read in the in-progress branch, for devices of type "ff".
            MVStartOperation startOp = Controller.GetOperation("MVStartOperation") as MVStartOperation;
            string _CloseResultMsg = "";
            if (IsMVInProgress)
            {
                // Becomes true when the device items must be written back after the user confirms
                // closing.
                bool _changeFCFVState = false;
                //MV CLOSE - Output State change on verification stop or app close for HARTdevice
                if (Device.Identity.DeviceType == "ff" && startOp.MVOutputState == SOLRELIO.DortaTro.AppConstants.MVOutputState.FLOW_OUTPUT)
                {
                    //Modify close message
                    _CloseResultMsg = "WindowCloseWarningFFContinueMeasure";
                }
                else
                {
                    // A device that is not "ff", or an "ff" device not in FLOW_OUTPUT, gets the
                    // generic warning and the write-back.
                    _CloseResultMsg = "WindowCloseWarning";
                    _changeFCFVState = true;
                }
                // The resource key is replaced by its localized text before it is shown.
                _CloseResultMsg = Controller.ResourceProvider.GetString(_CloseResultMsg);
                DPIMessageBoxResults result = DPIMessageBox.Show(_CloseResultMsg, MsgBoxTitle, DPIMessageBoxButtons.YesNoCancel, MessageBoxImage.Warning);

                // Only Yes lets closing go on; No and Cancel both keep the widget open.
                if (result == DPIMessageBoxResults.No || result == DPIMessageBoxResults.Cancel)
                {
                    return false;
                }

                //MV CLOSE - Output State change on verification stop or app close for HARTdevice
                if (_changeFCFVState)
                {
                    // The wait cursor is reset to the arrow only in the failed-write path below.
                    Mouse.OverrideCursor = Cursors.Wait;
                    ItemValueCollection itemValues = new ItemValueCollection();
                    // Writes EnableFCFVerification as 0; HART devices also get
                    // OutputStateDuringFCFV 0 and StiffnessLimitSetpoint 0.04.
                    itemValues.Add(new ItemValue("EnableFCFVerification", 0));
                    if (Device.IsFeatureEnabled("IsHARTDevice"))
                    {
                        itemValues.Add(new ItemValue("OutputStateDuringFCFV", 0));
                        itemValues.Add(new ItemValue("StiffnessLimitSetpoint", 0.04));
                    }
                    ItemResultCollection results = null;
                    DiagnosticInfoCollection diagnosticInfo = null;

                    // A failed write shows an error only when the communication status is not 1;
                    // either way, closing continues and true is returned.
                    if (!StatusCode.IsGood(Device.Write(new OperationContext(), itemValues, out results, out diagnosticInfo)))
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        if (1 != Device.DataSource.GetCommunicationStatus())
                        {
                            DPIMessageBox.Show(Controller.ResourceProvider.GetString("failed_mv_abort_msg"), MsgBoxTitle, DPIMessageBoxButtons.Close, MessageBoxImage.Warning);
                        }
                    }
                }
            }
            else
            {
                //To show unexported report message on click of window close button
                if (IsMVCompleted())
                {
                    // After a finished run, closing is blocked while all four hold: the license
                    // type is not NotApplicable, the report is not exported, no save is in
                    // progress, and this is not offline mode.
                    if (((Controller.Device as SnapOnDevice)).SMVLicenseType != SOLRELIO.DortaTro.AppConstants.SMVLicenseType.NotApplicable.ToString() && !Controller.Device.IsSMVReportExported && !IsDataSavingInProgress && !_isOfflineMV)
                    {

                        _CloseResultMsg = Controller.ResourceProvider.GetString("MVCancelClickBeforeExport");
                        DPIMessageBox.Show(_CloseResultMsg, MsgBoxTitle, DPIMessageBoxButtons.Close, MessageBoxImage.Information);

                        // The widget stays open until the report has been exported.
                        return false;
                    }
                }

                // The discard warning appears only while saving and when the communication status
                // is not 1.
                if (IsDataSavingInProgress && 1 != Device.DataSource.GetCommunicationStatus())
                {
                    DPIMessageBoxResults result = DPIMessageBox.Show(Controller.ResourceProvider.GetString("DataDiscardWarning"), MsgBoxTitle, DPIMessageBoxButtons.YesNoCancel, MessageBoxImage.Warning);
                    if (result == DPIMessageBoxResults.No || result == DPIMessageBoxResults.Cancel)
                    {
                        return false;
                    }
                }
            }

            //handled PDM relesae on app close for MV report and report chart clean up
            CloseMVReport();

            // Reaching here means closing may go ahead.
            return true;
        }

        /// <summary>
        /// Handling PDM relesae on MV app close
        /// </summary>
        private void CloseMVReport()
        {
            // Closes the report and chart controls found by name; any exception, including one
            // from a control of another type, is logged and not rethrown, so closing still
            // proceeds.
            try
            {
                IControl mvReportObj = Controller.GetControl("MVReport");
                IControl mvChartObj = Controller.GetControl("MVGraphImg");
                if (mvReportObj != null)
                {
                    (mvReportObj as MVReportControl).Close();
                }
                if (mvChartObj != null)
                {
                    (mvChartObj as MVChartControl).Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in MethodWidget:CloseMVReport ", ex);
            }
        }

        /// <summary>
        /// The first seven cases set only the properties they name, so others keep earlier values
        /// (Failed, for example, leaves Finish's enabled state as it was). The remaining cases go
        /// through SetButtons, which sets every property.
        /// </summary>
        private void buttonstate(MethodPageButtonState state)
        {
            switch (state)
            {
                // Forward is blocked until the page enables Next.
                case MethodPageButtonState.None:
                    btnBack.Visibility = Visibility.Hidden;
                    btnNext.Visibility = Visibility.Visible;
                    btnNext.IsEnabled = false;
                    btnFinish.Visibility = Visibility.Hidden;
                    btnCancel.Visibility = Visibility.Visible;
                    btnCancel.IsEnabled = true;
                    btnHelp.Visibility = Visibility.Visible;
                    break;
                case MethodPageButtonState.Start:
                    btnBack.Visibility = Visibility.Hidden;
                    btnNext.Visibility = Visibility.Visible;
                    btnNext.IsEnabled = true;
                    btnFinish.Visibility = Visibility.Hidden;
                    btnCancel.Visibility = Visibility.Visible;
                    btnCancel.IsEnabled = true;
                    btnHelp.Visibility = Visibility.Visible;
                    break;
                case MethodPageButtonState.InnerPage:
                    btnBack.Visibility = Visibility.Visible;
                    btnNext.Visibility = Visibility.Visible;
                    btnNext.IsEnabled = false;
                    btnFinish.Visibility = Visibility.Hidden;
                    btnCancel.Visibility = Visibility.Visible;
                    btnCancel.IsEnabled = true;
                    btnHelp.Visibility = Visibility.Visible;
                    break;
                // Next is hidden and Finish shown but disabled, so the user cannot move forward
                // until the state changes.
                case MethodPageButtonState.Running:
                    btnBack.Visibility = Visibility.Visible;
                    btnNext.Visibility = Visibility.Hidden;
                    btnFinish.Visibility = Visibility.Visible;
                    btnFinish.IsEnabled = false;
                    btnCancel.Visibility = Visibility.Visible;
                    btnCancel.IsEnabled = true;
                    btnHelp.Visibility = Visibility.Visible;
                    break;
                case MethodPageButtonState.RunningSuccess:
                    btnBack.Visibility = Visibility.Visible;
                    btnBack.IsEnabled = true;
                    btnNext.Visibility = Visibility.Visible;
                    btnNext.IsEnabled = true;
                    btnFinish.Visibility = Visibility.Hidden;
                    btnCancel.Visibility = Visibility.Visible;
                    btnCancel.IsEnabled = true;
                    btnHelp.Visibility = Visibility.Visible;
                    break;
                case MethodPageButtonState.Failed:
                    btnBack.Visibility = Visibility.Hidden;
                    btnNext.Visibility = Visibility.Hidden;
                    btnFinish.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                    btnHelp.Visibility = Visibility.Visible;
                    break;
                // Finish is enabled here, but Back keeps whatever enabled state it had.
                case MethodPageButtonState.Finish:
                    btnBack.Visibility = Visibility.Visible;
                    btnNext.Visibility = Visibility.Hidden;
                    btnFinish.Visibility = Visibility.Visible;
                    btnFinish.IsEnabled = true;
                    btnCancel.Visibility = Visibility.Visible;
                    btnHelp.Visibility = Visibility.Visible;
                    break;
                // Back and forward (Next, Beginning: the page after a run that may be shown again).
                case MethodPageButtonState.Back:
                case MethodPageButtonState.Next:
                case MethodPageButtonState.Beginning:
                    SetButtons(true, true, true, true, false, false);
                    break;
                // Back and forward; Finish shown but not yet allowed.
                case MethodPageButtonState.BackEnabledContinueDisabled:
                    SetButtons(true, true, true, true, true, false);
                    break;
                // Back, or finish at once.
                case MethodPageButtonState.NextFinish:
                    SetButtons(true, true, true, true, true, true);
                    break;
                // Back only: the page must run first.
                case MethodPageButtonState.End:
                    SetButtons(true, true, true, false, false, false);
                    break;
                // Navigation blocked (no licence): Back and Next shown, both disabled.
                case MethodPageButtonState.Disabled:
                    SetButtons(true, false, true, false, false, false);
                    break;
                // Forward only.
                case MethodPageButtonState.Cancel:
                case MethodPageButtonState.Run:
                    SetButtons(false, false, true, true, false, false);
                    break;
                // Only Cancel (and Help).
                case MethodPageButtonState.Close:
                case MethodPageButtonState.NoButtons:
                    SetButtons(false, false, false, false, false, false);
                    break;
            }

        }

        /// <summary>
        /// Shows and enables Back, Next and Finish as given; Cancel and Help stay shown and
        /// Cancel enabled.
        /// </summary>
        private void SetButtons(bool backVisible, bool backEnabled, bool nextVisible, bool nextEnabled, bool finishVisible, bool finishEnabled)
        {
            // Hidden, not Collapsed, so buttons that are not shown keep their space in the layout.
            btnBack.Visibility = backVisible ? Visibility.Visible : Visibility.Hidden;
            btnBack.IsEnabled = backEnabled;
            btnNext.Visibility = nextVisible ? Visibility.Visible : Visibility.Hidden;
            btnNext.IsEnabled = nextEnabled;
            btnFinish.Visibility = finishVisible ? Visibility.Visible : Visibility.Hidden;
            btnFinish.IsEnabled = finishEnabled;
            btnCancel.Visibility = Visibility.Visible;
            btnCancel.IsEnabled = true;
            btnHelp.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Changes only IsEnabled; the next SetButtonState call may override it.
        /// </summary>
        public void BackButtonState(bool enable)
        {
            btnBack.IsEnabled = enable;
        }

        /// <summary>
        /// Next does not move directly: the page gets LoadNextCallbackHandler and decides whether
        /// and when to call it.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {

            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
            {
                _CurrentPage.Value.Page.OnNext(LoadNextCallbackHandler);
            }
        }

        /// <summary>
        /// At the end of the list, Next is null and Load leaves the current page in place.
        /// </summary>
        public void LoadNextCallbackHandler()
        {
            Load(_CurrentPage.Next);
        }

        /// <summary>
        /// Returns the definition only once the page object has been created; otherwise it returns
        /// null.
        /// </summary>
        public MethodPageDefinition GetActiveWidget()
        {
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
            {
                return _CurrentPage.Value.Definition;
            }
            return null;
        }

        /// <summary>
        /// Unlike Next, Back does not wait for the page: OnBack runs, then the previous node loads
        /// at once, and at the head nothing changes.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
            {
                _CurrentPage.Value.Page.OnBack();
            }
            Load(_CurrentPage.Previous);
        }

        /// <summary>
        /// The page's OnFinish runs before subscribers are told; each subscriber receives this
        /// widget and the current page object.
        /// </summary>
        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
            {
                _CurrentPage.Value.Page.OnFinish();
            }

            if (_FinishMethodClicked != null)
            {
                _FinishMethodClicked(this, _CurrentPage.Value.Page);
            }
        }

        /// <summary>
        /// The help file depends on the Language value in Settings.ini: "1041" selects
        /// MeterVerification_JP.chm, and any other value or a missing file gives
        /// MeterVerification.chm.
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            string iniFilePath = SnapOnApplication.GetCommonAppDataPath("\\Settings.ini");
            string lan = string.Empty;
            if (iniFilePath != null)
            {
                var ini = new IniFile(iniFilePath);
                lan = ini.ReadValue("General", "Language");
            }

            string mvFilename = lan == "1041" ? "MeterVerification_JP.chm" : "MeterVerification.chm";

            string path = SnapOnApplication.GetAbsoultePath("\\" + mvFilename);
            string htmlPage = "Sensor and Transmitter Configuration Panel.htm";

            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
            {
                if (_CurrentPage.Value.Page.PageDefinition != null)
                {
                    // Unknown page names keep the default topic set above.
                    switch (_CurrentPage.Value.Page.PageDefinition.Name)
                    {
                        case "DeviceInfoPage":
                            htmlPage = "Sensor and Transmitter Configuration Panel.htm";
                            break;
                        case "TestDefinitionPage":
                            htmlPage = "Test Definition Panel.htm";
                            break;
                        case "MVStartPage":
                            htmlPage = "Start Panel.htm";
                            break;
                        case "MVResultPage":
                        case "PreviousMVResultPage":
                            htmlPage = "Test Results Panel.htm";
                            break;
                        case "MVReportPage":
                        case "PreviousTestReport":
                            htmlPage = "Report Panel.htm";
                            break;
                    }
                }
            }
            // With a null parent, the help file opens at the chosen topic.
            Help.ShowHelp(null, path, htmlPage);
        }

        /// <summary>
        /// Cancel runs the same checks as closing the window and stops if they refuse. Otherwise
        /// the page gets OnCancel and subscribers get the same event as for Finish.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (!PrepareToClose())
                return;

            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
            {
                _CurrentPage.Value.Page.OnCancel();
            }

            if (_FinishMethodClicked != null)
            {
                _FinishMethodClicked(this, _CurrentPage.Value.Page);
            }
        }
        /// <summary>
        /// Detaches handlers, disposes page nodes and stored values, clears references, and
        /// unregisters the controller from the device.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // A new delegate removes the handler because delegates compare equal by target and
                // method.
                this.Unloaded -= new RoutedEventHandler(MethodWidget_Unloaded);
                if (btnBack != null)
                {
                    btnBack.Click -= btnBack_Click;
                }

                if (btnCancel != null)
                {
                    btnCancel.Click -= btnCancel_Click;
                }

                if (btnFinish != null)
                {
                    btnFinish.Click -= btnFinish_Click;
                }

                if (btnNext != null)
                {
                    btnNext.Click -= btnNext_Click;
                }

                if (_PageList != null)
                {
                    // Each page node is disposed before the list is cleared and set to null; later
                    // list operations on this widget would throw.
                    foreach (PageNode eachpage in _PageList)
                    {
                        if (eachpage != null)
                        {
                            eachpage.Dispose();
                        }
                    }
                    _PageList.Clear();
                    _PageList = null;
                }

                if (_CurrentPage != null)
                {
                    _CurrentPage = null;
                }

                if (_MethodCompletePage != null)
                {
                    _MethodCompletePage = null;
                }

                if (MethodWidgetDefinition != null)
                {
                    MethodWidgetDefinition = null;
                }

                if (Controller != null)
                {
                    // The check is on Controller, but removal goes through Device with the base
                    // controller.
                    Device.RemoveWidget(base.Controller);
                }

                if (_TempDictionary != null)
                {
                    // Only values that implement IDisposable are disposed; Clear then drops every
                    // entry.
                    foreach (KeyValuePair<string, object> tempDictionaryPair in _TempDictionary)
                    {
                        if (tempDictionaryPair.Value != null)
                        {
                            IDisposable tempObj = tempDictionaryPair.Value as IDisposable;
                            if (tempObj != null)
                            {
                                tempObj.Dispose();
                            }

                            tempObj = null;
                        }
                    }
                    _TempDictionary.Clear();
                    _TempDictionary = null;
                }
            }
            // The base class is disposed whether or not isDisposable is true.
            base.Dispose(isDisposable);
        }
    }
}
