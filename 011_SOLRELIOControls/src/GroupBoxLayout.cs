using System.Windows.Controls;
using SOLRELIO.Common;
using SOLRELIO.UI;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// A titled box (the definition's Label) holding the definition's child controls in a
    /// vertical stack; children whose IncludeIf does not match the device are left out.
    /// </summary>
    public class GroupBoxLayout : DataControl, IContainerControl
    {
        private readonly GroupBox _GroupBox = new GroupBox();
        private readonly StackPanel _Panel = new StackPanel();

        public GroupBoxLayout()
        {
            _GroupBox.Content = _Panel;
            Content = _GroupBox;
        }

        public override void Initialize()
        {
            // Base Initialize runs first, so the box is registered and has its device before its
            // children are created.
            base.Initialize();
            if (Definition == null)
                return;
            if (!string.IsNullOrEmpty(Definition.Label) && Controller != null)
                _GroupBox.Header = Controller.ResourceProvider.GetString(Definition.Label);
            foreach (object child in Definition.Children)
            {
                ControlDefinition childDefinition = child as ControlDefinition;
                if (childDefinition == null)
                    continue;
                // Children without an IncludeIf rule are always added.
                if (!string.IsNullOrWhiteSpace(childDefinition.IncludeIf) && !Device.IsFeatureSetMatch(childDefinition.IncludeIf))
                    continue;
                AddControl(childDefinition);
            }
        }

        public override void OnCultureChanged(string culture)
        {
            if (Definition != null && !string.IsNullOrEmpty(Definition.Label) && Controller != null)
                _GroupBox.Header = Controller.ResourceProvider.GetString(Definition.Label);
        }

        public void AddControl(ControlDefinition controlDefinition)
        {
            // This layout is passed as parent, so children without a controller device take this
            // layout's device and its container.
            IControl control = Device.ControlFactory.CreateControl(Controller, this, controlDefinition);
            System.Windows.UIElement element = control as System.Windows.UIElement;
            // A control that is not a UIElement is created but never shown.
            if (element != null)
                _Panel.Children.Add(element);
        }

        public void RemoveControl(string name)
        {
            // The loop goes backwards so that RemoveAt does not shift children still to be
            // visited. Every child with that name is removed and then disposed.
            for (int i = _Panel.Children.Count - 1; i >= 0; i--)
            {
                IControl control = _Panel.Children[i] as IControl;
                if (control != null && control.Definition != null && control.Definition.Name == name)
                {
                    _Panel.Children.RemoveAt(i);
                    control.Dispose();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Children are disposed before the panel is cleared, and base Dispose then
                // unregisters this box.
                foreach (object child in _Panel.Children)
                {
                    IControl control = child as IControl;
                    if (control != null)
                        control.Dispose();
                }
                _Panel.Children.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
