using System;
using DPI.Localization;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;

namespace SOLRELIO.UI
{
    /// <summary>
    /// The logic behind a widget: its data items (bound to the device through a subscription),
    /// its controls, operations and mediators.
    /// </summary>
    public interface IWidgetController : IDisposable
    {
        string Name { get; }

        IDevice Device { get; }

        WidgetDefinition Definition { get; set; }

        IResourceProvider ResourceProvider { get; }

        IWidget Widget { get; set; }

        /// <summary>
        /// Reads and writes of the widget's items.
        /// </summary>
        WidgetAsyncIO AsyncIO { get; }

        /// <summary>
        /// Starts the widget's subscription and initialises its mediators.
        /// </summary>
        void Initialize();

        IControl GetControl(string name);

        DataItem GetItem(string name);

        /// <summary>
        /// The widget's data item of that name, created (and subscribed) on first use.
        /// </summary>
        DataItem GetOrCreateBindableDataItem(string name);

        object GetOperation(string name);

        object GetValue(string name);

        void SetValue(string name, object value);

        void SetUserValue(string name, object value);

        void ClearHotItem(string name);

        /// <summary>
        /// Clears the hot state of the items written successfully.
        /// </summary>
        void ClearHotItems(ItemResultCollection results);

        void EnableControl(IControl control);

        void DisableControl(IControl control);

        void ShowControl(IControl control);

        void HideControl(IControl control);

        void ShowControlHelp(string text);

        void ShowControlLabel(string text);

        void ShowItem(string name);

        void HideItem(string name);

        void EnableItem(string name);

        void DisableItem(string name);
    }
}
