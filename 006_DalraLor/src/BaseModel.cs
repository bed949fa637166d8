using System.ComponentModel;

namespace DalraLor
{
    /// <summary>
    /// Base of the view models (history grid, statistical graph): raises PropertyChanged for
    /// bindings.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
