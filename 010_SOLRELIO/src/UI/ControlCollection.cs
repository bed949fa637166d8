using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;

namespace SOLRELIO.UI
{
    /// <summary>
    /// A controls collection.
    /// </summary>
    public class ControlCollection : KeyedCollection<string, IControl>, IDisposable
    {
        /// <summary>
        /// Gets the key of the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>A key.</returns>
        protected override string GetKeyForItem(IControl item)
        {
            // The key comes from the control's Definition, so a control without a Definition
            // throws on add, and controls sharing a definition name cannot both be added.
            return item.Definition.Name;
        }

        /// <summary>
        /// Disposes the controls and clears the collection.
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
                IEnumerator<IControl> controlEnumerator = this.GetEnumerator();
                while (controlEnumerator.MoveNext())
                {
                    IControl control = controlEnumerator.Current;
                    if (control != null)
                    {
                        // The control is detached from its device before it is disposed, so the
                        // device does not keep a reference to a disposed control.
                        if (control.Device != null)
                        {
                            control.Device.RemoveControl(control);
                        }

                        control.Dispose();
                        control = null;
                    }
                }

                // ClearItems runs after every control is disposed, so the enumeration above never
                // sees the collection change.
                this.ClearItems();
            }
        }
    }
}
