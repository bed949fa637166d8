using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DPI;
using DPI.DeviceUI;
using SOLRELIO.UI;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// A button running the widget's operation named by the definition's Operation (else its
    /// Name): IOperation.Execute, or the operation's public Execute().
    /// </summary>
    public class ButtonControl : DataControl
    {
        private readonly Button _Button = new Button { MinWidth = 75 };

        public ButtonControl()
        {
            Content = _Button;
            _Button.Click += Button_Click;
        }

        public override void Initialize()
        {
            base.Initialize();
            if (Definition != null && Controller != null && !string.IsNullOrEmpty(Definition.Label))
                _Button.Content = Controller.ResourceProvider.GetString(Definition.Label);
            // A width of 0 or less leaves the button's width automatic.
            if (Definition != null && Definition.Width > 0)
                _Button.Width = Definition.Width;
        }

        public override void OnCultureChanged(string culture)
        {
            if (Definition != null && Controller != null && !string.IsNullOrEmpty(Definition.Label))
                _Button.Content = Controller.ResourceProvider.GetString(Definition.Label);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (Definition == null)
                return;
            // A non-empty Operation wins; otherwise the definition's Name is used as the operation
            // name.
            string name = string.IsNullOrEmpty(Definition.Operation) ? Definition.Name : Definition.Operation;
            RunOperation(Controller as WidgetController, name);
        }

        /// <summary>
        /// Runs the widget's operation of that name (created on first use).
        /// </summary>
        internal static void RunOperation(WidgetController controller, string name)
        {
            // With no controller, or no operation of that name, the click does nothing.
            object operation = controller != null ? controller.GetOrCreateOperation(name) : null;
            if (operation == null)
                return;
            try
            {
                // IOperation is preferred. Otherwise a public, parameterless Execute is looked up
                // by reflection.
                IOperation op = operation as IOperation;
                if (op != null)
                {
                    op.Execute();
                    return;
                }
                MethodInfo execute = operation.GetType().GetMethod("Execute", Type.EmptyTypes);
                if (execute != null)
                    execute.Invoke(operation, null);
                else
                    Log.Error("ButtonControl: operation " + name + " has no Execute()");
            }
            catch (Exception ex)
            {
                // Invoke wraps the operation's exception in TargetInvocationException, so the
                // inner exception is logged to show what the operation itself threw.
                Log.Error("ButtonControl: operation " + name + " failed", ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _Button.Click -= Button_Click;
            base.Dispose(disposing);
        }
    }
}
