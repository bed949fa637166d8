using System.ComponentModel;

namespace SOLRELIO.Core
{
    /// <summary>
    /// Base of bindable framework objects: raises PropertyChanged for a named property.
    /// </summary>
    public abstract class DPIBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for <paramref name="propertyName"/>; does nothing without
        /// subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
