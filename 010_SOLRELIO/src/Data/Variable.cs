using System;
using System.Collections.ObjectModel;
using SOLRELIO.Client;
using SOLRELIO.Common;
using DPI.Util;

namespace SOLRELIO.Data
{
    /// <summary>
    /// The device's cached value of one item, with a change notification for its listeners.
    /// </summary>
    public interface IVariable : IDisposable
    {
        string Name { get; }

        object Value { get; }

        StatusCode StatusCode { get; }

        DateTime Timestamp { get; }

        /// <summary>
        /// Raised by FireValueChanged.
        /// </summary>
        event EventHandler ValueChanged;

        void Initialize();

        /// <summary>
        /// Stores a value (a written one) without notifying.
        /// </summary>
        void UpdateValue(object value);

        /// <summary>
        /// Stores a read result; a changed value is queued for notification.
        /// </summary>
        void UpdateValue(ItemValueResult result);

        void FireValueChanged();

        void Close();
    }

    /// <summary>
    /// A device variable. A read that changes the value queues the variable on its device's
    /// PublishChangeNotificationQueue, whose worker then calls FireValueChanged.
    /// </summary>
    public class Variable : IVariable
    {
        private readonly object _Lock = new object();
        private ClientFDADevice _Device;
        private object _Value;
        private StatusCode _StatusCode = StatusCode.Good;
        private DateTime _Timestamp;
        private bool _Closed;

        public event EventHandler ValueChanged;

        public Variable(string name, ClientFDADevice device)
        {
            Guard.StringNotNullOrEmpty(name, "name");
            Name = name;
            _Device = device;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The configured definition of the variable (null when the device has none).
        /// </summary>
        public VariableDefinition Definition { get; private set; }

        public object Value
        {
            get { lock (_Lock) { return _Value; } }
        }

        public StatusCode StatusCode
        {
            get { lock (_Lock) { return _StatusCode; } }
        }

        public DateTime Timestamp
        {
            get { lock (_Lock) { return _Timestamp; } }
        }

        public void Initialize()
        {
            _Closed = false;
            if (_Device != null)
                Definition = _Device.GetVariableDefinition(Name);
        }

        public void UpdateValue(object value)
        {
            lock (_Lock)
            {
                _Value = value;
                _StatusCode = StatusCode.Good;
                _Timestamp = DateTime.Now;
            }
        }

        public void UpdateValue(ItemValueResult result)
        {
            if (result == null)
                return;

            bool changed;
            lock (_Lock)
            {
                changed = !Equals(_Value, result.Value) || !Equals(_StatusCode, result.StatusCode);
                _Value = result.Value;
                _StatusCode = result.StatusCode;
                _Timestamp = result.TimestampSpecified ? result.Timestamp : DateTime.Now;
            }

            ClientFDADevice device = _Device;
            if (changed && !_Closed && device != null && device.PublishChangeNotificationQueue != null)
                device.PublishChangeNotificationQueue.Enqueue(this);
        }

        public void FireValueChanged()
        {
            EventHandler handler = ValueChanged;
            if (handler != null && !_Closed)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops the notifications.
        /// </summary>
        public void Close()
        {
            _Closed = true;
        }

        public void Dispose()
        {
            _Closed = true;
            ValueChanged = null;
            _Device = null;
        }
    }

    /// <summary>
    /// Variables keyed by name.
    /// </summary>
    public class VariableCollection : KeyedCollection<string, IVariable>, IDisposable
    {
        protected override string GetKeyForItem(IVariable item)
        {
            return item.Name;
        }

        public void Dispose()
        {
            foreach (IVariable variable in this)
            {
                if (variable != null)
                    variable.Dispose();
            }
            Clear();
        }
    }
}
