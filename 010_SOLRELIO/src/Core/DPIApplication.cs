/*
 * Base for an application that creates its shared services in the constructor and publishes them
 * through a dependency container. The constructor makes the container, a package rooted at the
 * given path, a resource provider over that package and a device registry, then registers the
 * application, registry, container, package and provider as single instances so other code can
 * resolve them by type. Subclasses supply BuildDevice; Device and DataSource start null and are
 * set through their properties. Dispose releases the container once and drops the references tied
 * to it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using SOLRELIO.Common;
using SOLRELIO.Network;
using DPI.Util;
using DPI.Feature;
using SOLRELIO.Connection;
using SOLRELIO.Configuration;
using SOLRELIO.UI;
using DPI.Localization;

namespace SOLRELIO.Core
{
    [SuppressMessage("Microsoft.Design", "CA2214:DoNotCallOverridableMethodsInConstructors")]



    /// <summary>
    /// Abstract class to build a DPI application
    /// </summary>
    public abstract class DPIApplication : IDPIApplication, IDisposable
    {
        // Variables
        protected IDevice _Device;
        protected IDataSource _DataSource;
        protected IDPIPackage _Package;
        protected IResourceProvider _ResourceProvider;
        protected DeviceRegistry _DeviceRegistry;


        /// <summary>
        /// Created first in the constructor, since every service below is registered into it.
        /// </summary>
        public IDPIContainer Container { get; set; }

        /// <summary>
        /// Abstract Method to build a device
        /// </summary>
        /// <returns></returns>
        public abstract bool BuildDevice();

        /// <summary>
        /// Default Langauge ID US
        /// </summary>
        protected int _LanguageID = 1033;

        //Constructors
        public DPIApplication(string absolutePath, int languageID = 1033)
        {
            Container = new DPIContainer();
            _Package = new DPIPackage(absolutePath);
            _LanguageID = languageID;
        
            // Made after the package because it is given that package through its Package
            // property.
            _ResourceProvider = new ResourceProvider()
            {
                Package = this._Package
            };

            // The registry is built over the same package, so both read files from one application
            // folder.
            _DeviceRegistry = new DeviceRegistry(_Package);

            // Registered only after every service exists; each later resolve of these types
            // returns these same objects.
            Container.RegisterInstanceWithLifetimeManager<IDPIApplication>(this);
            Container.RegisterInstanceWithLifetimeManager<DeviceRegistry>(_DeviceRegistry);
            Container.RegisterInstanceWithLifetimeManager<IDPIContainer>(Container);
            Container.RegisterInstanceWithLifetimeManager<IDPIPackage>(_Package);
            Container.RegisterInstanceWithLifetimeManager<IResourceProvider>(_ResourceProvider);



        }

        #region Public Property

        public IDevice Device
        {
            get { return _Device; }
            set { _Device = value; }
        }

        public IDataSource DataSource
        {
            get { return _DataSource; }
            set { _DataSource = value; }
        }

        public IDPIPackage Package
        {
            get { return _Package; }
            set { _Package = value; }
        }

        public IResourceProvider ResourceProvider
        {
            get { return _ResourceProvider; }
            set { _ResourceProvider = value; }
        }

        public DeviceRegistry DeviceRegistry
        {
            get { return _DeviceRegistry; }
            set { _DeviceRegistry = value; }
        }

        #endregion
        private bool _ObjectDisposed;
        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs once, guarded by _ObjectDisposed; only when a container is present are the
        /// registry, device and data source references cleared, while the package and resource
        /// provider are kept.
        /// </summary>
        protected virtual void Dispose(bool disposable)
        {
            if (disposable && !_ObjectDisposed)
            {
                _ObjectDisposed = true;
                if (Container != null)
                {
                    Container.Dispose();
                    Container = null;

                    _DeviceRegistry = null;


                    _Device = null;
                    _DataSource = null;
                }
            }
        }
        #endregion
    }
}
