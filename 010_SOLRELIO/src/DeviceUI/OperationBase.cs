using System;
using DPI.Localization;
using SOLRELIO.Network;
using SOLRELIO.UI;

namespace DPI.DeviceUI
{
    /// <summary>
    /// An operation a widget's button runs (WidgetController.GetOrCreateOperation builds it with
    /// the controller).
    /// </summary>
    public interface IOperation
    {
        bool Execute();
    }

    /// <summary>
    /// Base of a widget's operations: keeps the widget's controller. Operations declare
    /// <c>public bool Execute()</c>; the button that runs one calls it.
    /// </summary>
    public class OperationBase : IDisposable
    {
        protected IWidgetController _DeviceWidget;

        public OperationBase(IWidgetController controller)
        {
            _DeviceWidget = controller;
        }

        public IDevice Device
        {
            get { return _DeviceWidget != null ? _DeviceWidget.Device : null; }
        }

        public IResourceProvider ResourceProvider
        {
            get { return _DeviceWidget != null ? _DeviceWidget.ResourceProvider : null; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                _DeviceWidget = null;
        }
    }
}
