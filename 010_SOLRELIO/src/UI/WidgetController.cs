using System;
using System.Collections.Generic;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;
using DPI;
using DPI.Localization;
using DPI.Util;

namespace SOLRELIO.UI
{
    /// <summary>
    /// A mediator of a widget: page logic told about subscription updates and user edits.
    /// </summary>
    public interface IWidgetMediator
    {
        void Initialize();

        void AfterSubscribe(object sender, SubscriptionEvent eventArgs);

        void UserValueChanged(object sender, DataItemEventArgs eventArgs);
    }

    /// <summary>
    /// Mediators of a widget by name.
    /// </summary>
    public class MediatorCollection : Dictionary<string, IWidgetMediator>
    {
    }

    /// <summary>
    /// Base widget controller: keeps the widget's data items (read through one device
    /// subscription named after the widget), its controls, mediators and operations.
    /// </summary>
    public class WidgetController : IWidgetController
    {
        protected IDevice _Device;

        /// <summary>
        /// Guards the item collection, the control map and the operation map; mediators are read
        /// without it.
        /// </summary>
        private readonly object _Lock = new object();
        private readonly DynamicItemCollection _BindableItemCollection = new DynamicItemCollection();
        private readonly MediatorCollection _MediatorCollection = new MediatorCollection();
        private readonly Dictionary<string, object> _Operations = new Dictionary<string, object>();
        private readonly Dictionary<string, IControl> _Controls = new Dictionary<string, IControl>();
        private readonly WidgetAsyncIO _AsyncIO;
        private IDeviceDataSubscription _Subscription;
        private string _Name;

        public WidgetController(IDevice device)
        {
            Guard.ArgumentNotNull(device, "device");
            _Device = device;
            // AsyncIO shares the live item collection, so items created after this point are
            // written too.
            _AsyncIO = new WidgetAsyncIO(device, _BindableItemCollection);
        }

        #region Properties

        /// <summary>
        /// The widget's name: as set, else the definition's name.
        /// </summary>
        public string Name
        {
            // Null when neither a name was set nor a definition with a name exists.
            get { return _Name ?? (Definition != null ? Definition.Name : null); }
            set { _Name = value; }
        }

        public IDevice Device
        {
            get { return _Device; }
        }

        public WidgetDefinition Definition { get; set; }

        public IResourceProvider ResourceProvider
        {
            get { return _Device != null ? _Device.ResourceProvider : null; }
        }

        public IWidget Widget { get; set; }

        public WidgetAsyncIO AsyncIO
        {
            get { return _AsyncIO; }
        }

        public DynamicItemCollection BindableItemCollection
        {
            get { return _BindableItemCollection; }
        }

        public MediatorCollection MediatorCollection
        {
            get { return _MediatorCollection; }
        }

        #endregion

        #region Lifetime

        /// <summary>
        /// Creates the mediators the definition names (its &lt;mediators&gt;, each built by type
        /// table name with (name, controller, definition), once the widget is set), starts the
        /// widget's subscription (items created so far and later are read) and initialises the
        /// mediators.
        /// </summary>
        public virtual void Initialize()
        {
            // Definition must be set before Initialize. Mediator creation is not guarded, so a
            // failure here stops Initialize before the subscription starts. A repeated name
            // replaces the earlier mediator.
            IConfigurationElement mediators = Definition.GetElement("mediators");
            if (mediators != null)
            {
                foreach (IConfigurationElement mediator in mediators.Children)
                    _MediatorCollection[mediator.Name] = (IWidgetMediator)Activator.CreateInstance(ResolveType(mediator.Name), mediator.Name, this, Definition);
            }

            ClientFDADevice device = _Device as ClientFDADevice;
            // Only a ClientFDADevice offers subscriptions; with any other device the items never
            // receive device values. The subscription is made once, even if Initialize runs again.
            if (_Subscription == null && device != null)
            {
                // Without a name, a new GUID gives the subscription a name no other widget uses.
                _Subscription = device.GetOrCreateSubscription(Name ?? Guid.NewGuid().ToString());
                // The handler is attached before Subscribe, so the first update is not missed.
                _Subscription.SubscriptionUpdated += OnSubscriptionUpdated;
                lock (_Lock)
                {
                    // Items created before Initialize are added here; later ones are added by
                    // GetOrCreateBindableDataItem.
                    foreach (DataItem item in _BindableItemCollection)
                        _Subscription.AddItem(item.Name);
                }
                _Subscription.Subscribe();
            }

            // A failing mediator is logged and the others are still initialised.
            foreach (IWidgetMediator mediator in _MediatorCollection.Values)
            {
                try
                {
                    mediator.Initialize();
                }
                catch (Exception ex)
                {
                    Log.Error("WidgetController->Initialize: mediator failed in " + Name, ex);
                }
            }
        }

        /// <summary>
        /// Called after each subscription update, once the items have taken the values read.
        /// </summary>
        public virtual void OnSubscribe(SubscriptionEvent eventArgs)
        {
        }

        private void OnSubscriptionUpdated(object sender, SubscriptionEvent eventArgs)
        {
            // Updates without a response carry no values and are ignored, including by OnSubscribe
            // and the mediators.
            if (eventArgs == null || eventArgs.Response == null)
                return;

            foreach (ItemValueResult result in eventArgs.Response.ResultCollection)
            {
                // Results for names this widget has no item for are skipped.
                DataItem item = result == null ? null : GetItem(result.Name);
                if (item != null)
                    item.SetDeviceValue(result);
            }

            // Order matters: items take their new values first, so OnSubscribe and then the
            // mediators all see the values just read.
            OnSubscribe(eventArgs);

            foreach (IWidgetMediator mediator in _MediatorCollection.Values)
            {
                try
                {
                    mediator.AfterSubscribe(this, eventArgs);
                }
                catch (Exception ex)
                {
                    Log.Error("WidgetController->OnSubscriptionUpdated: mediator failed in " + Name, ex);
                }
            }
        }

        private void OnUserValueChanged(object sender, DataItemEventArgs eventArgs)
        {
            // Each mediator is told; the sender is the item that changed. One mediator's exception
            // does not stop the rest.
            foreach (IWidgetMediator mediator in _MediatorCollection.Values)
            {
                try
                {
                    mediator.UserValueChanged(sender, eventArgs);
                }
                catch (Exception ex)
                {
                    Log.Error("WidgetController->OnUserValueChanged: mediator failed in " + Name, ex);
                }
            }
        }

        #endregion

        #region Items

        public DataItem GetItem(string name)
        {
            lock (_Lock)
            {
                // A null name returns null.
                return (name != null && _BindableItemCollection.Contains(name)) ? _BindableItemCollection[name] : null;
            }
        }

        /// <summary>
        /// The item of that name; created from the device's variable definition (and added to the
        /// subscription) on first use; null when the device has no such variable.
        /// </summary>
        public DataItem GetOrCreateBindableDataItem(string name)
        {
            // Blank names never create an item or touch the subscription.
            if (string.IsNullOrWhiteSpace(name))
                return null;

            DataItem item = GetItem(name);
            if (item != null)
                return item;

            ClientFDADevice device = _Device as ClientFDADevice;
            // The item is created outside the lock, so two threads may both build one for the same
            // name; the check below keeps only one.
            item = device == null ? null : device.CreateBindableDataItem(name);
            if (item == null)
                return null;

            lock (_Lock)
            {
                if (_BindableItemCollection.Contains(name))
                {
                    // Another thread stored this name first: this copy is disposed and the stored
                    // item is returned, so every caller gets the same instance.
                    item.Dispose();
                    return _BindableItemCollection[name];
                }
                _BindableItemCollection.Add(item);
            }
            // The handler is attached, and the subscription extended, only for the item actually
            // stored.
            item.UserValueChanged += OnUserValueChanged;
            // Before Initialize there is no subscription yet; Initialize adds this item then.
            if (_Subscription != null)
                _Subscription.AddItem(name);
            return item;
        }

        public object GetValue(string name)
        {
            DataItem item = GetItem(name);
            return item != null ? item.Value : null;
        }

        public void SetValue(string name, object value)
        {
            DataItem item = GetOrCreateBindableDataItem(name);
            if (item != null)
                item.SetValue(value);
        }

        public void SetUserValue(string name, object value)
        {
            DataItem item = GetOrCreateBindableDataItem(name);
            if (item != null)
                item.SetUserValue(value);
        }

        public void ClearHotItem(string name)
        {
            DataItem item = GetItem(name);
            if (item != null)
                item.ClearHot();
        }

        public void ClearHotItems(ItemResultCollection results)
        {
            if (results == null)
                return;
            foreach (ItemResult result in results)
            {
                // Only good results clear the hot state; failed items stay hot and are sent again
                // by the next WriteHotItemsAsync.
                if (result != null && StatusCode.IsGood(result.StatusCode))
                    ClearHotItem(result.Name);
            }
        }

        public void ShowItem(string name)
        {
            ShowControl(GetControl(name));
        }

        public void HideItem(string name)
        {
            HideControl(GetControl(name));
        }

        public void EnableItem(string name)
        {
            // Sets both the data item and the control; either may be missing and is then skipped.
            DataItem item = GetItem(name);
            if (item != null)
                item.Enabled = true;
            EnableControl(GetControl(name));
        }

        public void DisableItem(string name)
        {
            DataItem item = GetItem(name);
            if (item != null)
                item.Enabled = false;
            DisableControl(GetControl(name));
        }

        #endregion

        #region Controls

        /// <summary>
        /// Makes a control of the widget findable by its definition's name.
        /// </summary>
        public void RegisterControl(IControl control)
        {
            // Controls without a definition name are never registered. A second control with the
            // same name replaces the first.
            if (control != null && control.Definition != null && !string.IsNullOrEmpty(control.Definition.Name))
            {
                lock (_Lock)
                {
                    _Controls[control.Definition.Name] = control;
                }
            }
        }

        public void UnregisterControl(IControl control)
        {
            if (control != null && control.Definition != null && control.Definition.Name != null)
            {
                lock (_Lock)
                {
                    IControl registered;
                    // Removes the entry only if it is this very control, so unregistering a
                    // replaced control does not drop its successor.
                    if (_Controls.TryGetValue(control.Definition.Name, out registered) && registered == control)
                        _Controls.Remove(control.Definition.Name);
                }
            }
        }

        public IControl GetControl(string name)
        {
            IControl control = null;
            if (name != null)
            {
                lock (_Lock)
                {
                    _Controls.TryGetValue(name, out control);
                }
            }
            return control;
        }

        public void EnableControl(IControl control)
        {
            if (control != null)
                control.Enabled = true;
        }

        public void DisableControl(IControl control)
        {
            if (control != null)
                control.Enabled = false;
        }

        public void ShowControl(IControl control)
        {
            if (control != null)
                control.Visible = true;
        }

        public void HideControl(IControl control)
        {
            if (control != null)
                control.Visible = false;
        }

        /// <summary>
        /// Shows a help text for the focused control; widgets with a help area override this.
        /// </summary>
        public virtual void ShowControlHelp(string text)
        {
        }

        /// <summary>
        /// Shows the label of the focused control; widgets with a label area override this.
        /// </summary>
        public virtual void ShowControlLabel(string text)
        {
        }

        #endregion

        #region Operations

        /// <summary>
        /// Never creates; returns null for an operation not yet made by GetOrCreateOperation.
        /// </summary>
        public object GetOperation(string name)
        {
            object operation = null;
            if (name != null)
            {
                lock (_Lock)
                {
                    _Operations.TryGetValue(name, out operation);
                }
            }
            return operation;
        }

        /// <summary>
        /// The operation of that name, created on first use through its (IWidgetController)
        /// constructor; the type is the typeSection entry of that name in the UI or FDA
        /// configuration, else a type name.
        /// </summary>
        public object GetOrCreateOperation(string name)
        {
            object operation = GetOperation(name);
            if (operation != null)
                return operation;

            Type type = ResolveType(name);
            if (type == null)
            {
                Log.Error("WidgetController->GetOrCreateOperation: unknown operation " + name);
                return null;
            }

            try
            {
                // The constructor is found by its IWidgetController parameter. Reflection wraps
                // constructor exceptions, so the inner exception is logged when there is one.
                operation = Activator.CreateInstance(type, (IWidgetController)this);
            }
            catch (Exception ex)
            {
                Log.Error("WidgetController->GetOrCreateOperation: cannot create " + name, ex.InnerException ?? ex);
                return null;
            }

            lock (_Lock)
            {
                object existing;
                // Creation ran outside the lock. If another thread stored this name first, its
                // instance is returned, so every caller gets the same one.
                if (_Operations.TryGetValue(name, out existing))
                    return existing;
                _Operations[name] = operation;
            }
            return operation;
        }

        private Type ResolveType(string name)
        {
            // Search order: the device configuration, then the FDA configuration, then the name as
            // a type name through TypeLoader.
            Configuration.Configuration[] configurations = { _Device.DeviceConfiguration, _Device.FDADeviceConfiguration };
            foreach (Configuration.Configuration configuration in configurations)
            {
                if (configuration != null && configuration.HasSection("typeSection"))
                {
                    Type type = configuration.GetConfigElementType(name);
                    if (type != null)
                        return type;
                }
            }
            return TypeLoader.LoadType(name);
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Called without disposing, there is nothing to release.
            if (!disposing)
                return;

            if (_Subscription != null)
            {
                // The handler is detached before the subscription is removed, so no update reaches
                // items that are about to be disposed.
                _Subscription.SubscriptionUpdated -= OnSubscriptionUpdated;
                ClientFDADevice device = _Device as ClientFDADevice;
                if (device != null)
                    device.RemoveSubscription(_Subscription);
                _Subscription = null;
            }

            lock (_Lock)
            {
                // Each item's handler is detached before the collection is disposed.
                foreach (DataItem item in _BindableItemCollection)
                    item.UserValueChanged -= OnUserValueChanged;
                _BindableItemCollection.Dispose();

                foreach (object operation in _Operations.Values)
                {
                    // Operations and mediators are disposed only if they implement IDisposable;
                    // all maps are emptied in the end.
                    IDisposable disposable = operation as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
                _Operations.Clear();

                foreach (IWidgetMediator mediator in _MediatorCollection.Values)
                {
                    IDisposable disposable = mediator as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
                _MediatorCollection.Clear();
                _Controls.Clear();
            }
        }

        #endregion
    }
}
