using System;
using SOLRELIO.Network;

namespace DPI.Feature
{
    /// <summary>
    /// Base of the feature handlers named in a device's feature section. A handler is built with
    /// the section entry's value and the device, initialised once (InitializeFeature) and then
    /// asked IsFeatureEnabled(name).
    /// </summary>
    public abstract class FeatureBase : IFeature, IDisposable
    {
        protected IDevice _Device;

        protected string _Value;

        protected FeatureBase(string value, IDevice device)
        {
            _Value = value;
            _Device = device;
        }

        /// <summary>
        /// The value given to the handler by its feature entry.
        /// </summary>
        public string Value
        {
            get { return _Value; }
        }

        /// <summary>
        /// Works out the feature state from the device; does nothing unless overridden.
        /// </summary>
        public virtual void InitializeFeature()
        {
        }

        /// <summary>
        /// False unless a handler answers otherwise. Handlers that declare their own (non-override)
        /// IsFeatureEnabled are called through it by the FeatureManager.
        /// </summary>
        public virtual bool IsFeatureEnabled(string name)
        {
            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _Device = null;
            }
        }
    }
}
