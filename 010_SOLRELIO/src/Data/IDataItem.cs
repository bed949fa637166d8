using System;
using System.ComponentModel;
using SOLRELIO.Common;

namespace SOLRELIO.Data
{
    /// <summary>
    /// A bindable device variable (implemented by DataItem and its subclasses).
    /// </summary>
    public interface IDataItem : INotifyPropertyChanged, IDisposable
    {
        string Name { get; }

        VariableDefinition Definition { get; }

        /// <summary>
        /// In DataItem, setting this directly does not mark the item hot; SetUserValue does.
        /// </summary>
        object Value { get; set; }

        bool IsHot { get; set; }

        void SetValue(object value);

        void SetUserValue(object value);

        /// <summary>
        /// DataItem ignores the result while IsHot is true.
        /// </summary>
        void SetDeviceValue(ItemValueResult itemValueResult);

        string GetFormatedText();

        ItemValue GetWritableValue();

        Item GetItemToRead();

        void OnCultureChanged(string culture);
    }
}
