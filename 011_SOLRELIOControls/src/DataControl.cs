using System;
using System.ComponentModel;
using System.Windows;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.UI;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Base of the controls built from a control definition: keeps the definition, device,
    /// controller and container, registers itself with the widget's controller (found by name)
    /// and with the device's feature rules (EnableIf/VisibleIf/IncludeIf), and can bind one data
    /// item whose formatted value is Text.
    /// </summary>
    public class DataControl : System.Windows.Controls.UserControl, IControl, ILocalizable, INotifyPropertyChanged
    {
        protected DataItem _DataItem;
        private IWidgetController _Controller;
        private string _Text;
        private bool _Enabled = true;
        private bool _Visible = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public ControlDefinition Definition { get; set; }

        public IDevice Device { get; set; }

        /// <summary>
        /// The widget's controller; the control registers with it (by its definition's name) so
        /// the widget's pages and mediators find it, also when a derived Initialize does not call
        /// this one.
        /// </summary>
        public IWidgetController Controller
        {
            get { return _Controller; }
            set
            {
                _Controller = value;
                WidgetController controller = value as WidgetController;
                if (controller != null)
                    controller.RegisterControl(this);
            }
        }

        public IDPIContainer Container { get; set; }

        public string ControlName
        {
            get { return Definition != null ? Definition.Name : null; }
        }

        public string ControlLabel
        {
            get { return Definition != null ? Definition.Label : null; }
        }

        public string IncludeIf
        {
            get { return Definition != null ? Definition.IncludeIf : null; }
        }

        /// <summary>
        /// The bound item's formatted value (SetDataItem, InitializeConverter).
        /// </summary>
        public string Text
        {
            get { return _Text; }
            protected set
            {
                _Text = value;
                OnPropertyChanged("Text");
            }
        }

        public virtual bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                RunOnUIThread(() => IsEnabled = value);
            }
        }

        public virtual bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                RunOnUIThread(() => Visibility = value ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Applies the definition (margin, enabled, visible, feature rules) and makes the control
        /// findable through its controller.
        /// </summary>
        public virtual void Initialize()
        {
            WidgetController controller = Controller as WidgetController;
            if (controller != null)
                controller.RegisterControl(this);
            if (Definition == null)
                return;

            if (!string.IsNullOrWhiteSpace(Definition.Margin))
                Margin = ParseThickness(Definition.Margin);
            Enabled = Definition.Enabled && (string.IsNullOrWhiteSpace(Definition.EnableIf) || Device == null || Device.IsFeatureSetMatch(Definition.EnableIf));
            Visible = Definition.Visible && (string.IsNullOrWhiteSpace(IncludeIf) || Device == null || Device.IsFeatureSetMatch(IncludeIf));
            if (Device != null)
                Device.RegisterControlWithRule(this);
            ApplyControlState();
        }

        /// <summary>
        /// Applies state kept by the control itself after Initialize; none here.
        /// </summary>
        protected virtual void ApplyControlState()
        {
        }

        /// <summary>
        /// A definition describing the control as it is now.
        /// </summary>
        public virtual ControlDefinition CreateControlDefinition()
        {
            ControlDefinition controlDefinition = new ControlDefinition();
            controlDefinition.Name = ControlName;
            controlDefinition.Label = ControlLabel;
            controlDefinition.Enabled = Enabled;
            controlDefinition.Visible = Visible;
            controlDefinition.IncludeIf = IncludeIf;
            return controlDefinition;
        }

        /// <summary>
        /// Binds the widget's data item of that name (created on first use).
        /// </summary>
        protected void SetDataItem(string name)
        {
            if (Controller != null && !string.IsNullOrEmpty(name))
                _DataItem = Controller.GetOrCreateBindableDataItem(name);
        }

        /// <summary>
        /// Shows the bound item's formatted value in Text.
        /// </summary>
        protected void UpdateText()
        {
            if (_DataItem != null)
                Text = _DataItem.GetFormatedText();
        }

        /// <summary>
        /// Keeps Text following the bound item's value.
        /// </summary>
        protected void InitializeConverter()
        {
            if (_DataItem != null)
            {
                _DataItem.PropertyChanged -= DataItem_PropertyChanged;
                _DataItem.PropertyChanged += DataItem_PropertyChanged;
            }
        }

        private void DataItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
                RunOnUIThread(UpdateText);
        }

        public virtual void OnCultureChanged(string culture)
        {
            UpdateText();
        }

        public virtual void Close()
        {
            if (Device != null)
                Device.RemoveControl(this);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs <paramref name="action"/> on the control's thread (synchronously).
        /// </summary>
        protected void RunOnUIThread(Action action)
        {
            if (Dispatcher.CheckAccess())
                action();
            else
                Dispatcher.Invoke(action);
        }

        /// <summary>
        /// "left,top,right,bottom".
        /// </summary>
        internal static Thickness ParseThickness(string margin)
        {
            string[] parts = margin.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return new Thickness(Convert.ToDouble(parts[0]), Convert.ToDouble(parts[1]),
                Convert.ToDouble(parts[2]), Convert.ToDouble(parts[3]));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            if (_DataItem != null)
            {
                _DataItem.PropertyChanged -= DataItem_PropertyChanged;
                _DataItem = null;
            }
            WidgetController controller = Controller as WidgetController;
            if (controller != null)
                controller.UnregisterControl(this);
            if (Device != null)
                Device.RemoveControl(this);
        }
    }
}
