using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.UI;

namespace DPI.DeviceUI.Mediators
{
    /// <summary>
    /// Base of a widget's mediators (page logic in WidgetController.MediatorCollection): keeps the
    /// name, the controller and the widget's definition; the overrides react to initialisation,
    /// subscription updates and user edits.
    /// </summary>
    public class WidgetMediatorBase : IWidgetMediator
    {
        protected string _Name;
        protected IWidgetController _DeviceWidget;
        protected WidgetDefinition _WidgetDefinition;

        public WidgetMediatorBase(string name, IWidgetController controller, WidgetDefinition widgetDefinition)
        {
            _Name = name;
            _DeviceWidget = controller;
            _WidgetDefinition = widgetDefinition;
        }

        public string Name
        {
            get { return _Name; }
        }

        public IDevice Device
        {
            get { return _DeviceWidget != null ? _DeviceWidget.Device : null; }
        }

        public virtual void Initialize()
        {
        }

        public virtual void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
        {
        }

        public virtual void UserValueChanged(object sender, DataItemEventArgs eventArgs)
        {
        }
    }
}
