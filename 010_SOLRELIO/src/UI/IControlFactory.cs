using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Network;

namespace SOLRELIO.UI
{
    /// <summary>
    /// Builds the controls and widgets a device's UI configuration describes (a device's
    /// ControlFactory; the WPF factories implement it).
    /// </summary>
    public interface IControlFactory
    {
        /// <summary>
        /// Creates the control for <paramref name="definition"/>, placed in
        /// <paramref name="parent"/> (the control or widget that holds it) and driven by
        /// <paramref name="controller"/>.
        /// </summary>
        IControl CreateControl(IWidgetController controller, object parent, ControlDefinition definition);

        /// <summary>
        /// Creates the widget for <paramref name="definition"/> on <paramref name="device"/>; a
        /// null controller lets the widget make its own.
        /// </summary>
        IWidget CreateWidget(IDPIContainer container, IDevice device, IWidgetController controller, WidgetDefinition definition);
    }
}
