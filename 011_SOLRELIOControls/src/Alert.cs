using System.Collections.ObjectModel;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Network;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// One alert of a device (its AlertDefinition) with its live state: Active, Acknowledged,
    /// Visible; Text is the translated name shown.
    /// </summary>
    public class Alert : DPIBase
    {
        private bool _Active;
        private bool _Acknowledged;
        private bool _Visible;
        private string _Text;

        public Alert(AlertDefinition definition, IDevice device)
        {
            Definition = definition;
            Device = device;
            // Name is taken from the definition and never changes afterwards, so it stays valid as
            // the AlertCollection key. A null definition throws here.
            Name = definition.Name;
        }

        public AlertDefinition Definition { get; private set; }

        public IDevice Device { get; private set; }

        public string Name { get; private set; }

        public AlertActionsDefinition AlertActionsDefinition { get; set; }

        public bool Active
        {
            get { return _Active; }
            // The setters raise PropertyChanged on every assignment, even when the value is
            // unchanged.
            set { _Active = value; OnPropertyChanged("Active"); }
        }

        public bool Acknowledged
        {
            get { return _Acknowledged; }
            set { _Acknowledged = value; OnPropertyChanged("Acknowledged"); }
        }

        public bool Visible
        {
            get { return _Visible; }
            set { _Visible = value; OnPropertyChanged("Visible"); }
        }

        public string Text
        {
            get { return _Text; }
            set { _Text = value; OnPropertyChanged("Text"); }
        }
    }

    /// <summary>
    /// Alerts keyed by name.
    /// </summary>
    public class AlertCollection : KeyedCollection<string, Alert>
    {
        /// <summary>
        /// The key is Name; adding a second alert with the same name throws ArgumentException.
        /// </summary>
        protected override string GetKeyForItem(Alert item)
        {
            return item.Name;
        }
    }
}
