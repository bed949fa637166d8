using System;
using System.ComponentModel;
using System.Globalization;
using SOLRELIO.Common;
using SOLRELIO.Network;
using DPI;
using DPI.Localization;
using DPI.Util;

namespace SOLRELIO.Data
{
    /// <summary>
    /// A device variable as a widget binds it: the value shown/edited (Value, the user value), the
    /// last value read from the device, and the hot flag of an edit not yet written. Built by type
    /// name from the variable definition's TypeOf with (dataItemDefinition, device, stringProvider).
    /// </summary>
    public class DataItem : IDataItem
    {
        protected IDevice _Device;
        protected IResourceProvider _ResourceProvider;
        protected object _UserValue;
        protected object _DeviceValue;

        private VariableDefinition _Definition;
        private object _OldValue;
        private bool _IsHot;
        private bool _Checked;
        private bool _Enabled = true;
        private StatusCode _StatusCode;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the user value is set through SetUserValue.
        /// </summary>
        public event EventHandler<DataItemEventArgs> UserValueChanged;

        public DataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
        {
            Guard.ArgumentNotNull(dataItemDefinition, "dataItemDefinition");
            _Definition = dataItemDefinition;
            _Device = device;
            _ResourceProvider = stringProvider;
        }

        #region Properties

        public VariableDefinition Definition
        {
            get { return _Definition; }
        }

        public string Name
        {
            get { return _Definition == null ? null : _Definition.Name; }
        }

        /// <summary>
        /// The localized label of the definition (its key when no provider is present).
        /// </summary>
        public string Label
        {
            get
            {
                if (_Definition == null || string.IsNullOrEmpty(_Definition.Label))
                    return Name;
                return _ResourceProvider != null ? _ResourceProvider.GetString(_Definition.Label) : _Definition.Label;
            }
        }

        /// <summary>
        /// The current (user) value: the device value unless the user has edited it.
        /// </summary>
        public object Value
        {
            get { return _UserValue; }
            set
            {
                _UserValue = value;
                OnPropertyChanged("Value");
                OnPropertyChanged("Text");
            }
        }

        public object OldValue
        {
            get { return _OldValue; }
            set { _OldValue = value; }
        }

        /// <summary>
        /// The last value read from (or written to) the device.
        /// </summary>
        public object DeviceValue
        {
            get { return _DeviceValue; }
        }

        /// <summary>
        /// Status of the last device read.
        /// </summary>
        public StatusCode StatusCode
        {
            get { return _StatusCode; }
            protected set { _StatusCode = value; }
        }

        /// <summary>
        /// The value formatted for display.
        /// </summary>
        public string Text
        {
            get { return GetFormatedText(); }
        }

        /// <summary>
        /// True while the user's edit has not been written; device reads then leave Value alone.
        /// </summary>
        public bool IsHot
        {
            get { return _IsHot; }
            set
            {
                if (_IsHot != value)
                {
                    _IsHot = value;
                    OnPropertyChanged("IsHot");
                }
            }
        }

        public bool Checked
        {
            get { return _Checked; }
            set
            {
                if (_Checked != value)
                {
                    _Checked = value;
                    OnPropertyChanged("Checked");
                }
            }
        }

        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                if (_Enabled != value)
                {
                    _Enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        #endregion

        #region Value handling

        /// <summary>
        /// Sets the value without marking the item hot.
        /// </summary>
        public virtual void SetValue(object value)
        {
            OldValue = _UserValue;
            _UserValue = value;
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
        }

        /// <summary>
        /// Sets the value as a user edit: the item becomes hot until written or cleared.
        /// </summary>
        public virtual void SetUserValue(object value)
        {
            OldValue = _UserValue;
            _UserValue = value;
            IsHot = true;
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
            OnUserValueChanged();
        }

        /// <summary>
        /// Takes a value read from the device unless the item is hot.
        /// </summary>
        public virtual void SetDeviceValue(ItemValueResult itemValueResult)
        {
            Guard.ArgumentNotNull(itemValueResult, "itemValueResult");
            if (IsHot)
                return;
            ForceSetDeviceValue(itemValueResult);
        }

        /// <summary>
        /// Takes a value read from the device whatever the hot state. A failed read (or one
        /// without a value) keeps the current value.
        /// </summary>
        public virtual void ForceSetDeviceValue(ItemValueResult itemValueResult)
        {
            Guard.ArgumentNotNull(itemValueResult, "itemValueResult");
            StatusCode = itemValueResult.StatusCode;
            if (itemValueResult.Value == null || !StatusCode.IsGood(itemValueResult.StatusCode))
                return;

            SetValue(itemValueResult.Value);
            SetDeviceValueInternal(itemValueResult.Value);
        }

        /// <summary>
        /// Records the device's value.
        /// </summary>
        public virtual void SetDeviceValueInternal(object value)
        {
            _DeviceValue = value;
        }

        /// <summary>
        /// Drops the hot state (after a write or when the edit is discarded).
        /// </summary>
        public virtual void ClearHot()
        {
            IsHot = false;
        }

        /// <summary>
        /// The value as text: through the definition's FormatString when it has one (a composite
        /// format such as "{0:0.00}" or a plain one such as "0.00"), else the value's own text.
        /// </summary>
        public virtual string GetFormatedText()
        {
            object value = Value;
            if (value == null)
                return string.Empty;

            string format = _Definition == null ? null : _Definition.FormatString;
            if (!string.IsNullOrEmpty(format))
            {
                try
                {
                    if (format.Contains("{"))
                        return string.Format(CultureInfo.CurrentCulture, format, value);
                    IFormattable formattable = value as IFormattable;
                    if (formattable != null)
                        return formattable.ToString(format, CultureInfo.CurrentCulture);
                }
                catch (FormatException ex)
                {
                    Log.Error("DataItem->GetFormatedText: bad format string for " + Name, ex);
                }
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The item and value to write.
        /// </summary>
        public virtual ItemValue GetWritableValue()
        {
            ItemValue itemValue = new ItemValue(new ItemIdentifier(Name));
            itemValue.Value = Value;
            return itemValue;
        }

        /// <summary>
        /// The item to read.
        /// </summary>
        public virtual Item GetItemToRead()
        {
            return new Item(new ItemIdentifier(Name));
        }

        /// <summary>
        /// Language change: texts are fetched again.
        /// </summary>
        public virtual void OnCultureChanged(string culture)
        {
            OnPropertyChanged("Label");
            OnPropertyChanged("Text");
        }

        #endregion

        #region Events

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnUserValueChanged()
        {
            EventHandler<DataItemEventArgs> handler = UserValueChanged;
            if (handler != null)
                handler(this, new DataItemEventArgs(this));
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
            if (disposing)
            {
                PropertyChanged = null;
                UserValueChanged = null;
                _Device = null;
                _ResourceProvider = null;
            }
        }

        #endregion
    }
}
