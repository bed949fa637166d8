using System;
using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.UI
{
    /// <summary>
    /// A widget (a page of controls) built from a widget definition.
    /// </summary>
    public interface IWidget : IDisposable
    {
        string WidgetName { get; set; }

        WidgetDefinition Definition { get; set; }

        void ActivateWidget();

        void DeactivateWidget();

        void Close();

        /// <summary>
        /// Whether the user may close the widget.
        /// </summary>
        bool EnableCloseWidget { get; set; }
    }

    /// <summary>
    /// A widget bound to a device through its controller.
    /// </summary>
    public interface IDeviceWidget : IWidget
    {
        IDevice Device { get; }

        IWidgetController Controller { get; }
    }

    /// <summary>
    /// A window or panel that shows widgets.
    /// </summary>
    public interface IWidgetLauncher
    {
        void LaunchMethodWidget(string widgetName);

        void Remove(string widgetName);

        void RemoveAll();
    }

    /// <summary>
    /// Called when a step is done and the next may load.
    /// </summary>
    public delegate void LoadNextCallback();

    /// <summary>
    /// A callback with one argument.
    /// </summary>
    public delegate void GenericCallback(object state);
}
