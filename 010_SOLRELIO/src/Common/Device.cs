using System;
using System.Linq;
using DPI;
using DPI.Localization;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.UI;

namespace SOLRELIO.Common
{
    /// <summary>
    /// Base of the devices: holds the container and the data source the device reads from, its
    /// FDA configuration, resources and control factory.
    /// </summary>
    public abstract class Device : DPIBase, IDisposable
    {
        /// <summary>
        /// The container the device was built from.
        /// </summary>
        protected IDPIContainer _Container;

        /// <summary>
        /// The data source the device reads and writes through.
        /// </summary>
        protected IDataSource _DataSource;

        /// <summary>
        /// The FDA configuration (variables, enumerations, sections) loaded from
        /// FDADeviceConfigurationPath.
        /// </summary>
        protected FDADeviceConfiguration _FDADeviceConfiguration;

        /// <summary>
        /// The path of the FDA configuration file.
        /// </summary>
        protected string _FDADeviceConfigurationPath;

        private IResourceProvider _ResourceProvider;

        private bool _Disposed;

        /// <summary>
        /// Initializes a new instance of the Device class.
        /// </summary>
        /// <param name="container">The container; the resource provider is taken from it.</param>
        /// <param name="dataSource">The data source the device reads and writes through.</param>
        protected Device(IDPIContainer container, IDataSource dataSource)
        {
            _Container = container;
            _DataSource = dataSource;

            if (_Container != null)
            {
                try
                {
                    _ResourceProvider = _Container.Resolve<IResourceProvider>();
                }
                catch (Exception ex)
                {
                    // A container without a resource provider leaves ResourceProvider null.
                    Log.Error(string.Format("Device: no resource provider registered in the container, {0}", ex.Message));
                }
            }
        }

        #region Properties

        /// <summary>
        /// Gets the identity of the device, the one its data source was given.
        /// </summary>
        public DeviceIdentity Identity
        {
            get { return _DataSource != null ? _DataSource.Identity : null; }
        }

        /// <summary>
        /// Gets the device ID from the identity; null without an identity.
        /// </summary>
        public string DeviceID
        {
            get
            {
                DeviceIdentity identity = Identity;
                return identity != null ? identity.DeviceID : null;
            }
        }

        /// <summary>
        /// Gets the data source.
        /// </summary>
        public IDataSource DataSource
        {
            get { return _DataSource; }
        }

        /// <summary>
        /// Gets the provider of the localized strings.
        /// </summary>
        public IResourceProvider ResourceProvider
        {
            get { return _ResourceProvider; }
        }

        /// <summary>
        /// Gets or sets the factory that builds the device's controls and widgets.
        /// </summary>
        public IControlFactory ControlFactory { get; set; }

        /// <summary>
        /// Gets the FDA configuration; null until InitializeDeviceConfiguration has run.
        /// </summary>
        public FDADeviceConfiguration FDADeviceConfiguration
        {
            get { return _FDADeviceConfiguration; }
        }

        /// <summary>
        /// Gets or sets the path of the FDA configuration file.
        /// </summary>
        public string FDADeviceConfigurationPath
        {
            get { return _FDADeviceConfigurationPath; }
            set { _FDADeviceConfigurationPath = value; }
        }

        #endregion

        /// <summary>
        /// Loads the FDA configuration from FDADeviceConfigurationPath. A failed load is logged and
        /// leaves an empty configuration.
        /// </summary>
        public virtual void InitializeDeviceConfiguration()
        {
            try
            {
                _FDADeviceConfiguration = new FDADeviceConfiguration();
                Log.Info(string.Format("Device->InitializeDeviceConfiguration: Loading FDA Device Configuration {0}", _FDADeviceConfigurationPath));
                if (!_FDADeviceConfiguration.Load(_FDADeviceConfigurationPath))
                {
                    Log.Error(string.Format("Device->InitializeDeviceConfiguration: Failed to load the configuration file {0}", _FDADeviceConfigurationPath));
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Device->InitializeDeviceConfiguration: Exception occured while loading configuration file {0}, {1}", _FDADeviceConfigurationPath, ex));
            }
        }

        #region Read

        /// <summary>
        /// Reads one item.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToRead">The item to read.</param>
        /// <param name="resultValue">The result of the item; null when none came back.</param>
        /// <param name="diagnosticInfo">The diagnostic of the item; null when none came back.</param>
        /// <returns>The status of the read.</returns>
        public StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo)
        {
            resultValue = null;
            diagnosticInfo = null;

            ItemCollection itemsToRead = new ItemCollection();
            itemsToRead.Add(itemToRead);

            ItemValueResultCollection resultValues;
            DiagnosticInfoCollection diagnosticInfoCollection;
            StatusCode code = ReadItems(context, itemsToRead, out resultValues, out diagnosticInfoCollection);

            if (resultValues != null)
            {
                resultValue = resultValues.FirstOrDefault();
            }

            if (diagnosticInfoCollection != null)
            {
                diagnosticInfo = diagnosticInfoCollection.FirstOrDefault();
            }

            return code;
        }

        /// <summary>
        /// Reads the items and returns their results; the status is not returned.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The items to read.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info collection.</param>
        /// <returns>The results of the items that came back.</returns>
        public ItemValueResultCollection ReadSync(OperationContext context, ItemCollection itemsToRead, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            ItemValueResultCollection resultValues;
            ReadItems(context, itemsToRead, out resultValues, out diagnosticInfoCollection);
            return resultValues;
        }

        /// <summary>
        /// Reads through the device's own collection read when the device is an IDevice (a
        /// ClientFDADevice keeps the values it reads), otherwise straight from the data source.
        /// </summary>
        private StatusCode ReadItems(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection resultValues, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            IDevice device = this as IDevice;
            if (device != null)
            {
                return device.Read(context, itemsToRead, out resultValues, out diagnosticInfoCollection);
            }

            if (_DataSource == null)
            {
                resultValues = new ItemValueResultCollection();
                diagnosticInfoCollection = new DiagnosticInfoCollection();
                return StatusCode.Bad;
            }

            return _DataSource.Read(context, itemsToRead, out resultValues, out diagnosticInfoCollection);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the FDA configuration and lets go of the data source, container, resources and
        /// factory; the data source itself belongs to the application and is not disposed here.
        /// </summary>
        /// <param name="disposable">If set to <c>true</c> disposing.</param>
        protected virtual void Dispose(bool disposable)
        {
            if (disposable && !_Disposed)
            {
                _Disposed = true;

                if (_FDADeviceConfiguration != null)
                {
                    _FDADeviceConfiguration.Dispose();
                    _FDADeviceConfiguration = null;
                }

                ControlFactory = null;
                _ResourceProvider = null;
                _DataSource = null;
                _Container = null;
            }
        }

        #endregion
    }
}
