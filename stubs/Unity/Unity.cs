// Stand-in for Microsoft.Practices.Unity (the Unity 2 API this project was written against): only
// the members this project calls. Every call hands on to the NuGet package Unity 5 (namespace
// Unity), which does the registration and lifetime work; mapped types are built through their
// greediest constructor here.
using System;
using System.Linq;
using System.Reflection;

namespace Microsoft.Practices.Unity
{
    /// <summary>Decides how long a registered object is kept; wraps a Unity 5 lifetime manager.</summary>
    public abstract class LifetimeManager
    {
        private readonly global::Unity.Lifetime.LifetimeManager _Inner;

        protected LifetimeManager(global::Unity.Lifetime.LifetimeManager inner)
        {
            _Inner = inner;
        }

        internal global::Unity.Lifetime.LifetimeManager Inner
        {
            get { return _Inner; }
        }

        /// <summary>Lets go of the held object (disposing it where the lifetime owns it).</summary>
        public virtual void RemoveValue()
        {
            _Inner.RemoveValue();
        }
    }

    /// <summary>One object per registration, held (and disposed) by the container.</summary>
    public class ContainerControlledLifetimeManager : LifetimeManager
    {
        public ContainerControlledLifetimeManager()
            : base(new global::Unity.Lifetime.ContainerControlledLifetimeManager())
        {
        }
    }

    public interface IUnityContainer : IDisposable
    {
        /// <summary>Maps <paramref name="from"/> to <paramref name="to"/>; a null lifetime manager builds anew on each resolve.</summary>
        IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager);

        IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetimeManager);

        /// <summary>Returns the registered object, or builds the mapped type through its constructor.</summary>
        object Resolve(Type t, string name);
    }

    public class UnityContainer : IUnityContainer
    {
        private readonly global::Unity.IUnityContainer _Inner = new global::Unity.UnityContainer();

        public UnityContainer()
        {
            // A constructor that asks for the container gets this wrapper.
            _Inner.RegisterInstance(typeof(IUnityContainer), null, this, new global::Unity.Lifetime.ExternallyControlledLifetimeManager());
        }

        public IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager)
        {
            if (to == null)
                throw new ArgumentNullException("to");
            global::Unity.Lifetime.IFactoryLifetimeManager lifetime = null;
            if (lifetimeManager != null)
            {
                lifetime = lifetimeManager.Inner as global::Unity.Lifetime.IFactoryLifetimeManager;
                if (lifetime == null)
                    throw new ArgumentException("This lifetime manager cannot be used with a type registration.", "lifetimeManager");
            }
            // Built here through the greediest constructor, as Unity 2 did: Unity 5 would also read
            // every method signature of the type, which fails under Mono for a device class whose
            // methods name WPF types.
            _Inner.RegisterFactory(from ?? to, name, (container, type, registrationName) => Build(to), lifetime);
            return this;
        }

        private object Build(Type type)
        {
            ConstructorInfo constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            object[] arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType, null)).ToArray();
            return constructor.Invoke(arguments);
        }

        public IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetimeManager)
        {
            if (t == null)
                throw new ArgumentNullException("t");
            global::Unity.Lifetime.IInstanceLifetimeManager lifetime = null;
            if (lifetimeManager != null)
            {
                lifetime = lifetimeManager.Inner as global::Unity.Lifetime.IInstanceLifetimeManager;
                if (lifetime == null)
                    throw new ArgumentException("This lifetime manager cannot be used with an instance registration.", "lifetimeManager");
            }
            _Inner.RegisterInstance(t, name, instance, lifetime ?? new global::Unity.Lifetime.ContainerControlledLifetimeManager());
            return this;
        }

        public object Resolve(Type t, string name)
        {
            return _Inner.Resolve(t, name);
        }

        public void Dispose()
        {
            _Inner.Dispose();
        }
    }

    /// <summary>The generic and shorter call forms, all reduced to the three container calls.</summary>
    public static class UnityContainerExtensions
    {
        public static IUnityContainer RegisterType<T>(this IUnityContainer container, LifetimeManager lifetimeManager)
        {
            return container.RegisterType(typeof(T), typeof(T), null, lifetimeManager);
        }

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container) where TTo : TFrom
        {
            return container.RegisterType(typeof(TFrom), typeof(TTo), null, null);
        }

        public static IUnityContainer RegisterType(this IUnityContainer container, Type from, Type to, LifetimeManager lifetimeManager)
        {
            return container.RegisterType(from, to, null, lifetimeManager);
        }

        public static IUnityContainer RegisterInstance(this IUnityContainer container, Type t, object instance, LifetimeManager lifetimeManager)
        {
            return container.RegisterInstance(t, null, instance, lifetimeManager);
        }

        public static IUnityContainer RegisterInstance<T>(this IUnityContainer container, string name, T instance, LifetimeManager lifetimeManager)
        {
            return container.RegisterInstance(typeof(T), name, instance, lifetimeManager);
        }

        public static IUnityContainer RegisterInstance<T>(this IUnityContainer container, T instance, LifetimeManager lifetimeManager)
        {
            return container.RegisterInstance(typeof(T), null, instance, lifetimeManager);
        }

        public static object Resolve(this IUnityContainer container, Type t)
        {
            return container.Resolve(t, null);
        }

        public static T Resolve<T>(this IUnityContainer container)
        {
            return (T)container.Resolve(typeof(T), null);
        }

        public static T Resolve<T>(this IUnityContainer container, string name)
        {
            return (T)container.Resolve(typeof(T), name);
        }
    }
}
