using System;
using System.Collections.Generic;

namespace SOLRELIO.UI
{
    /// <summary>
    /// A collection of IWidgets.
    /// </summary>
    public class UIWidgetCollection : List<IWidget>, IDisposable
    {
        /// <summary>
        /// Deactivates, closes and disposes the widgets and clears the collection.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the specified disposable.
        /// </summary>
        /// <param name="disposable">Disposable state.</param>
        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                // The enumerator is a struct in a using block; the list must not change inside
                // this loop or MoveNext throws.
                using (List<IWidget>.Enumerator enumerator = this.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        IWidget widget = enumerator.Current;
                        if (widget != null)
                        {
                            // Each widget is deactivated, then closed, then disposed, in that
                            // order, so it is shut down before its resources are released.
                            widget.DeactivateWidget();
                            widget.Close();
                            widget.Dispose();
                            widget = null;
                        }
                    }
                }

                // Clearing after the loop drops the references to the disposed widgets, so a
                // second Dispose finds nothing left to dispose.
                this.Clear();
            }
        }

    }


}
