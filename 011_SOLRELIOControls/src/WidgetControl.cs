using System;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.UI;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// A widget of a device's UI configuration: makes its controller (CreateDeviceWidget, else a
    /// plain WidgetController), registers it with the device under the widget's name and, when the
    /// widget has no content of its own, shows the definition's child controls in a stack and
    /// starts the controller (a widget with its own content starts it when it is ready).
    /// </summary>
    public class WidgetControl : System.Windows.Controls.UserControl, IDeviceWidget, IControl, ILocalizable
    {
        private bool _Enabled = true;
        private bool _Visible = true;

        public string WidgetName { get; set; }

        public WidgetDefinition Definition { get; set; }

        ControlDefinition IControl.Definition
        {
            get { return Definition; }
            set { Definition = value as WidgetDefinition; }
        }

        public IDevice Device { get; set; }

        public IWidgetController Controller { get; set; }

        public IDPIContainer Container { get; set; }

        public bool EnableCloseWidget { get; set; }

        /// <summary>
        /// The window showing the widget.
        /// </summary>
        public Window ParentWindow { get; set; }

        public void SetParentWindow(Window window)
        {
            ParentWindow = window;
        }

        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                Dispatcher.Invoke(new Action(() => IsEnabled = value));
            }
        }

        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                Dispatcher.Invoke(new Action(() => Visibility = value ? Visibility.Visible : Visibility.Collapsed));
            }
        }

        /// <summary>
        /// The widget's controller when none was given; null gives a plain WidgetController.
        /// </summary>
        protected virtual IWidgetController CreateDeviceWidget()
        {
            return null;
        }

        public virtual void Initialize()
        {
            if (Controller == null && Device != null)
                Controller = CreateDeviceWidget() ?? new WidgetController(Device);
            if (Controller == null)
                return;
            if (Controller.Definition == null)
                Controller.Definition = Definition;
            Controller.Widget = this;
            ClientFDADevice device = Device as ClientFDADevice;
            if (device != null)
                device.AddWidget(Controller);

            if (Content == null && Definition != null && Device != null && Device.ControlFactory != null)
            {
                StackPanel panel = new StackPanel();
                foreach (object child in Definition.Children)
                {
                    ControlDefinition childDefinition = child as ControlDefinition;
                    if (childDefinition == null || (!string.IsNullOrWhiteSpace(childDefinition.IncludeIf) && !Device.IsFeatureSetMatch(childDefinition.IncludeIf)))
                        continue;
                    UIElement element = Device.ControlFactory.CreateControl(Controller, this, childDefinition) as UIElement;
                    if (element != null)
                        panel.Children.Add(element);
                }
                Content = panel;
                Controller.Initialize();
            }
        }

        public void ActivateWidget()
        {
            Dispatcher.Invoke(new Action(() => IsEnabled = _Enabled));
        }

        public void DeactivateWidget()
        {
            Dispatcher.Invoke(new Action(() => IsEnabled = false));
        }

        /// <summary>
        /// Whether the widget may close now; false keeps it open.
        /// </summary>
        public virtual bool PrepareToClose()
        {
            return true;
        }

        public virtual void OnCultureChanged(string culture)
        {
        }

        public virtual void Close()
        {
            if (Device != null && Controller != null)
                Device.RemoveWidget(Controller);
        }

        /// <summary>
        /// The widget's name: the key of its controller on the device.
        /// </summary>
        public override string ToString()
        {
            return WidgetName ?? (Definition != null ? Definition.Name : base.ToString());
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
            if (Controller != null)
            {
                Controller.Dispose();
                Controller = null;
            }
            ParentWindow = null;
        }
    }
}
