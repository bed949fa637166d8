using System;
using System.ComponentModel;
using System.Windows;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Base of the program windows: WindowClosing decides on Closing (set e.Cancel to keep the
    /// window), Dispose(bool) releases the content once the window has closed.
    /// </summary>
    public class WindowControl : Window, IDisposable
    {
        public WindowControl()
        {
            Closing += (sender, e) => WindowClosing(sender, e);
            Closed += (sender, e) => Dispose();
        }

        public virtual void WindowClosing(object sender, CancelEventArgs e)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
