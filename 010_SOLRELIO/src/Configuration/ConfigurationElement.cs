using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DPI.Util;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// A named configuration node holding child elements in file order, looked up by name.
    /// </summary>
    [Serializable]
    public class ConfigurationElement : IConfigurationElement, IDisposable
    {
        #region Variables

        private ObservableCollection<IConfigurationElement> _Children;
        private ReadOnlyObservableConfigurationElementCollection _ReadOnlyChildren;
        private Dictionary<string, IConfigurationElement> _ChildrenByName;
        private bool _Disposed;

        #endregion

        public ConfigurationElement()
        {
            _Children = new ObservableCollection<IConfigurationElement>();
            _ReadOnlyChildren = new ReadOnlyObservableConfigurationElementCollection(_Children);
            _ChildrenByName = new Dictionary<string, IConfigurationElement>(StringComparer.Ordinal);
        }

        #region Properties

        /// <summary>
        /// Name of the element; an element loaded without a name attribute takes its XML tag.
        /// </summary>
        [ConfigXMLField("name")]
        public string Name { get; set; }

        public ReadOnlyObservableConfigurationElementCollection Children
        {
            get { return _ReadOnlyChildren; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The children, in file order.
        /// </summary>
        public IEnumerable<IConfigurationElement> GetChildren()
        {
            return _Children;
        }

        public bool ContainsElement(string name)
        {
            return name != null && _ChildrenByName.ContainsKey(name);
        }

        /// <summary>
        /// The child of that name, or null.
        /// </summary>
        public IConfigurationElement GetElement(string name)
        {
            IConfigurationElement element = null;
            if (name != null)
            {
                _ChildrenByName.TryGetValue(name, out element);
            }
            return element;
        }

        /// <summary>
        /// Adds a child; a child with the name of an existing one takes its place.
        /// </summary>
        public void AddElement(IConfigurationElement element)
        {
            Guard.ArgumentNotNull(element, "element");
            IConfigurationElement existing = GetElement(element.Name);
            if (existing != null)
            {
                _Children[_Children.IndexOf(existing)] = element;
            }
            else
            {
                _Children.Add(element);
            }
            if (element.Name != null)
            {
                _ChildrenByName[element.Name] = element;
            }
        }

        /// <summary>
        /// Adds a child after the others; it is found by name only when no other child has that name.
        /// </summary>
        internal void AppendElement(IConfigurationElement element)
        {
            _Children.Add(element);
            if (element.Name != null && !_ChildrenByName.ContainsKey(element.Name))
            {
                _ChildrenByName[element.Name] = element;
            }
        }

        public void RemoveElement(IConfigurationElement element)
        {
            Guard.ArgumentNotNull(element, "element");
            _Children.Remove(element);
            IConfigurationElement named;
            if (element.Name != null && _ChildrenByName.TryGetValue(element.Name, out named) && ReferenceEquals(named, element))
            {
                _ChildrenByName.Remove(element.Name);
                foreach (IConfigurationElement other in _Children)
                {
                    if (other.Name == element.Name)
                    {
                        _ChildrenByName[element.Name] = other;
                        break;
                    }
                }
            }
        }

        public void RemoveElement(string name)
        {
            IConfigurationElement element = GetElement(name);
            if (element != null)
            {
                RemoveElement(element);
            }
        }

        #endregion

        /// <summary>
        /// Class of a child element read from the XML tag xmlName when the configuration's
        /// typeSection does not name one; null leaves the plain ElementDefinition.
        /// </summary>
        protected internal virtual Type GetChildElementType(string xmlName)
        {
            return null;
        }

        /// <summary>
        /// Called once the element's attributes and children are loaded.
        /// </summary>
        protected internal virtual void OnLoaded()
        {
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the children and empties the element.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_Disposed)
            {
                _Disposed = true;
                foreach (IConfigurationElement child in _Children)
                {
                    IDisposable disposable = child as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                _Children.Clear();
                _ChildrenByName.Clear();
            }
        }

        #endregion
    }
}
