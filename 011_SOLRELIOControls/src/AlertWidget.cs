using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.UI;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Shows a device's alerts by group (AlertDeviceWidget sorts them on each subscription
    /// update): each alert with its action buttons; Acknowledge writes the alert's acknowledge
    /// item, "acknowledge all" does so for every unacknowledged alert shown.
    /// </summary>
    public class AlertWidget : WidgetControl
    {
        /// <summary>
        /// Only Checked is handled; unchecking the box acknowledges nothing and undoes nothing.
        /// </summary>
        private readonly CheckBox _AckAll = new CheckBox();
        private readonly StackPanel _Groups = new StackPanel();
        private AlertGroupCollection _Shown = new AlertGroupCollection();

        public AlertWidget()
        {
            DockPanel panel = new DockPanel();
            // The box is docked at the top. The scroll viewer, added last, fills the rest because
            // a DockPanel's last child takes the remaining space.
            DockPanel.SetDock(_AckAll, Dock.Top);
            panel.Children.Add(_AckAll);
            panel.Children.Add(new ScrollViewer { Content = _Groups, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = panel;
            _AckAll.Checked += AckAll_Checked;
        }

        protected override IWidgetController CreateDeviceWidget()
        {
            return new AlertDeviceWidget(Device);
        }

        public override void Initialize()
        {
            base.Initialize();
            if (Controller != null)
            {
                // Set here rather than in the constructor because the text comes from the
                // controller's resources, and the controller is only known by now.
                _AckAll.Content = Controller.ResourceProvider.GetString("AcknowledgeAll");
                Controller.Initialize();
            }
        }

        /// <summary>
        /// Sets the acknowledge-all box without acknowledging anything.
        /// </summary>
        public void SetCheckAckAll(bool check)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // The handler is unhooked while IsChecked changes, so that checking the box from
                // code does not acknowledge every shown alert. It is hooked again straight after.
                _AckAll.Checked -= AckAll_Checked;
                _AckAll.IsChecked = check;
                _AckAll.Checked += AckAll_Checked;
            }));
        }

        /// <summary>
        /// Gives the alerts of a group their translated text.
        /// </summary>
        public void UpdateAlertCondition(AlertCollection alerts)
        {
            if (Controller == null || alerts == null)
                return;
            foreach (Alert alert in alerts)
                alert.Text = Controller.ResourceProvider.GetString(alert.Name);
        }

        /// <summary>
        /// Shows these groups (in their order) in place of the ones shown before.
        /// </summary>
        public void showAlert(AlertGroupCollection groups)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // _Shown is replaced before the rows are rebuilt, so acknowledge-all and
                // OnSubscribe always work on the groups that are drawn.
                _Shown = groups;
                _Groups.Children.Clear();
                foreach (AlertGroup group in groups)
                {
                    StackPanel alerts = new StackPanel();
                    foreach (Alert alert in group.Alerts)
                        alerts.Children.Add(CreateAlertRow(alert));
                    _Groups.Children.Add(new GroupBox { Header = group.DisplayText, Content = alerts });
                }
            }));
        }

        /// <summary>
        /// After an update: acknowledge-all is offered while an alert shown is unacknowledged.
        /// </summary>
        public virtual void OnSubscribe(SubscriptionEvent eventArgs)
        {
            // This reads _Shown on the calling thread; only the IsEnabled assignment goes through
            // the dispatcher. With no groups or no alerts the box is disabled.
            bool unacknowledged = _Shown.Any(group => group.Alerts.Any(alert => !alert.Acknowledged));
            Dispatcher.Invoke(new Action(() => _AckAll.IsEnabled = unacknowledged));
        }

        private UIElement CreateAlertRow(Alert alert)
        {
            DockPanel row = new DockPanel { Margin = new Thickness(2) };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
            DockPanel.SetDock(buttons, Dock.Right);
            if (alert.AlertActionsDefinition != null)
            {
                foreach (AlertActionDefinition action in alert.AlertActionsDefinition.Children.OfType<AlertActionDefinition>())
                {
                    Button button = new Button { Content = action.Text, Margin = new Thickness(2, 0, 0, 0), MinWidth = 75 };
                    if (action.ButtonType == "Acknowledge")
                    {
                        // An already acknowledged alert gets a disabled Acknowledge button; its
                        // row text is also not bold.
                        button.IsEnabled = !alert.Acknowledged;
                        button.Click += (s, e) => Acknowledge(alert);
                    }
                    else
                    {
                        // The click runs the operation named by the action's Name, not the one
                        // named by its displayed Text.
                        string operation = action.Name;
                        button.Click += (s, e) => ButtonControl.RunOperation(Controller as WidgetController, operation);
                    }
                    buttons.Children.Add(button);
                }
            }
            // The buttons are added before the text so that they keep their right-docked place and
            // the text block, as last child, fills the rest.
            row.Children.Add(buttons);
            row.Children.Add(new TextBlock
            {
                Text = alert.Text ?? alert.Name,
                FontWeight = alert.Acknowledged ? FontWeights.Normal : FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            });
            return row;
        }

        private void AckAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (AlertGroup group in _Shown)
            {
                // The unacknowledged alerts are copied to a list first, so the set to acknowledge
                // is fixed before any write starts.
                foreach (Alert alert in group.Alerts.Where(a => !a.Acknowledged).ToList())
                    Acknowledge(alert);
            }
        }

        /// <summary>
        /// Writes true to the alert's acknowledge item; once written, the controller is told.
        /// </summary>
        private void Acknowledge(Alert alert)
        {
            AlertDeviceWidget controller = Controller as AlertDeviceWidget;
            string itemName = alert.Definition.AcknowledgeItemName;
            // Without an AlertDeviceWidget controller or an acknowledge item name, nothing is
            // written.
            if (controller == null || string.IsNullOrEmpty(itemName))
                return;
            // The value is set on the controller before the hot-item write that sends it.
            controller.SetUserValue(itemName, true);
            controller.AsyncIO.WriteHotItemsAsync(1, response =>
            {
                // Only a good status with results clears the hot items and reports the
                // acknowledgement; otherwise the controller is not told.
                if (StatusCode.IsGood(response.Status) && response.ResultCollection != null)
                {
                    controller.ClearHotItems(response.ResultCollection);
                    controller.ItemAckknowledged(itemName);
                }
            });
        }
    }
}
