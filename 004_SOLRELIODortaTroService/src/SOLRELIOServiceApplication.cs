/*
 * Application object for the service, built on DPIApplication. BuildDevice takes the first
 * configured device definition, resolves its client device type through the container and
 * initializes the resulting device. Callers share the instance through AddReference and
 * RemoveReference, and the object disposes itself once the count drops to zero or below.
 */
using System;
using System.Reflection;
using SOLRELIO.DortaTro.WPFCore;
using DPI.Util;
using System.Linq;

using SOLRELIO.Core;
using SOLRELIO.Common;
using SOLRELIO.Network;


namespace SOLRELIO.DortaTro.Service
{
    /*
        This is the class implements the SOLRELIO's Application Class 
    */
    internal class SOLRELIOServiceApplication : DPIApplication
    {
        private int _ReferenceCount = 0;

        public int ReferenceCount
        {
            get
            {
                return _ReferenceCount;
            }
        }

        public string AMSDeviceTag
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true once the device has been built and registered. Uses the
        /// first device definition only and throws if the list is empty.
        /// </summary>
        public override bool BuildDevice()
        {
            DeviceDefinition deviceDefn = DeviceRegistry.Configuration.DeviceDefinitionList.FirstOrDefault();

            bool success = false;
            string uiDeviceType = deviceDefn.UIDeviceDefinition.Type;
            string uiDeviceConfigPath = deviceDefn.UIDeviceDefinition.ConfigurationPath;

            string clientDeviceType = deviceDefn.ClientDeviceDefinition.Type;
            string clientDeviceConfigPath = deviceDefn.ClientDeviceDefinition.ConfigurationPath;

            Type objectType = null;
            Assembly objectTypeAssembly = null;

            // Only the client device type is loaded as the implementation; the UI definition
            // contributes just its configuration path.
            TypeLoader.Load(clientDeviceType, out objectType, out objectTypeAssembly);

            if (objectType == null)
            {
                DPI.Log.WriteErrorMessage(String.Format("MeterVerificationApplication::BuildDevice: Failed to get the object type for {0}", clientDeviceType));
                // Returns false without registering anything when the type name cannot be loaded.
                return success;
            }

            // The definition is registered before Resolve, so the container has it available when
            // it builds the IDevice.
            this.Container.RegisterInstance<DeviceDefinition>(deviceDefn);
            this.Container.RegisterTypeWithLifetimeManager(typeof(IDevice), objectType);
            this._Device = this.Container.Resolve<IDevice>();

            if (this._Device != null)
            {
                // The UI definition's path goes to DeviceConfigurationPath and the client
                // definition's path to FDADeviceConfigurationPath, both resolved through the
                // package.
                this._Device.DeviceConfigurationPath = this.Package.GetFileAbsoultePath(uiDeviceConfigPath);
                this._Device.FDADeviceConfigurationPath = this.Package.GetFileAbsoultePath(clientDeviceConfigPath);

                this._Device.Initialize();
                // Registered under the definition's Name only after Initialize, so named lookups
                // find an initialized device.
                this.Container.RegisterInstance<IDevice>(deviceDefn.Name, this._Device);
                success = true;
            }

            return success;
        }

       public SOLRELIOServiceApplication(string absolutePath, int languageID = 1033)
            : base(absolutePath, languageID)
        {
            _ReferenceCount = 0;
        }

        public void AddReference()
        {
            _ReferenceCount++;
        }

        /// <summary>
        /// Every call that leaves the count at zero or below disposes the object. After two
        /// AddReference calls, the second RemoveReference disposes; a RemoveReference with no prior
        /// AddReference disposes at once.
        /// </summary>
        public void RemoveReference()
        {
            _ReferenceCount--;

            if (_ReferenceCount <= 0)
            {
                this.Dispose(true);
            }
        }
    }

}
