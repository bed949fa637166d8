/*
 * Groups a method page with its view and its page definition, and releases them together when
 * disposed. The view is exposed as a UIElement, but it is stored untyped and cast on each read.
 * Dispose disposes the page and, when the view is an IControl, the view too; the definition is
 * only dropped, not disposed.
 */
using System;

using System.Windows;
using SOLRELIO.UI;
using SOLRELIO.Common;

namespace MeterVerification
{
    public class PageNode : IDisposable
    {
        IMethodPage _Page = null;
        // Kept as object so the class loads where WPF is missing.
        object _View = null;
        MethodPageDefinition _Definition;

        public IMethodPage Page
        {
            get { return this._Page; }
            set { this._Page = value; }
        }

        public UIElement View
        {
            // Returns null when the stored view is not a UIElement.
            get { return this._View as UIElement; }
            set { this._View = value; }
        }

        public MethodPageDefinition Definition
        {
            get { return this._Definition; }
            set { this._Definition = value; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposable)
        {
            if (disposable == true)
            {
                if (_Page != null)
                {
                    _Page.Dispose();
                    // Clearing _Page means a later Dispose call skips the page.
                    _Page = null;
                }

                if (_View != null)
                {
                    // A view that is not an IControl is left as it is, without being disposed.
                    IControl iview = _View as IControl;
                    if (iview != null)
                    {
                        iview.Dispose();
                        iview = null;
                    }
                }

                if (_Definition != null)
                {
                    _Definition = null;
                }
            }
        }
        #endregion
    }
}
