// Replaces Prism v2's Unity bootstrapper (namespace Microsoft.Practices.Composite.UnityExtensions).
// Written from 003 and 005 Bootstrapper.cs and their callers (App: `new Bootstrapper().Run(true)`,
// later `Bootstrapper.Container.Resolve<MainWindow>(name)`). The bootstrapper does not show the
// shell: 005's CreateShell queues Show itself, 003's window shows itself (LaunchMethodWidget).
using System.Windows;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Composite.UnityExtensions
{
    /// <summary>
    /// Starts an application on a Unity container. Run, in this order: create the container,
    /// CreateShell, InitializeModules. The module catalog (GetModuleCatalog) lists no modules here.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        /// <summary>The application's container; null until Run has created it.</summary>
        public IUnityContainer Container { get; private set; }

        /// <param name="useDefaultConfiguration">Prism's switch for its default services; none are needed here.</param>
        public void Run(bool useDefaultConfiguration)
        {
            // The container registers itself as IUnityContainer.
            Container = new UnityContainer();

            // The shell may be null (003 returns null when start-up fails).
            CreateShell();

            InitializeModules();
        }

        protected abstract IModuleCatalog GetModuleCatalog();

        /// <summary>Builds the main window (or returns null); showing it is left to the override.</summary>
        protected abstract DependencyObject CreateShell();

        /// <summary>Starts the catalog's modules: the catalog lists none.</summary>
        protected virtual void InitializeModules()
        {
        }
    }
}
