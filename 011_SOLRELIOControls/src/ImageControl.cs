using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// An image: the definition's Label names the picture (a pack or relative URI) unless the code
    /// sets Source or calls SetImage.
    /// </summary>
    public class ImageControl : DataControl
    {
        private readonly Image _Image = new Image();

        public ImageControl()
        {
            Content = _Image;
        }

        public ImageSource Source
        {
            get { return _Image.Source; }
            set { RunOnUIThread(() => _Image.Source = value); }
        }

        public override void Initialize()
        {
            base.Initialize();
            if (Definition == null)
                return;
            if (Definition.Width > 0)
                _Image.Width = Definition.Width;
            if (Definition.Height > 0)
                _Image.Height = Definition.Height;
            if (!string.IsNullOrWhiteSpace(Definition.Label))
            {
                try
                {
                    Source = new BitmapImage(new Uri(Definition.Label, UriKind.RelativeOrAbsolute));
                }
                catch (Exception ex)
                {
                    DPI.Log.Error("ImageControl: cannot load " + Definition.Label, ex);
                }
            }
        }

        /// <summary>
        /// Shows <paramref name="image"/> (from any thread).
        /// </summary>
        public void SetImage(ImageSource image)
        {
            Source = image;
        }
    }
}
