using System;
using System.Collections.ObjectModel;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// Read-only view of an element's children, in file order, that reports later additions.
    /// </summary>
    [Serializable]
    public class ReadOnlyObservableConfigurationElementCollection : ReadOnlyObservableCollection<IConfigurationElement>
    {
        public ReadOnlyObservableConfigurationElementCollection(ObservableCollection<IConfigurationElement> list)
            : base(list)
        {
        }
    }
}
