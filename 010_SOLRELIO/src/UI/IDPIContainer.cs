using System;

namespace SOLRELIO.UI
{
    /// <summary>
    /// The application's object container: registered instances and type mappings, resolved by
    /// type and optional name (implemented by SOLRELIO.Core.DPIContainer).
    /// </summary>
    public interface IDPIContainer : IDisposable
    {
        void RegisterInstance(Type t, string name, object instance);
        void RegisterInstance(Type t, object instance);
        void RegisterInstance<TInterface>(string name, TInterface instance);
        void RegisterInstance<TInterface>(TInterface instance);
        void RegisterInstanceWithLifetimeManager(Type t, object instance);
        void RegisterInstanceWithLifetimeManager<TInterface>(string name, TInterface instance);
        void RegisterInstanceWithLifetimeManager<TInterface>(TInterface instance);

        /// <summary>
        /// Maps <paramref name="from"/> to <paramref name="to"/>; the first resolve builds the
        /// object through its constructor and later resolves return the same object.
        /// </summary>
        void RegisterTypeWithLifetimeManager(Type from, Type to);

        object Resolve(Type t, string name);
        object Resolve(Type t);
        T Resolve<T>(string name);
        T Resolve<T>();
    }
}
