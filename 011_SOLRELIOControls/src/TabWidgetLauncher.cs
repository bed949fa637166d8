using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;
using SOLRELIO.Network;
using SOLRELIO.UI;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Shows widgets as tabs; each tab's content is the widget.
    /// </summary>
    public class TabWidgetLauncher : TabControl, ITabWidgetLauncher
    {
        public IDevice Device { get; set; }

        public IDPIContainer Container { get; set; }

        /// <summary>
        /// Selects the first tab once the tabs are there.
        /// </summary>
        public void Initialize()
        {
            // Picks a tab only when none is selected, so a selection made earlier is kept; with no
            // tabs nothing happens.
            if (SelectedIndex < 0 && Items.Count > 0)
                SelectedIndex = 0;
        }

        /// <summary>
        /// Adds the device's widget of that name as a new, selected tab.
        /// </summary>
        public void LaunchMethodWidget(string widgetName)
        {
            WidgetDefinition definition = Device.DeviceConfiguration.GetWidgetDefinition(widgetName);
            IWidget widget = Device.ControlFactory.CreateWidget(Container, Device, null, definition);
            // A widget the factory cannot build adds no tab, and the name is not set on anything.
            if (widget == null)
                return;
            // Remove finds tabs by this name, so it must match what callers later pass to Remove.
            widget.WidgetName = widgetName;
            TabItem tab = new TabItem
            {
                Header = Device.ResourceProvider.GetString(definition.Label),
                Content = widget
            };
            Items.Add(tab);
            // Selecting the new tab makes it the one GetActiveWidget returns.
            SelectedItem = tab;
        }

        public IWidget GetActiveWidget()
        {
            TabItem tab = SelectedItem as TabItem;
            return tab != null ? tab.Content as IWidget : null;
        }

        public List<IWidget> GetWidgets()
        {
            // Tabs whose content is not an IWidget are left out, so the list can be shorter than
            // Items.
            return Items.OfType<TabItem>().Select(tab => tab.Content as IWidget).Where(widget => widget != null).ToList();
        }

        /// <summary>
        /// Gives every tab header its default look again.
        /// </summary>
        public void ClearHotItemTabStyle()
        {
            foreach (TabItem tab in Items.OfType<TabItem>())
            {
                tab.ClearValue(BackgroundProperty);
                tab.ClearValue(ForegroundProperty);
                tab.ClearValue(FontWeightProperty);
            }
        }

        /// <summary>
        /// Whether a widget holds edits not yet written to the device.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                foreach (IWidget widget in GetWidgets())
                {
                    IDeviceWidget deviceWidget = widget as IDeviceWidget;
                    WidgetController controller = deviceWidget != null ? deviceWidget.Controller as WidgetController : null;
                    // Only widgets with a WidgetController count; one hot item in any of them
                    // makes the whole launcher dirty.
                    if (controller != null && controller.BindableItemCollection.Any(item => item.IsHot))
                        return true;
                }
                return false;
            }
        }

        public void Remove(string widgetName)
        {
            // Copied with ToList because tabs leave Items inside the loop; every tab with that
            // name goes, not just the first.
            foreach (TabItem tab in Items.OfType<TabItem>().ToList())
            {
                IWidget widget = tab.Content as IWidget;
                if (widget != null && widget.WidgetName == widgetName)
                {
                    // The tab leaves Items before its widget is closed and disposed.
                    Items.Remove(tab);
                    widget.Close();
                    widget.Dispose();
                }
            }
        }

        public void RemoveAll()
        {
            foreach (IWidget widget in GetWidgets())
            {
                widget.Close();
                widget.Dispose();
            }
            // Tabs without a widget are cleared too, but only widget tabs get Close and Dispose.
            Items.Clear();
        }
    }
}
