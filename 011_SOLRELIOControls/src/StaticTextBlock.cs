using System.Windows;
using System.Windows.Controls;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// A text: the definition's label (translated), or the bound data item's formatted value when
    /// the definition names one; SetLabelText replaces it.
    /// </summary>
    public class StaticTextBlock : DataControl
    {
        private readonly TextBlock _TextBlock = new TextBlock { TextWrapping = TextWrapping.Wrap };

        public StaticTextBlock()
        {
            Content = _TextBlock;
        }

        public override void Initialize()
        {
            base.Initialize();
            if (Definition == null)
                return;
            // A named data item takes precedence over the label.
            if (!string.IsNullOrEmpty(Definition.DataItem))
            {
                SetDataItem(Definition.DataItem);
                InitializeConverter();
                UpdateText();
            }
            else if (!string.IsNullOrEmpty(Definition.Label) && Controller != null)
            {
                Text = Controller.ResourceProvider.GetString(Definition.Label);
            }
            // Text is copied once now; the handler below keeps the TextBlock following later
            // changes.
            _TextBlock.Text = Text;
            PropertyChanged += (s, e) => { if (e.PropertyName == "Text") _TextBlock.Text = Text; };
        }

        /// <summary>
        /// Shows <paramref name="text"/> (from any thread).
        /// </summary>
        public void SetLabelText(string text)
        {
            // Text is set on the UI thread, so the PropertyChanged handler can update the
            // TextBlock there.
            RunOnUIThread(() => Text = text);
        }

        public override void OnCultureChanged(string culture)
        {
            // A bound item is re-formatted for the new culture; otherwise the label is translated
            // again.
            if (_DataItem != null)
                UpdateText();
            else if (Definition != null && !string.IsNullOrEmpty(Definition.Label) && Controller != null)
                Text = Controller.ResourceProvider.GetString(Definition.Label);
        }
    }
}
