using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SOLRELIO.UI
{
    /// <summary>
    /// A keyed collection of Widgets.
    /// </summary>
    public class DeviceWidgetCollection : KeyedCollection<string, IWidgetController>, IDisposable
    {
        /// <summary>
        /// Gets the key of the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>A key.</returns>
        protected override string GetKeyForItem(IWidgetController item)
        {
            // The widget's Name is the lookup key, so two widgets with the same Name cannot both
            // be added, and renaming a widget after adding it leaves it under its old key.
            return item.Name;
        }

        /// <summary>
        /// Disposes the widgets and clears the collection.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the specified disposable.
        /// </summary>
        /// <param name="disposable">If set to <c>true</c> disposable.</param>
        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Widgets are disposed while still in the collection and the collection is cleared
                // only afterwards, so nothing changes the items during enumeration.
                IEnumerator<IWidgetController> widgetEnumerator = GetEnumerator();

                while (widgetEnumerator.MoveNext())
                {
                    IWidgetController widget = widgetEnumerator.Current;
                    // A null widget is skipped and is still removed by the clear below.
                    if (widget != null)
                    {
                        widget.Dispose();
                        widget = null;
                    }
                }

                // Clear also resets the key lookup.
                Clear();
            }
        }
    }
}
