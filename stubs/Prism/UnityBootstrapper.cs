// Replaces Prism v2's Unity bootstrapper (namespace Microsoft.Practices.Composite.UnityExtensions).
// Written from 003 and 005 Bootstrapper.cs and their callers (App: `new Bootstrapper().Run(true)`,
// later `Bootstrapper.Container.Resolve<MainWindow>(name)`). The bootstrapper does not show the
// shell: 005's CreateShell queues Show itself, 003's window shows itself (LaunchMethodWidget).
using System;
using System.Windows;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Composite.UnityExtensions
{
    /// <summary>
    /// Starts an application on a Unity container. Run, in this order: CreateContainer,
    /// ConfigureContainer (registers the catalog from GetModuleCatalog and, with the default
    /// configuration, the module manager), CreateShell, InitializeModules.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        private bool _UseDefaultConfiguration = true;

        /// <summary>The application's container; null until Run has created it.</summary>
        public IUnityContainer Container { get; private set; }

        public void Run()
        {
            Run(true);
        }

        /// <param name="useDefaultConfiguration">
        /// true: register the default services (the module manager); false: ConfigureContainer
        /// overrides register their own.
        /// </param>
        public void Run(bool useDefaultConfiguration)
        {
            _UseDefaultConfiguration = useDefaultConfiguration;

            Container = CreateContainer();
            if (Container == null)
                throw new InvalidOperationException("CreateContainer returned no container.");

            ConfigureContainer();

            // The shell may be null (003 returns null when start-up fails); modules still start,
            // as in Prism.
            CreateShell();

            InitializeModules();
        }

        protected virtual IUnityContainer CreateContainer()
        {
            // The container registers itself as IUnityContainer.
            return new UnityContainer();
        }

        /// <summary>Registers the module catalog and, with the default configuration, the module manager.</summary>
        protected virtual void ConfigureContainer()
        {
            IModuleCatalog catalog = GetModuleCatalog();
            if (catalog != null)
                Container.RegisterInstance<IModuleCatalog>(catalog, new ContainerControlledLifetimeManager());

            if (_UseDefaultConfiguration)
                Container.RegisterType(typeof(IModuleManager), typeof(ModuleManager), null, new ContainerControlledLifetimeManager());
        }

        /// <summary>The modules to start; none by default.</summary>
        protected virtual IModuleCatalog GetModuleCatalog()
        {
            return null;
        }

        /// <summary>Builds the main window (or returns null); showing it is left to the override.</summary>
        protected abstract DependencyObject CreateShell();

        /// <summary>Starts the catalog's modules through the registered module manager.</summary>
        protected virtual void InitializeModules()
        {
            IModuleManager manager;
            try
            {
                manager = Container.Resolve<IModuleManager>();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("No module manager or module catalog is registered; GetModuleCatalog must return a catalog.", ex);
            }
            manager.Run();
        }
    }
}
