using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Image = System.Windows.Controls.Image;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// An animated picture (a GIF): LoadImage takes the bitmap, StartAnimate plays its frames
    /// through System.Drawing's ImageAnimator, StopAnimate stops.
    /// </summary>
    public class AnimatedImage : DataControl
    {
        private readonly Image _Image = new Image { Stretch = System.Windows.Media.Stretch.None };
        private Bitmap _Bitmap;
        private bool _Animating;

        public AnimatedImage()
        {
            Content = _Image;
        }

        public void LoadImage(Bitmap bitmap)
        {
            // The old bitmap's animation is stopped before _Bitmap is replaced, because
            // StopAnimate works on _Bitmap. Without this, the old animator would keep calling
            // OnFrameChanged.
            StopAnimate();
            _Bitmap = bitmap;
            ShowFrame();
        }

        public void StartAnimate()
        {
            // _Animating keeps the frame handler from being registered twice for the same bitmap.
            if (_Bitmap == null || _Animating)
                return;
            _Animating = true;
            ImageAnimator.Animate(_Bitmap, OnFrameChanged);
        }

        public void StopAnimate()
        {
            if (_Bitmap == null || !_Animating)
                return;
            _Animating = false;
            ImageAnimator.StopAnimate(_Bitmap, OnFrameChanged);
        }

        public void SetVisibility(Visibility visibility)
        {
            RunOnUIThread(() => Visibility = visibility);
        }

        private void OnFrameChanged(object sender, EventArgs e)
        {
            // ImageAnimator raises frame changes off the UI thread. BeginInvoke moves the redraw
            // onto the dispatcher without blocking the animator.
            Dispatcher.BeginInvoke(new Action(ShowFrame));
        }

        private void ShowFrame()
        {
            // _Bitmap is read once, so a LoadImage running at the same time cannot swap it in the
            // middle of a frame.
            Bitmap bitmap = _Bitmap;
            if (bitmap == null)
                return;
            // This moves the bitmap to its current frame before that frame is saved.
            ImageAnimator.UpdateFrames(bitmap);
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                BitmapImage frame = new BitmapImage();
                frame.BeginInit();
                // OnLoad reads the whole stream at EndInit, so the stream can be disposed once the
                // using block ends.
                frame.CacheOption = BitmapCacheOption.OnLoad;
                frame.StreamSource = stream;
                frame.EndInit();
                _Image.Source = frame;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                StopAnimate();
            base.Dispose(disposing);
        }
    }
}
