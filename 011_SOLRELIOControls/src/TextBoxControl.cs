using System.Windows.Controls;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// An editable text: shows the bound data item's formatted value and writes what the user
    /// types into the item as its user value.
    /// </summary>
    public class TextBoxControl : DataControl
    {
        private readonly TextBox _TextBox = new TextBox();

        public TextBoxControl()
        {
            Content = _TextBox;
        }

        public override void Initialize()
        {
            base.Initialize();
            if (Definition == null || string.IsNullOrEmpty(Definition.DataItem))
                return;
            SetDataItem(Definition.DataItem);
            InitializeConverter();
            UpdateText();
            _TextBox.Text = Text;
            PropertyChanged += (s, e) => { if (e.PropertyName == "Text" && _TextBox.Text != Text) _TextBox.Text = Text; };
            _TextBox.TextChanged += (s, e) => { if (_DataItem != null && _TextBox.Text != Text) _DataItem.SetUserValue(_TextBox.Text); };
        }
    }
}
