using System;
using System.ComponentModel;
using SOLRELIO.Common;

namespace SOLRELIO.Data
{
    /// <summary>
    /// One choice of an enumerated data item: name, device value and display text.
    /// </summary>
    public class EnumItem : INotifyPropertyChanged, IDisposable
    {
        private bool _Visible = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public EnumItem(string name, object value)
            : this(name, value, name)
        {
        }

        public EnumItem(string name, object value, string text)
        {
            Name = name;
            Value = value;
            Text = text;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }

        public string Text { get; private set; }

        /// <summary>
        /// The definition the item was built from, if any.
        /// </summary>
        public EnumItemDefinition EnumItemDefinition { get; set; }

        /// <summary>
        /// Hidden items stay in the enumeration but are not offered.
        /// </summary>
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                if (_Visible != value)
                {
                    _Visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return Text;
        }

        public void Dispose()
        {
            PropertyChanged = null;
            EnumItemDefinition = null;
        }
    }
}
