using System.Windows;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.UI;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// A device's control factory: a definition's control or widget is the content of the data
    /// template SelectTemplate picks for the definition (a derived factory chooses the template,
    /// e.g. by the definition's TypeOf); the factory hands it its definition, device, container and
    /// controller and initialises it.
    /// </summary>
    public class DeviceControlFactory : IControlFactory
    {
        /// <summary>
        /// The template whose content is the control for <paramref name="item"/> (a definition); null
        /// when there is none.
        /// </summary>
        public virtual DataTemplate SelectTemplate(object item)
        {
            return null;
        }

        /// <summary>
        /// The control for <paramref name="definition"/>, driven by <paramref name="controller"/>;
        /// null when no template gives one.
        /// </summary>
        public virtual IControl CreateControl(IWidgetController controller, object parent, ControlDefinition definition)
        {
            IControl control = CreateElement(definition) as IControl;
            if (control == null)
                return null;

            IControl parentControl = parent as IControl;
            control.Definition = definition;
            control.Controller = controller;
            control.Device = controller != null ? controller.Device : (parentControl != null ? parentControl.Device : null);
            if (parentControl != null)
                control.Container = parentControl.Container;
            control.Initialize();
            return control;
        }

        /// <summary>
        /// The widget for <paramref name="definition"/> on <paramref name="device"/>; with a null
        /// controller the widget makes its own. Null when no template gives one.
        /// </summary>
        public virtual IWidget CreateWidget(IDPIContainer container, IDevice device, IWidgetController controller, WidgetDefinition definition)
        {
            object element = CreateElement(definition);
            IWidget widget = element as IWidget;
            if (widget == null)
                return null;

            widget.Definition = definition;
            widget.WidgetName = definition.Name;
            IControl control = element as IControl;
            if (control != null)
            {
                control.Definition = definition;
                control.Container = container;
                control.Device = device;
                if (controller != null)
                    control.Controller = controller;
                control.Initialize();
            }
            return widget;
        }

        /// <summary>
        /// The content of the template SelectTemplate picks for <paramref name="definition"/>.
        /// </summary>
        protected virtual object CreateElement(ControlDefinition definition)
        {
            if (definition == null)
                return null;
            DataTemplate template = SelectTemplate(definition);
            return template != null ? template.LoadContent() : null;
        }
    }
}
