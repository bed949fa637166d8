using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using DPI;
using DPI.DataAccess;
using DPI.Feature;
using DPI.Localization;
using SOLRELIO.Network;
using SOLRELIO.UI;
using DPI.Util;
using DPI.Windows;
using InversionOfControl;
using Wintellect.PowerCollections;
using Convert = System.Convert;

namespace SOLRELIO.Client
{
    /// <summary>
    /// This class represents remote FDA device.
    /// All client side operations are performed on the client FDA machine.  
    /// Data for this Devices are derived from datasource.
    /// </summary>
    public class ClientFDADevice : Device, IDevice, IDisposable
    {
        protected volatile bool _Isstopped = false;

        /// <summary>
        /// Recursion Table for EnableIf Expression.
        /// </summary>
        private MultiDictionary<string, IControl> _EnableIfdictionary;

        /// <summary>
        /// Recursion table used for VisibleIf expression
        /// </summary>
        private MultiDictionary<string, IControl> _VisibleIfdictionary;

        /// <summary>
        /// Recursion table used for IncludeIf expression
        /// </summary>
        private MultiDictionary<string, IControl> _IncludeIfdictionary;

        /// <summary>
        /// _VariableChangeNotifyWorker
        /// </summary>
        protected BackgroundWorker _VariableChangeNotifyWorker;

        /// <summary>
        /// _SubscriptionCollection
        /// </summary>
        private DeviceDataSubscriptionCollection _SubscriptionCollection;

        private object _PriorityLock = new object();

        private object _SubscriptionLock = new object();

        private VariableCollection _VariableCollection = new VariableCollection();

        private Dictionary<string, IValueFormatter> _Formatters;

        private Dictionary<string, IValidator> _Validators;

        /// <summary>
        /// _FeatureManager
        /// </summary>
        private IFeatureManager _FeatureManager;

        private bool isSMVReportExported;

        public virtual IConditionManager ConditionManager { get; set; }

        public bool IsSMVReportExported
        {
            get { return isSMVReportExported; }
            set { isSMVReportExported = value; }
        }

        /// <summary>
        /// FeatureManager 
        /// </summary>
        public virtual IFeatureManager FeatureManager { get { return _FeatureManager; } set { _FeatureManager = value; } }

        /// <summary>
        /// Gets or sets the device icon.
        /// </summary>
        public Object DeviceIcon { get; protected set; }

        /// <summary>
        /// Gets or sets the connection type icon.
        /// </summary>
        public Object ConnectionTypeIcon { get; protected set; }

        public virtual void CloseWidgetSet()
        { }

        public virtual void LaunchLauncher(string launcherName)
        { }

        public virtual void PrepareToMainWindowClose(ref ObservableCollection<string> statusCollection)
        { }


        public DeviceConfiguration _Deviceconfiguration;
        /// <summary>
        /// _DeviceName
        /// </summary>
        protected string _DeviceName;

        /// <summary>
        /// _DeviceConfigurationPath
        /// </summary>
        protected string _DeviceConfigurationPath;

        private int _Opmode;

        /// <summary>
        /// PublishChangeNotificationQueue
        /// </summary>
        private Queue<Data.IVariable> _PublishChangeNotificationQueue;

        private bool _SubscriptionStarted = false;

        private string _DisplayName = string.Empty;

        /// <summary>
        /// _keepaliveinterval
        /// </summary>
        private int _Keepaliveinterval = 1000;

        private string _WidgetSetName = string.Empty;

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName
        {
            get { return _DisplayName; }
            protected set
            {
                _DisplayName = value;

                OnPropertyChanged("DisplayName");
            }
        }

        public DeviceConfiguration DeviceConfiguration
        {
            get { return _Deviceconfiguration; }
            set { _Deviceconfiguration = value; }

        }

        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        /// <value>The name of the device.</value>
        public string DeviceName
        {
            get { return _DeviceName; }
        }


        /// <summary>
        /// Gets or sets _DeviceConfigurationPath
        /// </summary>
        /// <value>The device configuration path.</value>
        public string DeviceConfigurationPath
        {
            get { return _DeviceConfigurationPath; }
            set { _DeviceConfigurationPath = value; }
        }


        /// <summary>
        /// Gets or sets the device mode.
        /// </summary>
        public int OpMode
        {
            get { return _Opmode; }
            set { _Opmode = value; }
        }

        /// <summary>
        /// Keep alive interval
        /// </summary>
        /// <value>The keep alive interval.</value>
        public int KeepAliveInterval
        {
            get { return _Keepaliveinterval; }
            set { _Keepaliveinterval = value; }
        }

        /// <summary>
        /// Number of Active Subscriptions
        /// </summary>
        public int SubscriptionCount
        {
            get { return _SubscriptionCollection.Count; }
        }

        public string WidgetSetName
        {
            get { return _WidgetSetName; }
            set { _WidgetSetName = value; }
        }

        public EnumerationDefinition GetEnumeration(string name)
        {
            return FDADeviceConfiguration.GetEnumeration(name);
        }

        public override bool Equals(object obj)
        {
            ClientFDADevice cd = obj as ClientFDADevice;
            // Equality is by DeviceID only. GetHashCode is not overridden here, so hashed
            // collections may treat equal devices as distinct.
            if (cd != null
                && cd.DeviceID == DeviceID)
                return true;
            return false;
        }

        /// <summary>
        /// RemoveAllWidgets.
        /// All widgets are not removed, only remove references for GC compaction.
        /// UIManagers will remove the right widgets!
        /// </summary>
        public void RemoveAllWidgets()
        {
            WidgetCollection.Clear();
        }

 
        /// <summary>
        /// Checks against FeatureManager to see if the feature is enabled.
        /// </summary>
        /// <param name="name">Feature to check</param>
        /// <returns>Returns whether the specified feature is configured to be enabled</returns>
        public virtual bool IsFeatureEnabled(string name)
        {
            // Defensive coding
            if (FeatureManager == null)
                FeatureManager = new FeatureManager(this);

            return _FeatureManager.IsFeatureEnabled(name);
        }

        public virtual bool IsFeatureSetMatch(string expressionString)
        {
            // Defensive coding
            if (FeatureManager == null)
                FeatureManager = new FeatureManager(this);

            return _FeatureManager.IsFeatureSetMatch(expressionString);
        }

        /// <summary>
        /// Gets variable definition
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public VariableDefinition GetVariableDefinition(string name)
        {
            Guard.StringNotNullOrEmpty(name, "name");
            // This returns null when no FDA configuration is loaded, when there is no
            // variableSection, or when the element is not a VariableDefinition.
            if (_FDADeviceConfiguration == null)
                return null;

            Section s = FDADeviceConfiguration.GetSection("variableSection");

            if (s == null) return null;

            IConfigurationElement e = s.GetElement(name);

            if (e == null || !(e is VariableDefinition)) return null;

            return e as VariableDefinition;
        }

        public T ConvertTo<T>(object sourceValue)
            where T : IConvertible
        {
            // Convert.ChangeType throws InvalidCastException or FormatException when the value
            // cannot convert. For example, "abc" converted to int throws.
            return (T)(Convert.ChangeType(sourceValue, typeof(T)));
        }
        public T ReadValue<T>(string itemName)
            where T : IConvertible
        {

            Guard.ArgumentNotNullOrEmptyString(itemName, "itemName");

            object value = null;

            StatusCode rStatus = Read(itemName, out value);

            if (StatusCode.IsGood(rStatus) && value != null)
                return ConvertTo<T>(value);



            // A failed read, or a null value, returns 0 converted to T. For string that is "0",
            // and callers cannot tell a failure from a real zero.
            return ConvertTo<T>(0);
        }

        /// <summary>
        /// Performs a read operation on the specified item.
        /// Validates if the device value equals to the value passed in.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool IsDeviceValueEqualsTo<T>(string itemName, T value)
            where T : IConvertible, IComparable
        {
            return (value.CompareTo(ReadValue<T>(itemName)) == 0);
        }

        /// <summary>
        /// Performs a read operation on the specified item.
        /// Validates if the device value is greater than the value passed in.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool IsDeviceValueGreaterThan<T>(string itemName, T value)
            where T : IConvertible, IComparable
        {
            // CompareTo returns a negative number when the argument is larger. So the device value
            // is greater than the argument when rtnVal < 0. For example, 5.CompareTo(8) < 0 means
            // a device value of 8 is greater than 5.
            int rtnVal = value.CompareTo(ReadValue<T>(itemName));

            return rtnVal < 0;
        }

        /// <summary>
        /// Performs a read operation on the specified item.
        /// Validates if the device value is less than the value passed in.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool IsDeviceValueLessorThan<T>(string itemName, T value)
            where T : IConvertible, IComparable
        {
            int rtnVal = value.CompareTo(ReadValue<T>(itemName));
            // A positive rtnVal means the argument exceeds the device value. For example,
            // 8.CompareTo(5) > 0 means a device value of 5 is less than 8.
            return rtnVal > 0;
        }

        /// <summary>
        /// Performs a read operation on the specified item.
        /// Validates if the device value is greater than or equal to the value passed in.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool IsDeviceValueGreaterThanOrEqualTo<T>(string itemName, T value)
            where T : IConvertible, IComparable
        {
            int rtnVal = value.CompareTo(ReadValue<T>(itemName));
            return rtnVal <= 0;
        }

        /// <summary>
        /// Performs a read operation on the specified item.
        /// Validates if the device value is less than or equal to the value passed in.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool IsDeviceValueLessorThanOrEqualTo<T>(string itemName, T value)
            where T : IConvertible, IComparable
        {
            int rtnVal = value.CompareTo(this.ReadValue<T>(itemName));
            return rtnVal >= 0;
        }

        public void Stop()
        {
            Log.Fatal(" Stop called. _Isstopped is true ");
            _Isstopped = true;
            RemoveAllSubscription();
        }
        /// <summary>
        /// Registers the IControl implementation obj with recurrsion table.
        /// This method will be called by UIFactoryManager when a widget
        /// is created.
        /// </summary>
        /// <param name="control"></param>
        public void RegisterControlWithRule(IControl control)
        {
            if (control.Definition != null)
            {
                if (!string.IsNullOrEmpty(control.Definition.EnableIf))
                {
                    // Only the feature names referenced by the expression are indexed.
                    // FeatureChanged can then reach just the controls affected by a changed
                    // feature.
                    ExpressionParser p = new ExpressionParser(control.Definition.EnableIf);

                    foreach (string expr in p.FeatureList)
                    {
                        // Each feature named in the expression maps to the control once.
                        // MultiDictionary is built with duplicates disallowed, and the explicit
                        // Contains check makes this clear.
                        if (!_EnableIfdictionary.Contains(expr, control))
                        {
                            _EnableIfdictionary.Add(expr, control);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(control.Definition.VisibleIf))
                {
                    ExpressionParser p = new ExpressionParser(control.Definition.VisibleIf);

                    foreach (string expr in p.FeatureList)
                    {
                        if ((!_VisibleIfdictionary.Contains(expr, control)))
                        {
                            _VisibleIfdictionary.Add(expr, control);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(control.Definition.IncludeIf))
                {
                    ExpressionParser p = new ExpressionParser(control.Definition.IncludeIf);
                    foreach (string expr in p.FeatureList)
                    {
                        if ((!_IncludeIfdictionary.Contains(expr, control)))
                        {
                            _IncludeIfdictionary.Add(expr, control);
                        }
                    }
                }
            }// Definition not null
        }
        /// <summary>
        /// privilegeLevel
        /// this method walks thru recursion tables and sets enabled value.
        /// need not do this actually because everytime Feature changes
        /// This method will walk thru all the params to rebind the widgets.
        /// The individual controls can either walk thru recurssion table bypassing
        /// this method.
        /// </summary>
        public void RefreshControl()
        {

            // Values yields a control once per feature it references, so a control can be
            // evaluated several times. Definition must be non-null here, which
            // RegisterControlWithRule ensures.
            foreach (IControl control in _EnableIfdictionary.Values)
            {
                if (!string.IsNullOrEmpty(control.Definition.EnableIf))
                    control.Enabled = this.IsFeatureSetMatch(control.Definition.EnableIf);
            }


            foreach (IControl control in _IncludeIfdictionary.Values)
            {
                if (!string.IsNullOrEmpty(control.Definition.IncludeIf))
                    control.Visible = this.IsFeatureSetMatch(control.Definition.IncludeIf);
            }

            // VisibleIf runs after IncludeIf, so for a control that has both, the VisibleIf result
            // decides Visible.
            foreach (IControl control in _VisibleIfdictionary.Values)
            {
                if (!string.IsNullOrEmpty(control.Definition.VisibleIf))
                    control.Visible = this.IsFeatureSetMatch(control.Definition.VisibleIf);
            }

        }


        public DPIMessageBoxResults ShowUserDialog(string msgContent, string title, DPIMessageBoxButtons msgBoxBtn, MessageBoxImage msgImage, DPIMessageBoxDefaultButton defaultBtn, bool localizedString = false)
        {
            DPIMessageBoxResults result = DPIMessageBoxResults.None;
            if (localizedString == true)
            {
                // With localizedString set, msgContent is shown as is and only the title is looked
                // up. Otherwise both strings are treated as resource keys.
                result = DPIMessageBox.Show(msgContent, ResourceProvider.GetString(title), msgBoxBtn, msgImage);
            }
            else
            {
                result = DPIMessageBox.Show(ResourceProvider.GetString(msgContent), ResourceProvider.GetString(title), msgBoxBtn, msgImage);
            }

            return result;
        }
        /// <summary>
        /// Whenever feature changes the recursion table is walked thru to esablish writability
        /// </summary>
        /// <param name="features"></param>
        public void FeatureChanged(List<string> features)
        {
            foreach (string feature in features)
            {
                if (_EnableIfdictionary.ContainsKey(feature))
                {

                    foreach (IControl control in _EnableIfdictionary[feature])
                    {
                        if (!string.IsNullOrEmpty(control.Definition.EnableIf))
                        {
                            try
                            {
                                control.Enabled = this.IsFeatureSetMatch(control.Definition.EnableIf);
                            }
                            catch (Exception exp)
                            {
                                Log.Error(string.Format("ClientFDADevice->FeatureChanged: Exception occured 1 {0}", exp));
                                // We do not care if exceptions are swalloed here.
                                // The next time this method is called the property changed will induce.
                                // and hence we need not worry about relevent exceptions being handled else where.
                            }
                        }
                    }
                }

                //VisibleIf.
                if (_VisibleIfdictionary.ContainsKey(feature))
                {
                    //IMPORTANT NOTE: Regardless of whether a control is visible or not
                    // its enabled value is being set whenever feature set changes.
                    // So it is guranteed that even invisible control will be enabled correctly.
                    // widget->InitializeConfiguration runs thru all the controls and sets enable correctly.
                    // CD-50038
                    foreach (IControl control in _VisibleIfdictionary[feature])
                    {
                        if (!string.IsNullOrEmpty(control.Definition.VisibleIf))
                        {
                            try
                            {
                                control.Visible = this.IsFeatureSetMatch(control.Definition.VisibleIf);
                            }
                            catch (Exception exp)
                            {
                                Log.Error(string.Format("ClientFDADevice->FeatureChanged: Exception occured 2 {0}", exp));
                                // We do not care if exceptions are swalloed here.
                                // The next time this method is called the property changed will induce.
                                // and hence we need not worry about relevent exceptions being handled else where.
                            }
                        }
                    }
                }

                //IncludeIf
                if (_IncludeIfdictionary.ContainsKey(feature))
                {
                    // Use a foreach on the specific key
                    foreach (IControl control in _IncludeIfdictionary[feature])
                    {
                        // A change re-runs Initialize on the control rather than setting Visible.
                        if (!string.IsNullOrEmpty(control.Definition.IncludeIf))
                        {
                            try
                            {
                                control.Initialize();
                            }
                            catch (Exception exp)
                            {
                                Log.Error(string.Format("ClientFDADevice->FeatureChanged: Exception occured 3 {0}", exp));
                                // We do not care if exceptions are swalloed here.
                                // The next time this method is called the property changed will induce.
                                // and hence we need not worry about relevent exceptions being handled else where.
                            }
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Removes the specified control from the recursion table
        /// this method will be called by UIFactoryManager when a widget is deleted.
        /// initially not in use
        /// </summary>
        /// <param name="control"></param>
        public void RemoveControl(IControl control)
        {
            // Removal re-parses the control's current expression. If the definition has changed
            // since registration, entries under old feature names remain.
            if (_EnableIfdictionary.Values.Contains(control) && control.Definition != null
                && !string.IsNullOrEmpty(control.Definition.EnableIf))
            {
                ExpressionParser p = new ExpressionParser(control.Definition.EnableIf);

                foreach (string expr in p.FeatureList)
                {
                    if (_EnableIfdictionary.Contains(expr, control))
                        if (!_EnableIfdictionary.Remove(expr, control))
                        {
                            Log.Debug(string.Format("ClientFDADevice::RemoveControl: Failed to remove the Control {0} from the Enable If dictionary", control.Definition.Name));
                        }
                }
            }

            if (_VisibleIfdictionary.Values.Contains(control) && control.Definition != null
                && !string.IsNullOrEmpty(control.Definition.VisibleIf))
            {
                ExpressionParser p = new ExpressionParser(control.Definition.VisibleIf);

                foreach (string expr in p.FeatureList)
                {
                    if (_VisibleIfdictionary.Contains(expr, control))
                        if (!_VisibleIfdictionary.Remove(expr, control))
                        {
                            Log.Debug(string.Format("ClientFDADevice::RemoveControl: Failed to remove the Control {0} from the Visible If dictionary", control.Definition.Name));
                        }
                }
            }

            if (_IncludeIfdictionary.Values.Contains(control) && control.Definition != null
                && !string.IsNullOrEmpty(control.Definition.IncludeIf))
            {
                ExpressionParser p = new ExpressionParser(control.Definition.IncludeIf);
                foreach (string expr in p.FeatureList)
                {
                    if (_IncludeIfdictionary.Contains(expr, control))
                        if (!_IncludeIfdictionary.Remove(expr, control))
                        {
                            Log.Debug(string.Format("ClientFDADevice::RemoveControl: Failed to remove the Control {0} from the Include If dictionary", control.Definition.Name));
                        }
                }
            }
        } //RemoveControl


        /// <summary>
        /// CreateBindableDataItem
        /// </summary>
        /// <param name="dataItemName">dataItemName</param>
        /// <returns>BindableDataItem instance</returns>
        public DataItem CreateBindableDataItem(string dataItemName)
        {
            if (string.IsNullOrWhiteSpace(dataItemName)) return null;


            IDataItem dataitem = null;


            VariableDefinition d = GetVariableDefinition(dataItemName);
            if (d == null)
            {
                Log.Error("Could not found data item definition for " + dataItemName);
                return null;
            }

            // The concrete data item type comes from the definition's TypeOf. The container
            // injects the definition, the device and the resource provider by name into its
            // constructor.
            Type dataitemtype = FDADeviceConfiguration.GetConfigElementType(d.TypeOf);
            CompactContainer container = new CompactContainer();
            container.AddComponentInstance("dataItemDefinition", typeof(VariableDefinition), d);
            container.AddComponentInstance("device", typeof(IDevice), this);
            container.AddComponentInstance("stringProvider", typeof(IResourceProvider), ResourceProvider);
            container.AddComponent("IBindableDataItem", typeof(IDataItem), dataitemtype);

            try
            {
                // A failed resolve is logged and yields null, the same result as a missing
                // definition.
                dataitem = container.Resolve<IDataItem>();
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("ClientFDADevice->CreateBindableDataItem: Exception occured item {0}, {1}", dataItemName, ex));
            }

            // Resolved items that are not DataItem instances also come back as null.
            return dataitem as DataItem;
        }
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void InitializeFeatures()
        {
            this._FeatureManager = new FeatureManager(this);
            this._FeatureManager.InitializeFeatures();
        }

        /// <summary>
        /// Verifies state of Featuremanager
        /// </summary>
        /// <returns></returns>
        public bool IsFeatureInitialized()
        {
            bool retval = false;

            if (this._FeatureManager != null)
                retval = this._FeatureManager.IsFeatureInitialized();

            return retval;
        }


        public DeviceInformationDefinition DeviceInformation
        {
            get
            {
                Section deviceSection = this.DeviceConfiguration.GetSection("deviceInformationSection");

                if (deviceSection != null)
                {
                    DeviceInformationDefinition def = deviceSection.GetElement("DeviceInformation") as DeviceInformationDefinition;
                    return def;
                }

                return null;
            }

        }

        public ControlDefinition GetSnippetDefinition(string name)
        {
            Section snippetSection = this.DeviceConfiguration.GetSection("snippetsSection");

            if (snippetSection != null)
            {
                ControlDefinition def = snippetSection.GetElement(name) as ControlDefinition;
                return def;
            }

            return null;

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientFDADevice"/> class.
        /// </summary>
        /// <param name="container">The container.It is used only for UI operation/activity.
        /// <param name="dataSource">DataSource is the source where client fda would get the data from,
        /// like DirectDataSource or FDAServerDataSource.
        /// </param>
        public ClientFDADevice(IDPIContainer container, IDataSource dataSource)
            : base(container, dataSource)
        {
            WidgetCollection = new DeviceWidgetCollection();

            _PublishChangeNotificationQueue = new Queue<IVariable>();
            _EnableIfdictionary = new MultiDictionary<string, IControl>(false);
            _VisibleIfdictionary = new MultiDictionary<string, IControl>(false);
            _IncludeIfdictionary = new MultiDictionary<string, IControl>(false);
            _SubscriptionCollection = new DeviceDataSubscriptionCollection();

            _Formatters = new Dictionary<string, IValueFormatter>();
            _Validators = new Dictionary<string, IValidator>();

            _VariableCollection = new VariableCollection();
        }


        #region device lifetime functions
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public virtual void Initialize()
        {
            // The underlying control does not need to be initialized, let the control
            // be driven by the structure object

            InitializeDeviceConfiguration();

            // The UI configuration must load before formatters are initialised, because
            // InitializeFormatters chooses its section source by whether _Deviceconfiguration is
            // null.
            InitializeUIConfiguration();

            InitializeSubscriptionThread();

            this.InitializeFormatters();

            this.InitializeValidators();
        }
        #endregion

        /// <summary>
        /// Initialize UI Configutation
        /// </summary>
        public virtual void InitializeUIConfiguration()
        {
            try
            {
                // A fresh configuration replaces any previous one. If the load fails, the error is
                // logged and the unloaded instance is kept.
                _Deviceconfiguration = new DeviceConfiguration();
                Log.Info(String.Format("ClientFDADevice->InitializeUIConfiguration: Loading Device Configuration {0} ", DeviceConfigurationPath));
                _Deviceconfiguration.Load(_DeviceConfigurationPath);
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("ClientFDADevice->InitializeUIConfiguration: Exception occured while loading configuration file {0}, {1}", _DeviceConfigurationPath, ex));
            }
        }


        /// <summary>
        /// Initialize subscription Thread
        /// </summary>
        public virtual void InitializeSubscriptionThread()
        {
            // The flag is reset so that a device stopped earlier can start polling again. Stop
            // sets it and both loops exit.
            _Isstopped = false;

            _VariableChangeNotifyWorker = new BackgroundWorker() { WorkerSupportsCancellation = true };
            _VariableChangeNotifyWorker.WorkerReportsProgress = true;
            _VariableChangeNotifyWorker.DoWork += new DoWorkEventHandler(_VariableChangeNotifyWorker_DoWork);
            _VariableChangeNotifyWorker.ProgressChanged += new ProgressChangedEventHandler(_VariableChangeNotifyWorker_ProgressChanged);
            _VariableChangeNotifyWorker.RunWorkerAsync();

            // Polling runs on a dedicated background thread, not on the BackgroundWorker. It keeps
            // running until Stop or Dispose sets _Isstopped, but does not keep the process alive.
            Thread subscriptionThread = new Thread(new ThreadStart(SubscriptionThread));
            subscriptionThread.Name = "Subscription Thread:" + Guid.NewGuid();
            subscriptionThread.IsBackground = true;


            subscriptionThread.Start();

            // This spins until SubscriptionThread has set _SubscriptionStarted, so the caller
            // blocks in 200 ms steps. If the thread never starts, the loop never ends. The flag is
            // a plain field, not volatile.
            while (!_SubscriptionStarted)
                Thread.Sleep(200);


        }

        /// <summary>
        /// Perform the actual widget initialization, This method was initialized because,
        /// the WidgetFactory class from UI shell does not have access to the client.
        /// </summary>
        public virtual void LoadWidget()
        {
        }

        public Queue<SOLRELIO.Data.IVariable> PublishChangeNotificationQueue
        {
            get
            {
                return _PublishChangeNotificationQueue;
            }
            set
            {
                _PublishChangeNotificationQueue = value;
            }
        }

        protected virtual void _VariableChangeNotifyWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Log.Debug("ClientFDADevice->_VariableChangeNotifyWorker_DoWork: worker thread entry");

            HiPerfTimer keepAliveTimer = new HiPerfTimer();
            // Keep-alive period in milliseconds. KeepAliveInterval is not used here.
            int tickCount = 4000;
            keepAliveTimer.Start(tickCount);

            // The loop has two jobs. It drains queued variables one at a time, 10 ms apart, and
            // marshals each to ProgressChanged. When the queue is empty it publishes the
            // communication status every 4000 ms and then sleeps 200 ms.
            while (!_Isstopped)
            {
                // Other threads enqueue into PublishChangeNotificationQueue without a lock, and
                // the queue is a plain Queue<T>. Count and Dequeue are therefore not atomic with
                // respect to writers.
                if (PublishChangeNotificationQueue != null && PublishChangeNotificationQueue.Count > 0)
                {
                    SOLRELIO.Data.IVariable variable = PublishChangeNotificationQueue.Dequeue();
                    // ReportProgress raises ProgressChanged on the context that called
                    // RunWorkerAsync. FireValueChanged therefore runs on the UI thread when the
                    // worker was started from it.
                    _VariableChangeNotifyWorker.ReportProgress(0, variable);

                    System.Threading.Thread.Sleep(10);
                }
                else
                {
                    if (keepAliveTimer.IsExpired)
                    {
                        if (DataSource != null)
                        {
                            int commStatus = DataSource.GetCommunicationStatus();
                            // This variable is created on first use, so a status update never
                            // fails for lack of a registered variable.
                            IVariable dataVariable = GetOrCreateVariable("DeviceCommunicationStatus");
                            if (dataVariable != null)
                            {
                                dataVariable.UpdateValue(commStatus);
                                dataVariable.FireValueChanged();
                            }
                        }
                        keepAliveTimer.Start(tickCount);
                    }
                    System.Threading.Thread.Sleep(200);
                }
            }

            Log.Debug("ClientFDADevice->_VariableChangeNotifyWorker_DoWork: worker thread exit");
        }


        void _VariableChangeNotifyWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                if (e != null && e.UserState != null && e.UserState is Data.IVariable)
                {
                    SOLRELIO.Data.IVariable item = e.UserState as Data.IVariable;
                    if (item != null)
                    {
                        item.FireValueChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("ClientFDADevice->_VariableChangeNotifyWorker_ProgressChanged: Exception occured {0}", ex));
            }
        }

        /// <summary>
        /// Initialize configured value formatter, if exists.
        /// </summary>
        protected void InitializeFormatters()
        {
            Section s = null;
            if (_Deviceconfiguration != null)
            {
                //During Client App Host of a Pump
                s = _Deviceconfiguration.GetSection("formatterSection");
            }
            else
            {
                //during CLientApp Host of a FDA
                s = _FDADeviceConfiguration.GetSection("formatterSection");
            }

            if (s != null)
            {
                foreach (ElementDefinition child in s.Children)
                {
                    try
                    {
                        if (child is FormatterDefinition)
                        {
                            FormatterDefinition def = child as FormatterDefinition;
                            // A failure while loading or initialising one formatter is logged, and
                            // the loop continues with the next one.
                            Type t = TypeLoader.LoadType(def.Type);

                            if (t != null)
                            {
                                IValueFormatter formatter = Activator.CreateInstance(t) as IValueFormatter;
                                if (formatter != null)
                                {
                                    formatter.Device = this;
                                    formatter.Definition = def;
                                    formatter.Initialize();

                                    // A later definition with the same name overwrites an earlier
                                    // one. A definition whose type fails to load, or does not
                                    // implement IValueFormatter, is skipped silently.
                                    _Formatters[child.Name] = formatter;

                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(string.Format("ClientFDADevice->InitializeFormatters: Exception occured {0}", ex));

                    }
                }
            }
        }


        /// <summary>
        /// Initialize configured value validator
        /// </summary>
        protected void InitializeValidators()
        {
            Section s = null;
            if (_FDADeviceConfiguration != null)
            {
                s = _FDADeviceConfiguration.GetSection("validatorSection");
            }

            if (s != null)
            {
                foreach (ElementDefinition child in s.Children)
                {
                    try
                    {
                        if (child is ValidatorDefinition)
                        {
                            ValidatorDefinition def = child as ValidatorDefinition;
                            Type t = TypeLoader.LoadType(def.Type);

                            if (t != null)
                            {
                                IValidator validator = Activator.CreateInstance(t) as IValidator;
                                if (validator != null)
                                {
                                    validator.Device = this;
                                    validator.InitializeValidator();

                                    // Duplicate validator names keep the last definition. Unlike
                                    // formatters, validators are not given their definition.
                                    _Validators[child.Name] = validator;

                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(string.Format("ClientFDADevice->InitializeValidators: Exception occured {0}", ex));

                    }
                }
            }

        }

        #region read methods
        /// <summary>
        /// Client
        /// Reads the unit value set. This reads the unit value set for the given data item
        /// on the service level.
        /// The unit value set for a particular data item can be determined from the device configuration
        /// by invoking the GetDataItemTag(itemname).
        /// The GetDataItemTag retrieves the FDAVariableDefinition. The FDAVariableDefinition contains a collection
        /// of PropertyDefinitions. One of the PropertyDefinition have the name as 'Unit'.
        /// This property definition represents the unit value set for this variable definition. 
        /// The ReadUnitValueForDataItem will set the device level item to the unit value set.
        /// Gets Unit DataItem for the specified DataItem.
        /// </summary>   
        /// <param name="context">The context.</param>
        /// <param name="item">DataItem object whose Unit value to be read spcified by the element OldItem</param>
        /// <param name="value">ItemValueResult  containing a Unit name of OldItem</param>
        /// <param name="diagnosticInfo">DiagnosticInfo reundant param, required to maintain calling convention</param> 
        /// <returns>StatusCode to indicate read operation success or failure.</returns>
        public StatusCode ReadUnitValueForDataItem(OperationContext context, Data.Item item, out ItemValueResult value, out DiagnosticInfo diagnosticInfo)
        {
            Guard.ArgumentNotNull(item, "item");

            FDAVariableDefinition d = FDADeviceConfiguration.GetDataItemTag(item.Name);

            if (d != null)
            {
                if (d.ContainsElement("Unit"))
                {
                    PropertyDefinition pd = d.GetElement("Unit") as PropertyDefinition;
                    // The Unit property holds the name of another device item. That item is read
                    // to obtain the unit value.
                    return ReadUnitItem(context, new SOLRELIO.Data.Item(pd.Value), out value, out diagnosticInfo);
                }
            }

            value = null;
            diagnosticInfo = new DiagnosticInfo();
            // Items without a Unit property report Bad and return no value.
            return StatusCode.Bad;
        }

        /// <summary>
        /// Client
        /// Reads the unit value set and the corresponding Enumeration Item. This reads the unit value set for the given data item
        /// on the service level as an Enum Item.  In this case the EnumItem will contain the value,text for the
        /// related enumeration set.
        /// The unit value set for a particular data item can be determined from the device configuration
        /// by invoking the GetDataItemTag(itemname).
        /// The GetDataItemTag retrieves the FDAVariableDefinition. The FDAVariableDefinition contains a collection
        /// of PropertyDefinitions. One of the PropertyDefinition have the name as 'Unit'.
        /// This property definition represents the unit value set for this variable definition. 
        /// The ReadUnitValueForDataItem will set the device level item to the unit value set.
        /// Gets Unit DataItem for the specified DataItem.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="item">The item whose Unit value is to be read.</param>
        /// <returns></returns>
        public StatusCode ReadUnitEnumItemForDataItem(OperationContext context, SOLRELIO.Data.Item item, out EnumItem enumDataValue, out DiagnosticInfo diagnosticInfo)
        {
            Guard.ArgumentNotNull(item, "item");
            // Defensive coding.
            StatusCode status = StatusCode.Bad;
            enumDataValue = null;
            diagnosticInfo = null;

            SOLRELIO.Data.ItemValueResult value = null;
            // Getting information about the Variable being processed
            FDAVariableDefinition dataItemDefinition = FDADeviceConfiguration.GetDataItemTag(item.Name);

            // The unit value is read before the enum definition is resolved. The returned status
            // is that of this read, even when no enum item is matched.
            status = this.ReadUnitValueForDataItem(context, item, out value, out diagnosticInfo);

            if (dataItemDefinition != null)
            {
                if (dataItemDefinition.ContainsElement("Unit"))
                {
                    PropertyDefinition pd = dataItemDefinition.GetElement("Unit") as PropertyDefinition;
                    FDAVariableDefinition dataValueItem = FDADeviceConfiguration.GetDataItemTag(pd.Value);

                    if (dataValueItem != null)
                    {
                        if (dataValueItem.ContainsElement("Enum"))
                        {
                            PropertyDefinition pdEnum = dataValueItem.GetElement("Enum") as PropertyDefinition;
                            EnumVariableDefinition enumDef = FDADeviceConfiguration.GetDataItemTag(pdEnum.Value) as EnumVariableDefinition;

                            // A failed unit read gives no value, so no enum item is matched.
                            if (enumDef != null && value != null && value.Value != null)
                            {
                                ElementDefinition enumChild = null;
                                foreach (ElementDefinition child in enumDef.Children)
                                {
                                    if (child.Value.ToString() == value.Value.ToString())
                                    {
                                        enumChild = child;
                                        break;
                                    }
                                }

                                if (enumChild != null)
                                {
                                    enumDataValue = new EnumItem(enumChild.Name, enumChild.Value, enumChild.Label);
                                }
                            }
                        }
                    }
                }
            }
            return status;
            
        }

        
        /// <summary>
        /// Client
        /// Reads the unit value set. This reads the unit value set for the given data item
        /// on the service level.
        /// The unit value set for a particular data item can be determined from the device configuration.
        /// by invoking the GetDataItemTag(itemname).
        /// The GetDataItemTag retrieves the FDAVariableDefinition. The FDAVariableDefinition contains a collection
        /// of PropertyDefinitions. One of the PropertyDefinition have the name as 'Unit'.
        /// This property definition represents the unit value set for this variable definition. 
        /// The ReadUnitValueForDataItem will set the device level item to the unit value set.
        /// Reads item based on the Unit value set property assigned. The Item has to be passed in with an empty constructor.
        /// Gets Unit DataItem for the specified DataItem. 
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="item">The item to read.</param>
        /// <returns>status of the operation</returns>
        public StatusCode ReadUnitItem(OperationContext context, SOLRELIO.Data.Item item, out ItemValueResult value, out DiagnosticInfo diagnosticInfo)
        {
            Guard.ArgumentNotNull(item, "item");

            StatusCode rtnStatus = StatusCode.Bad; 

            FDAVariableDefinition dataItemDefinition = FDADeviceConfiguration.GetDataItemTag(item.Name);
            return this.Read(context, item, out value, out diagnosticInfo);
        }

        #endregion read methods

        #region write methods
        /// <summary>
        /// Write the specified toWrite.
        /// </summary>
        /// <param name="itemsToWrite">ItemValueCollection that contains the items to write.</param>
        /// <returns>Returns ItemResultCollection.</returns>
        public virtual StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out Data.ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode status = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ItemResultCollection();

            // The result arrays are sized to the request, so the data source is expected to fill
            // one slot per item.
            ItemResult[] results = new ItemResult[itemsToWrite.Count];
            DiagnosticInfo[] diagInfo = new DiagnosticInfo[itemsToWrite.Count];

            // Every write is forced to priority 1, whatever priority the caller set on the
            // context.
            context.Priority = 1;
            status = _DataSource.Write(context, itemsToWrite, ref results, ref diagInfo);

            foreach (var r in results)
                resultCollection.Add(r);

            // The local cache is updated only for items the device reported as written
            // successfully, using the value that was sent rather than a value read back.
            UpdateVariableCollection(itemsToWrite, resultCollection);

            foreach (var info in diagInfo)
            {
                diagnosticInfoCollection.Add(info);
            }

            return status;
        }

        /// <summary>
        /// Client Network Read against DDS.
        /// Reads the specified items.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The items to read.</param>
        /// <param name="valueResultCollection">The value result collection.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info collection.</param>
        /// <returns>StatusCode.</returns>
        public StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection valueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode status = StatusCode.Good;
            valueResultCollection = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            ItemValueResult[] values = new ItemValueResult[itemsToRead.Count];
            DiagnosticInfo[] diagInfo = new DiagnosticInfo[itemsToRead.Count];

            try
            {
                // If the data source throws, values stays an array of nulls. The caller then
                // receives an empty result collection with a bad status.
                status = _DataSource.Read(context, itemsToRead, out values, out diagInfo);
            }
            catch (Exception ex)
            {
                status = StatusCode.Bad;
                Log.Error(string.Format("ClientFDADevice->Read: Exception occured while read from datasource for item {0}, {1}", itemsToRead.ToString(), ex));
            }

            foreach (var result in values)
            {
                // Results without a name are neither cached nor returned, so the output can be
                // shorter than the request.
                if (result != null && !string.IsNullOrWhiteSpace(result.Name))
                {
                    IVariable dataVariable = GetOrCreateVariable(result.Name);
                    if (dataVariable != null)
                    {
                        dataVariable.UpdateValue(result);
                    }
                    valueResultCollection.Add(result);
                }
            }

            foreach (var info in diagInfo)
            {
                diagnosticInfoCollection.Add(info);
            }
            return status;
        }


        /// <summary>
        /// Helper method to read a specific item using the Item Name.
        /// </summary>
        /// <param name="FDAName">Item Name </param>
        /// <returns>Return the value for the item requested value</returns>
        public StatusCode Read(string FDAName, out object value)
        {
            Guard.StringNotNullOrEmpty(FDAName, "FDAName");

            DiagnosticInfoCollection dic;
            ItemValueResultCollection results;

            ItemCollection items = new ItemCollection();
            StatusCode rtnStatus = StatusCode.Bad;
            value = null;

            try
            {
                Item item = new SOLRELIO.Data.Item();
                item.Name = FDAName;
                items.Add(item);

                value = null;
                rtnStatus = Read(new OperationContext(), items, out results, out dic);

                // results[0] throws ArgumentOutOfRangeException when every result was dropped.
                // That case maps to BadOutOfRange below.
                if (StatusCode.IsGood(rtnStatus) && results != null && results[0] != null)
                    value = results[0].Value;

            }
            catch (ArgumentOutOfRangeException argEx)
            {
                rtnStatus = new StatusCode(StatusCodeId.BadOutOfRange);

                Log.Error(string.Format("ClientFDADevice->Read: ArgumentOutOfRangeException exception occured for item {0}, {1}", FDAName, argEx));
            }
            catch (Exception ex)
            {
                rtnStatus = StatusCode.Bad;
                Log.Error(string.Format("ClientFDADevice->Read: Exception occured for item {0}, {1}", FDAName, ex));
            }

            return rtnStatus;
        }


        /// <summary>
        /// Write the item synchocornously using its item name.
        /// </summary>
        /// <param name="FDAName">Item Name </param>
        /// <param name="value">The value thats being sent</param>
        /// <returns>Returns the </returns>
        public StatusCode Write(string FDAName, object value)
        {
            Guard.StringNotNullOrEmpty(FDAName, "FDAName");

            ItemValueCollection items = new ItemValueCollection();
            ItemResultCollection results;
            DiagnosticInfoCollection diagnosticCollection;

            StatusCode rtnStatus = StatusCode.Bad;

            ItemValue item = new SOLRELIO.Data.ItemValue();
            item.Name = FDAName;
            item.Value = value;
            items.Add(item);


            rtnStatus = Write(new OperationContext() { Priority = 1 }, items, out results, out diagnosticCollection);

            // A single-item write reports the item's own status rather than the overall call
            // status.
            if (results.Count > 0)
                rtnStatus = results[0].StatusCode;

            return rtnStatus;
        }
        #endregion write methods

        /// <summary>
        /// Disconnect the data source and close the client device properly.
        /// </summary>
        public void Disconnect()
        {
            if (_DataSource != null)
            {
                _DataSource.Disconnect();
            }

            ShutDown();
        }


        /// <summary>
        /// Closes the Client Device, cleanup the sources.
        /// </summary>
        public virtual void ShutDown()
        {
            // Variables are closed and disposed but stay usable as references until Clear. Later
            // GetOrCreateVariable calls recreate them.
            foreach (IVariable variable in _VariableCollection)
            {
                variable.Close();
                variable.Dispose();
            }
            _VariableCollection.Clear();

            if (_FeatureManager != null)
                _FeatureManager.Clear();
        }


        #region async apis
        /// <summary>
        /// Reads items from datasource asynchronously
        /// </summary>
        /// <param name="context">operation context</param>
        /// <param name="itemsToRead">items to read</param>
        /// <param name="deviceReadcallback"></param>
        /// <returns>IAsyncResult</returns>
        public IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback deviceReadcallback)
        {
            IAsyncResult result = _DataSource.ReadAsync(context, itemsToRead,
                (readResponse) =>
                {
                    // The cache is updated before the caller's callback, so the callback already
                    // sees the new values.
                    UpdateVariableCollection(readResponse.ResultCollection);
                    deviceReadcallback(readResponse);
                });

            return result;
        }

        public void UpdateVariableCollection(ItemValueResultCollection resultCollection)
        {
            foreach (var result in resultCollection)
            {
                if (result != null && !string.IsNullOrWhiteSpace(result.Name))
                {
                    IVariable dataVariable = GetOrCreateVariable(result.Name);
                    if (dataVariable != null)
                    {
                        dataVariable.UpdateValue(result);
                    }
                }
            }
        }


        /// <summary>
        /// Cancel all the async  requests.
        /// </summary>
        /// <param name="sessionID">The session ID.</param>
        public void CancelRequests(Guid sessionID)
        {
            _DataSource.CancelRequests(sessionID);
        }

        /// <summary>
        /// Writes the Asynchronously.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <param name="deviceWriteCallback">The device write callback.</param>
        /// <returns></returns>
        public IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite,
            DeviceWriteCallback deviceWriteCallback)
        {
            // Async writes are also forced to priority 1, which changes the caller's context
            // object.
            context.Priority = 1;

            IAsyncResult result =
                _DataSource.WriteAsync(context, itemsToWrite,
                                       (writeResponse) =>
                                       {
                                           UpdateVariableCollection(itemsToWrite, writeResponse.ResultCollection);
                                           deviceWriteCallback(writeResponse);
                                       });


            return result;
        }

        public void UpdateVariableCollection(ItemValueCollection itemsToWrite, ItemResultCollection results)
        {
            foreach (var result in results)
            {
                if (result != null && StatusCode.IsGood(result.StatusCode))
                {
                    VariableDefinition d = GetVariableDefinition(result.Name);
                    if (d != null)
                    {
                        IVariable dataVariable = GetOrCreateVariable(result.Name);
                        // The item must also be a configured variable and must have a non-null
                        // value to write. A null write is never cached.
                        if (dataVariable != null && itemsToWrite.Contains(result.Name) && itemsToWrite[result.Name].Value != null)
                        {
                            dataVariable.UpdateValue(itemsToWrite[result.Name].Value);
                            dataVariable.FireValueChanged();
                        }
                    }
                }
            }
        }

        #endregion async apis

        #region subscription apis

        /// <summary>
        /// Creates the subscription.
        /// </summary>
        /// <returns></returns>
        public IDeviceDataSubscription CreateSubscription()
        {
            return CreateSubscription(Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Creates an instance for IDeviceDataSubscription
        /// </summary>
        /// <param name="name">Subscription name</param>
        /// <returns>Returns new instance</returns>
        public IDeviceDataSubscription CreateSubscription(String name)
        {
            DeviceDataIntervalSubscription subscription = new DeviceDataIntervalSubscription(name, this);
            return subscription;
        }

        public IDeviceDataSubscription CreateSubscription(String name, Guid sessionID)
        {
            DeviceDataIntervalSubscription subscription = new DeviceDataIntervalSubscription(name, this, sessionID);
            return subscription;
        }

        /// <summary>
        /// Gets subscription id.
        /// A new one is created is required.
        /// </summary>
        /// <param name="name">Subscription Name.</param>
        /// <returns>Returns subscription id.</returns>
        public IDeviceDataSubscription GetOrCreateSubscription(string name)
        {
            lock (_SubscriptionLock)
            {
                // The check and the add happen under one lock, so concurrent callers with the same
                // name get a single instance.
                if (_SubscriptionCollection.Contains(name))
                {
                    return GetSubscription(name);
                }
                else
                {
                    IDeviceDataSubscription id = new SOLRELIO.Client.DeviceDataIntervalSubscription(name, this);
                    this.AddSubscription(id);
                    return id;
                }
            }//lock (_SubscriptionLock)

        }


        /// <summary>
        /// Adds the subscription.
        /// </summary>
        /// <param name="subscription">The subscription.</param>
        public void AddSubscription(IDeviceDataSubscription subscription)
        {
            lock (_SubscriptionLock)
            {
                // Duplicates are ignored, so adding the same subscription twice leaves one entry.
                if (!_SubscriptionCollection.Contains(subscription))
                {
                    _SubscriptionCollection.Add(subscription);
                }
            } //lock (_SubscriptionLock) 
        }

        /// <summary>
        /// Gets the subscription.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public IDeviceDataSubscription GetSubscription(string name)
        {
            // This lookup takes no lock. GetOrCreateSubscription calls it while already holding
            // _SubscriptionLock.
            if (_SubscriptionCollection.Contains(name))
                return _SubscriptionCollection[name];

            return null;
        }

        public void RemoveSubscription(IDeviceDataSubscription subscription)
        {
            lock (_SubscriptionLock)
            {
                try
                {
                    if (_SubscriptionCollection != null && _SubscriptionCollection.Contains(subscription))
                    {
                        _SubscriptionCollection.Remove(subscription);
                    }
                    // Unsubscribe runs even when the subscription was not in the collection. Any
                    // exception is logged and swallowed.
                    subscription.Unsubscribe();

                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("ClientFDADevice->RemoveSubscription: Exception occured, {0}", ex));

                }
            }//lock (_SubscriptionLock)
        }

        public void RemoveSubscription(string subscriptionId)
        {
            IDeviceDataSubscription sub = GetSubscription(subscriptionId);
            if (sub != null)
            {
                RemoveSubscription(sub);
            }
        }

        /// <summary>
        /// Pausing only unsubscribes. The subscription stays in the collection so that
        /// ResumeAllSubscription can subscribe it again.
        /// </summary>
        public void PauseSubscription(IDeviceDataSubscription subscription)
        {
            subscription.Unsubscribe();
        }

        public void PauseSubscription(string subscriptionId)
        {
            IDeviceDataSubscription sub = GetSubscription(subscriptionId);
            if (sub != null)
            {
                sub.Unsubscribe();
            }
        }

        public void RemoveAllSubscription()
        {
            // This locks the collection object itself, not _SubscriptionLock. RemoveSubscription
            // then takes _SubscriptionLock for each item, and the copy from GetSubscriptions
            // avoids modifying the collection during enumeration.
            lock (_SubscriptionCollection)
            {
                DeviceDataSubscriptionCollection subs = GetSubscriptions();
                foreach (IDeviceDataSubscription subscription in subs)
                {
                    RemoveSubscription(subscription);
                }
            }
        }

        public void PauseAllSubscription()
        {
            lock (_SubscriptionLock)
            {
                foreach (IDeviceDataSubscription subscription in _SubscriptionCollection)
                {
                    subscription.Unsubscribe();
                }
            }
        }

        public void ResumeAllSubscription()
        {

            lock (_SubscriptionLock)
            {
                foreach (IDeviceDataSubscription subscription in _SubscriptionCollection)
                {
                    subscription.Subscribe();
                }
            }
        }

        private DeviceDataSubscriptionCollection GetSubscriptions()
        {
            DeviceDataSubscriptionCollection subscriptions = new DeviceDataSubscriptionCollection();
            lock (_SubscriptionLock)
            {
                foreach (IDeviceDataSubscription subs in _SubscriptionCollection)
                {
                    subscriptions.Add(subs);
                }
            }
            return subscriptions;
        }


        private void SubscriptionThread()
        {
            // Setting the flag first releases InitializeSubscriptionThread before the first poll
            // runs.
            _SubscriptionStarted = true;
            Log.Debug("ClientFDADevice worker thread entry");

            while (!_Isstopped)
            {
                try
                {
                    // The loop iterates over a copy taken under _SubscriptionLock. Subscriptions
                    // can then be added or removed while Execute runs without invalidating the
                    // enumeration.
                    DeviceDataSubscriptionCollection subscriptions = GetSubscriptions();
                    foreach (IDeviceDataSubscription subscription in subscriptions)
                    {
                        // A subscription flagged isUpdateOnce is polled only until its UpdatedOnce
                        // is set. Every other subscription is polled whenever it is active and its
                        // interval has expired.
                        if (!subscription.isUpdateOnce || (subscription.isUpdateOnce && !subscription.UpdatedOnce))
                        {
                            try
                            {
                                if (subscription.IsActive &&
                                    subscription.IsExpired && !_Isstopped)
                                {
                                    subscription.Execute();
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error(string.Format("ClientFDADevice->SubscriptionThread: Exception occured 1, {0}", ex));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("ClientFDADevice->SubscriptionThread: Exception occured 2, {0}", ex));
                }
                finally
                {
                    // The sleep sits in finally so that a failing pass still waits 200 ms. That
                    // bounds the poll rate at roughly five passes per second.
                    Thread.Sleep(200);
                }
            }

            Log.Debug("ClientFDADevice worker thread exit");
        }


        #endregion subscription apis

        #region IClientFDADevice Members

        public IValueFormatter GetFormatter(string name)
        {
            if (_Formatters == null)
                return null;
            else if (_Formatters.ContainsKey(name))
                return _Formatters[name];
            else
                return _Formatters["Generic"];
        }

        #endregion

        public IValidator GetValidator(string name)
        {
            // Unlike GetFormatter, an unknown validator name yields null with no fallback.
            if (_Validators != null && _Validators.ContainsKey(name))
                return _Validators[name];
            else
                return null;

        }

        #region variable methods

        public IVariable GetOrCreateVariable(string name)
        {
            if (this.HasVariable(name))
                return GetVariable(name);

            IVariable v = new Variable(name, this);
            v.Initialize();
            AddVariable(v);
            return v;
        }

        public void AddVariable(Data.IVariable variable)
        {
            if (!HasVariable(variable.Name) && _VariableCollection != null)
            {
                _VariableCollection.Add(variable);
            }
        }


        public Data.IVariable GetVariable(string name)
        {

            if ((_VariableCollection != null) &&
                _VariableCollection.Contains(name))
            {
                return _VariableCollection[name];
            }
            return null;
        }

        public bool HasVariable(string name)
        {
            if ((_VariableCollection != null) &&
                _VariableCollection.Contains(name))
            {
                return true;
            }
            return false;
        }

        #endregion variable methods

        #region Runtime operations

        /// <summary>
        /// Prepareds to close.
        /// </summary>
        /// <returns></returns>
        public virtual bool PrepareToClose()
        {

            return true;
        }

        public virtual void Close()
        { }
        /// <summary>
        /// Prints this instance.
        /// </summary>
        public virtual void Print()
        {

        }

        /// <summary>
        /// Launches and notifiying Vendor to Launch a usecase
        /// </summary>
        /// <returns></returns>
        public virtual bool LaunchUseCase(string useCaseName)
        {
            return true;
        }

        /// <summary>
        /// Launches and notifiying Vendor to Launch a usecase based on the menu definition
        /// </summary>
        /// <returns></returns>
        public virtual void LaunchUseCase(MenuItemDefinition menuDefinition)
        { }
        #endregion Runtime operations
        public List<IOBuffer> GetChannelTrafficData(int position, int count)
        {
            if (_DataSource != null)
            {
                return _DataSource.GetChannelTrafficData(position, count);
            }
            return null;
        }

        public List<IOBuffer> GetChannelTrafficData(long startTicks, long endTicks)
        {
            if (_DataSource != null)
            {
                return _DataSource.GetChannelTrafficData(startTicks, endTicks);
            }
            return null;
        }

        #region IDevice Members

        public INetworkService ConnectionService { get; set; }

        #endregion

        #region widget management

        /// <summary>
        /// Gets the widget collection container
        /// </summary>
        public DeviceWidgetCollection WidgetCollection { get; private set; }

        /// <summary>
        /// Gets a specific widget instance from the internal widget container
        /// </summary>
        /// <param name="name">Widget Name</param>
        /// <returns>Returns a specific widget name</returns>
        public IWidgetController GetWidget(string name)
        {
            IWidgetController retval = null;

            if (WidgetCollection.Contains(name))
                retval = WidgetCollection[name];

            return retval;
        }

        /// <summary>
        /// Adds the specified widget to an internal container
        /// </summary>
        /// <param name="widget"></param>
        public void AddWidget(IWidgetController widget)
        {
            // Widgets are keyed by name, and a second widget with an existing name is ignored.
            if (widget != null && !WidgetCollection.Contains(widget.Name))
                WidgetCollection.Add(widget);
        }

        /// <summary>
        /// Removes the specified widget from the internal container
        /// </summary>
        /// <param name="widget"></param>
        public void RemoveWidget(IWidgetController widget)
        {
            if (widget != null && WidgetCollection.Contains(widget.Name))
                WidgetCollection.Remove(widget.Name);
        }

        /// <summary>
        /// Removes the specified widget from the internal container
        /// </summary>
        /// <param name="widgetName">Widget Name</param>
        public void RemoveWidget(string widgetName)
        {
            if (!string.IsNullOrEmpty(widgetName) && WidgetCollection.Contains(widgetName))
            {
                // The widget is looked up but not disposed, and only the reference is dropped.
                IWidgetController widget = this.GetWidget(widgetName);
                WidgetCollection.Remove(widgetName);
            }
        }


        /// <summary>
        /// Checks against the Condition Manager to see if the Condition is true: Used by the Command Widget
        /// </summary>
        /// <param name="name">Condition to check</param>
        /// <returns>Returns whether the specified condition Name is returning true from Condition Manager</returns>
        public virtual bool IsConditionValid(string name)
        {
            if (this.ConditionManager == null)
            {
                // A missing ConditionManager is logged, and every condition then evaluates to
                // false.
                Log.Error("ConditionManager is NULL and IsConditionValid called for Name : " + name);
                return false;
            }

            return this.ConditionManager.IsConditionValid(name);
        }

        public virtual int UserLevel
        { get; set; }

        #endregion

        public virtual bool IsObserver()
        {
            return false;
        }
        #region Dispose
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Ends the polling thread and the worker loop, as Stop does.
                _Isstopped = true;
                if (_SubscriptionCollection != null)
                {
                    _SubscriptionCollection.Dispose();
                    _SubscriptionCollection = null;
                }

                if (WidgetCollection != null)
                {
                    WidgetCollection.Dispose();
                    WidgetCollection = null;
                }

                if (_VariableChangeNotifyWorker != null)
                {
                    // CancelAsync only requests cancellation. The DoWork loop checks _Isstopped,
                    // not CancellationPending; it was set above.
                    _VariableChangeNotifyWorker.CancelAsync();
                    _VariableChangeNotifyWorker.DoWork -= new DoWorkEventHandler(_VariableChangeNotifyWorker_DoWork);
                    _VariableChangeNotifyWorker.ProgressChanged -= new ProgressChangedEventHandler(_VariableChangeNotifyWorker_ProgressChanged);
                    _VariableChangeNotifyWorker.Dispose();
                    _VariableChangeNotifyWorker = null;
                }


                if (_Deviceconfiguration != null)
                {
                    _Deviceconfiguration.Dispose();
                    _Deviceconfiguration = null;
                }

                if (this.ConditionManager != null)
                {
                    this.ConditionManager.Dispose();
                    this.ConditionManager = null;
                }

                if (this._Formatters != null)
                {
                    IEnumerator enumerator = _Formatters.Values.GetEnumerator() as IEnumerator;
                    if (enumerator != null)
                    {
                        while (enumerator.MoveNext())
                        {
                            IValueFormatter formatter = enumerator.Current as IValueFormatter;
                            if (formatter != null)
                            {
                                formatter.Dispose();

                                formatter = null;
                            }
                        }
                    }
                    _Formatters.Clear();
                    _Formatters = null;
                }

                if (this._Validators != null)
                {
                    // Validators are cleared without being disposed, unlike formatters.
                    _Validators.Clear();
                    _Validators = null;
                }

                if (_VariableCollection != null)
                {
                    _VariableCollection.Dispose();
                    _VariableCollection = null;
                }

                if (this._PublishChangeNotificationQueue != null)
                {
                    IEnumerator enumerator = _PublishChangeNotificationQueue.GetEnumerator() as IEnumerator;
                    if (enumerator != null)
                    {
                        while (enumerator.MoveNext())
                        {
                            IVariable variable = enumerator.Current as IVariable;
                            if (variable != null)
                            {
                                variable.Dispose();

                                variable = null;
                            }
                        }
                    }
                    _PublishChangeNotificationQueue.Clear();
                    _PublishChangeNotificationQueue = null;
                }

                if (_FeatureManager != null)
                {
                    _FeatureManager.Dispose();
                    _FeatureManager = null;
                }

                // Registered controls are disposed here, so the device owns every control passed
                // to RegisterControlWithRule.
                DisposeControlsInMultiDictionary(_EnableIfdictionary);
                _EnableIfdictionary = null;
                DisposeControlsInMultiDictionary(_VisibleIfdictionary);
                _VisibleIfdictionary = null;
                DisposeControlsInMultiDictionary(_IncludeIfdictionary);
                _IncludeIfdictionary = null;
            }//disposable
            this.ControlFactory = null;
            base.Dispose(disposable);
        }

        private void DisposeControlsInMultiDictionary(MultiDictionary<string, IControl> controlDictionary)
        {  
            if (controlDictionary == null)
                return;

            foreach (KeyValuePair<string, System.Collections.Generic.ICollection<IControl>> entry in controlDictionary)
            {
                System.Collections.Generic.ICollection<IControl> controls = entry.Value;
                foreach (IControl currentControl in controls)
                {
                    if (currentControl != null)
                    {
                        currentControl.Dispose();
                    }
                }
            }

            controlDictionary.Clear();
        }

        void IDisposable.Dispose()
        {
            Dispose();
        }
        #endregion
        #region Context Helper Methods:InterimFix
        /// <summary>
        /// Gets the label for item.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <returns></returns>
        public string GetLabelForItem(string itemName)
        {
            // The item name itself is returned when no definition exists.
            string label = itemName;
            SOLRELIO.Common.VariableDefinition def = this.GetVariableDefinition(itemName);

            if (def != null)
            {
                label = ResourceProvider.GetString(def.Label);
            }

            return label;

        }
        #endregion

    }
}
