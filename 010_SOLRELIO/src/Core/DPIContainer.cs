/*
 * Wraps a Unity container so that every registration goes through a
 * ContainerControlledLifetimeManager, giving one shared instance per registered type and name.
 * Each manager made is also kept in a list; on disposal each has RemoveValue called, the list is
 * cleared, and the Unity container is disposed and dropped. The Resolve overloads pass straight to
 * Unity, by type or by type and name. RegisterInstance and RegisterInstanceWithLifetimeManager
 * overloads with matching parameters do the same work, so either name gives the same result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Practices.Unity;
using SOLRELIO.UI;


namespace SOLRELIO.Core
{

    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity.UnityContainer.RegisterInstance(System.Type,System.String,System.Object)")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity.UnityContainer.RegisterInstance(System.Type,System.String,System.Object)")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity.UnityContainer.RegisterInstance(System.Type,System.String,System.Object)")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity.UnityContainer.RegisterInstance(System.Type,System.Object)")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity.UnityContainer.RegisterInstance(System.Type,System.Object)")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity.UnityContainer.RegisterInstance(System.Type,System.Object)")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity.UnityContainer.RegisterInstance<TInterface>(System.String,TInterface)")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity.UnityContainer.RegisterInstance<TInterface>(System.String,TInterface,Microsoft.Practices.Unity.LifetimeManager)")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity.UnityContainer.RegisterInstance<TInterface>(System.String,TInterface)")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity.UnityContainer.RegisterInstance<TInterface>(TInterface)")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity.UnityContainer.RegisterInstance<TInterface>(TInterface)")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity.UnityContainer.RegisterInstance<TInterface>(TInterface,DPI.Common.LifetimeManager)")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity.UnityContainer.RegisterInstance<TInterface>(TInterface)")]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class DPIContainer : IDPIContainer, IDisposable
    {

        #region Member Variables
        // The wrapped container, either supplied by the caller or created by the parameterless
        // constructor; Dispose disposes it in both cases.
        private IUnityContainer _UnityContainer;

        //This will store all the lifetime managers created for the instances so that when the container
        //is disposed the lifetime manager can be removed from the value
        private List<LifetimeManager> _LifetimeManager = new List<LifetimeManager>();
        #endregion


        #region Constructors...
        // The caller's container is disposed along with this wrapper, so it should not be shared
        // with code that outlives it.
        public DPIContainer(IUnityContainer unityContainer)
        {
            _UnityContainer = unityContainer;
        }
        public DPIContainer()
        {
            _UnityContainer = new UnityContainer();
        }

        #endregion

        #region Public Methods
        // Unity keeps separate entries for one type under different names; Resolve(t, name) with
        // the same name finds this instance.
        public void RegisterInstance(Type t, string name, object instance)
        {
            LifetimeManager lifetimeManager = new ContainerControlledLifetimeManager();
            _LifetimeManager.Add(lifetimeManager);
            _UnityContainer.RegisterInstance(t, name, instance, lifetimeManager);
        }

        // Registers under the type alone, the default entry that Resolve(t) returns.
        public void RegisterInstance(Type t, object instance)
        {
            LifetimeManager lifetimeManager = new ContainerControlledLifetimeManager();
            _LifetimeManager.Add(lifetimeManager);
            _UnityContainer.RegisterInstance(t, instance, lifetimeManager);
        }

        // The registration key is TInterface as chosen at the call, not the object's runtime type:
        // RegisterInstance<IDPIPackage>(package) is found by Resolve<IDPIPackage>(), not by
        // Resolve<DPIPackage>().
        public void RegisterInstance<TInterface>(string name, TInterface instance)
        {
            LifetimeManager lifetimeManager = new ContainerControlledLifetimeManager();
            _LifetimeManager.Add(lifetimeManager);
            _UnityContainer.RegisterInstance(name, instance, lifetimeManager);
        }

        public void RegisterInstance<TInterface>(TInterface instance)
        {
            LifetimeManager lifetimeManager = new ContainerControlledLifetimeManager();
            _LifetimeManager.Add(lifetimeManager);
            _UnityContainer.RegisterInstance(instance, lifetimeManager);
        }

        // Same steps as RegisterInstance(Type, object).
        public void RegisterInstanceWithLifetimeManager(Type t, object instance)
        {
            LifetimeManager lifetimeManager = new ContainerControlledLifetimeManager();
            _LifetimeManager.Add(lifetimeManager);
            _UnityContainer.RegisterInstance(t, instance, lifetimeManager);
           
        }
        // Same steps as RegisterInstance<TInterface>(string, TInterface).
        public void RegisterInstanceWithLifetimeManager<TInterface>(string name, TInterface instance)
        {
            LifetimeManager lifetimeManager = new ContainerControlledLifetimeManager();

            _LifetimeManager.Add(lifetimeManager);
          
            _UnityContainer.RegisterInstance(name, instance, lifetimeManager);
        }
        // Same steps as RegisterInstance<TInterface>(TInterface); DPIApplication uses this form
        // for its services.
        public void RegisterInstanceWithLifetimeManager<TInterface>(TInterface instance)
        {
            LifetimeManager lifetimeManager = new ContainerControlledLifetimeManager();
    
            _LifetimeManager.Add(lifetimeManager);
            _UnityContainer.RegisterInstance(instance, lifetimeManager);

           
        }
        // Maps one type to another with a container-controlled lifetime: the first Resolve of from
        // builds a to, and later resolves return that same object.
        public void RegisterTypeWithLifetimeManager(Type from, Type to)
        {
            LifetimeManager lifetimeManager = new ContainerControlledLifetimeManager();

            _LifetimeManager.Add(lifetimeManager);

            _UnityContainer.RegisterType(from, to, lifetimeManager);

         

        }
        // Unity raises ResolutionFailedException when the requested type can't be built.
        public object Resolve(Type t, string name)
        {
            return _UnityContainer.Resolve(t, name);
        }
        public object Resolve(Type t)
        {
            return _UnityContainer.Resolve(t);
        }
        public T Resolve<T>(string name)
        {
            return _UnityContainer.Resolve<T>(name);
        }

        public T Resolve<T>()
        {
            return _UnityContainer.Resolve<T>();
        }


        #endregion
        #region IDisposable Members
        // Set by Dispose(bool), it makes any later Dispose() call return at once.
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        private bool _IsDisposed; //To detect Redundant Calls 
        public void Dispose()
        {
            if (_IsDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);

        }

        protected virtual void Dispose(bool disposable)
        {
               
            // The flag is set before cleanup, so a second Dispose() finds it and does nothing.
            _IsDisposed = true;

            if (disposable)
            {
                // Each stored manager has its value removed before the Unity container itself is
                // disposed.
                foreach (LifetimeManager lifetimeManager in _LifetimeManager)
                {
                    lifetimeManager.RemoveValue();
                }
                _LifetimeManager.Clear();
                
                _UnityContainer.Dispose();
                _UnityContainer = null;
            }


        }
        #endregion
    }
}
