using DPI;
using System;
using SOLRELIO.DortaTro;
using SOLRELIO.Client;
using DPI.Util;
using SOLRELIO.Network;
using System.Windows;
using SOLRELIO.Common;
using SOLRELIO.Data;
using DPI.Windows;

namespace MeterVerification
{
    /// <summary>
    /// This class provides a hart server specific implementation of the DPIApplication class
    /// </summary>
    public class MeterVerificationApplication : SnapOnApplication
    {
        #region "Variables"

        protected AMSChannelMaster _Channel;  

        #endregion

        public AMSDeviceIdentity _Identity { get; set; }

        /// <summary>
        /// The verification store the wizard reads and writes.
        /// </summary>
        public static DalraLor.MeterVerificationContext MeterVerificationContext = new DalraLor.MeterVerificationContext();

        /// <summary>
        /// Set when the program closes; the wizard's worker loops end on it.
        /// </summary>
        public static bool Exit = false;

        /// <summary>
        /// This is the constructor of the hart server application class, it initializes
        /// all internal objects
        /// </summary>
        public MeterVerificationApplication(AMSDeviceIdentity deviceIdentity, string absPath, int langId)
            : base(absPath, langId)
        {
            //Identity object is an object as input to application in our scenario
            _Identity = deviceIdentity;
            Log.Debug("Initialized MeterVerificationApplication.MeterVerificationApplication");

        }

        /// <summary>
        /// This method used to start the server their by initializing the server.
        /// </summary>
        /// <returns></returns>
        public override bool StartOPCServer()
        {
            Log.Debug("Enter MeterVerificationApplication.StartOPCServer");
            // The channel is bound to the device ID before connecting to the plant server. On
            // failure the user is shown an error and startup returns false.
            _Channel = new AMSChannelMaster(_Identity.AMSDeviceID);

            if (!_Channel.Connect(_Identity.PlantServer))
            {
                ShowError("Server_Failed_to_start");
                return false;
            }

            Log.Info("OPC server Started Successfully");

            Log.Debug("Exit MeterVerificationApplication.StartOPCServer");
            return true;
        }

        /// <summary>
        /// This method used to initialize the datasource
        /// </summary>
        /// <returns></returns>
        public override bool InitializeDataSource()
        {
            Log.Debug("Enter MeterVerificationApplication.InitializeDataSource");
            try
            {

                NamedProperties properties = new NamedProperties();

                IAMSDataSource dataSource = null;
                if (_Identity == null)
                {
                    Log.Debug("_Identity null, Exit MeterVerificationApplication.InitializeDataSource");
                    return false;
                }

                Log.Debug("MeterVerificationApplication.InitializeDataSource: Verifying Device Type");
                // Only "hart" and "ff" (case-insensitive) produce a data source; any other type
                // returns false at the null check below. A null DeviceType throws and returns
                // false via the catch.
                if (_Identity.DeviceType.ToLower() == "hart")
                {
                    properties["CONNECTION_TYPE"] = "dpi.SnapOn.Hart";
                    dataSource = new AMSHartDataSource(properties, this);
                }
                else if (_Identity.DeviceType.ToLower() == "ff")
                {
                    properties["CONNECTION_TYPE"] = "dpi.SnapOn.Fieldbus";
                    dataSource = new AMSDataSource(properties, this);
                }

                if (dataSource == null)
                {
                    Log.Debug("dataSource is null, Exit MeterVerificationApplication.InitializeDataSource");
                    return false;
                }

                if (DeviceRegistry == null)
                {
                    Log.Debug("DeviceRegistry is null, Exit MeterVerificationApplication.InitializeDataSource ");
                    return false;
                }

                if (DeviceRegistry.Configuration == null)
                {
                    Log.Debug("DeviceRegistry.Configuration is null, Exit MeterVerificationApplication.InitializeDataSource ");
                    return false;
                }

                Log.Debug("MeterVerificationApplication.InitializeDataSource: Getting device definition");

                // Get device definition from SmartDeviceRegistry
                _DeviceDefinition = DeviceRegistry.Configuration.GetDeviceDefinition(
                                    _Identity.VendorCode.ToString(),
                                    _Identity.DeviceTypeCode.ToString(),
                                    _Identity.SoftwareRevision.ToString(),
                                    _Identity.DeviceType.ToLower());

                // Falls back to a container-resolved definition when the registry has no entry for
                // this vendor, type and revision.
                if (_DeviceDefinition == null)
                {
                    _DeviceDefinition = Container.Resolve<DeviceDefinition>();
                }

                if (_DeviceDefinition == null)
                {
                    Log.Debug(string.Format("Device definition not found in DeviceRegistry Configuration file, Device Type = {0}, SoftwareRevision = {1}",
                        _Identity.DeviceTypeCode.ToString(), _Identity.SoftwareRevision.ToString()));

                    Log.Debug("Exit MeterVerificationApplication.InitializeDataSource");

                    return false;
                }

                // Get the data source definition for the specific connection type
                DataSourceDefinition dsDefinition = _DeviceDefinition.GetDataSource(properties["CONNECTION_TYPE"]);
                if (dsDefinition == null)
                {
                    Log.Debug("Data Source Definition null, Exit MeterVerificationApplication.InitializeDataSource");
                    return false;
                }

                Log.Debug("MeterVerificationApplication.InitializeDataSource: Initializing DataSource with Device Definition object");

                // Initialize the data source with the device definition
                dataSource.Initialize(_DeviceDefinition);

                // Set the configuration path to the selected Data Source Definition
                dataSource.ConfigurationPath = _Package.GetFileAbsoultePath(dsDefinition.ConfigurationPath);

                // Set the device configuration path to the DD Configuration of the device.
                dataSource.DDConfigurationPath = _Package.GetFileAbsoultePath(_DeviceDefinition.ClientDeviceDefinition.DeviceConfigurationPath);

                Log.Debug("MeterVerificationApplication.InitializeDataSource: Initializing DataSource with Channel object");

                // Now initialize the data source with the property  
                dataSource.Initialize(this._Channel);


                //Set the Vendor Name and manufacture code if it is not available in Identity
                _Identity.VendorCode = Convert.ToInt32(_DeviceDefinition.VendorCode);
                _Identity.VendorName = _DeviceDefinition.Vendor;
                _Identity.DeviceTypeCode = Convert.ToInt32(_DeviceDefinition.DeviceTypeCode);

                //Fill the four devices properties in the identity object
                //Important - for now, only one port is supported
                _Identity.Port = "PORT";

                // The device name and model both come from the definition label, translated
                // through the loaded resources. CheckDeviceValidity may later replace the name.
                _Identity.DeviceName = _Identity.DeviceModel = this.ResourceProvider
                    .GetString(this._DeviceDefinition.Label);

                dataSource.Identity = _Identity;

                // Set the data source.
                this.DataSource = dataSource;

                // The cast reads the DataSource property, so the assignment above must come first.
                if (_Identity.DeviceType.ToLower() == "hart")
                {
                    (DataSource as AMSHartDataSource).AddRawHartCmd();
                }

                // Register the data source with the container for use in Device
                Log.Debug("MeterVerificationApplication.InitializeDataSource: Registering datasource to Container");
                // BuildDevice resolves IDevice from the same container, so the data source must be
                // registered before it runs.
                Container.RegisterInstance<IDataSource>(this.DataSource);

            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured in MeterVerificationApplication.InitializeDataSource ", ex);
                return false;
            }

            Log.Debug("Exit MeterVerificationApplication.InitializeDataSource");
            return true;
        }

        /// <summary>
        /// This method will load application's resource file
        /// </summary>
        public override void LoadResourceFile()
        {
            Log.Debug("Enter MeterVerificationApplication.LoadResourceFile");
            //Load the Resource of the specified language
            string resourceFileName = _Package.GetFileAbsoultePath(string.Format(@"AppData\Languages\{0}\Application.lang", this._LanguageID));
            if (!_ResourceProvider.Load(resourceFileName))
            {
                Log.WriteErrorMessage(String.Format(@"MeterVerificationApplication::BuildDevice: Failed to load the resource file for the language ID {0}", this._LanguageID));
            }
            else
            {
                // Button labels are only replaced when the resource file loaded; otherwise they
                // keep their previous values.
                ApplyMsgBoxLables();
            }
            Log.Debug("Exit MeterVerificationApplication.LoadResourceFile");
        }

        /// <summary> 
        /// This method will build the device. 
        /// This method is the applications responsibility to construct and build 
        /// a device and register it with container to have the services function 
        /// with the device.Please note,this method always follows InitializeDataSource, 
        /// hence, reference to data source will be available already. 
        /// </summary> 
        public override bool BuildDevice()
        {
            Log.Debug("Enter MeterVerificationApplication.BuildDevice");

            try
            {
                string uiDeviceType = this._DeviceDefinition.UIDeviceDefinition.Type;
                string uiDeviceConfigPath = this._DeviceDefinition.UIDeviceDefinition.ConfigurationPath;
                string clientDeviceType = this._DeviceDefinition.ClientDeviceDefinition.Type;
                string clientDeviceConfigPath = this._DeviceDefinition.ClientDeviceDefinition.ConfigurationPath;

                Type deviceType = null;
                System.Reflection.Assembly assembly = null;
                // Get the type of the clientDevice from the definition
                TypeLoader.Load(clientDeviceType, out deviceType, out assembly);
                if (deviceType == null)
                {
                    Log.WriteErrorMessage(String.Format(@"MeterVerificationApplication::BuildDevice: Failed to get the object type for {0}", clientDeviceType));
                    return false;
                }

                // Registered before resolving IDevice so the device type can receive this
                // definition from the container.
                this.Container.RegisterInstance<DeviceDefinition>(this._DeviceDefinition);
                //Register the clientdevice type to IDeviceObject, will allow to use it generically
                this.Container.RegisterTypeWithLifetimeManager(typeof(IDevice), deviceType);
                //Now resolve IDeviceClientObject, to have an instance of clientDeviceType
                this._Device = this.Container.Resolve<IDevice>();



                // If no device is resolved, setup is skipped but the method still returns true.
                if (this._Device != null)
                {
                    //Set the device configuration paths to the objects
                    this._Device.DeviceConfigurationPath = this.Package.GetFileAbsoultePath(uiDeviceConfigPath);
                    this._Device.FDADeviceConfigurationPath = this.Package.GetFileAbsoultePath(clientDeviceConfigPath);

                    // Initialize the device to build the components at client side
                    this._Device.Initialize();


                    // Registered under the definition's name so the device can be looked up by
                    // name as well as by type.
                    this.Container.RegisterInstance<IDevice>(this._DeviceDefinition.Name, this._Device);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured in OnStartup ", ex);
                return false;
            }

            Log.Debug("Exit MeterVerificationApplication.BuildDevice");
            return true;
        }

        
        /// <summary>
        /// Shows the error text of that resource key. Kept apart from the start-up steps so they
        /// also run where WPF is missing (only a failure then reaches the message box).
        /// </summary>
        private void ShowError(string key)
        {
            DPIMessageBox.Show(_ResourceProvider.GetString(key), _ResourceProvider.GetString("MVSnapOnVersion"), DPIMessageBoxButtons.OK, MessageBoxImage.Error);
        }

        public override bool CheckDeviceValidity()
        {
            Log.Debug("Enter MeterVerificationApplication.CheckDeviceValidity");
            bool validated = false;
            try
            {
                
                int deviceVendorTypeCode = 0;
                int deviceValidityCode = 0;

                // If _Device is not a SnapOnDevice, this is null, and the later use throws into
                // the catch, which returns false.
                SnapOnDevice device = _Device as SnapOnDevice;

                Item vendorTypeItem = new Item("DeviceTypeCode");
                ItemValueResult vendorTypeResult = null;
                DiagnosticInfo diagnostics = null;

                // The code stays 0 on a failed read or a null value, and 0 is treated as "not
                // connected".
                if (StatusCode.IsGood(Device.Read(new OperationContext(), vendorTypeItem, out vendorTypeResult, out diagnostics)))
                {
                    if (vendorTypeResult != null && vendorTypeResult.Value != null)
                    {
                        deviceVendorTypeCode = Convert.ToInt32(vendorTypeResult.Value);
                    }
                }

                //  Check for device connection
                if (deviceVendorTypeCode == 0)
                {
                    ShowError("Failed_To_Connect");
                    Log.Error("Failed to connect to the device!");
                    return false;
                }

                //  Check for feature key enabled    
                ItemCollection validityVarCollection = null;
                // _Identity.DeviceTypeCode was overwritten from the device definition in
                // InitializeDataSource, so the group is chosen by the definition's code, not the
                // caller's.
                if (_Identity.DeviceTypeCode == 8006 ||
                    _Identity.DeviceTypeCode == 8007 ||
                    _Identity.DeviceTypeCode == 22272 ||
                    _Identity.DeviceTypeCode == 8012)
                {
                    validityVarCollection = device.GetItemCollectionFromGroup("Device_5700Analog_ValidityVars");
                }
                else if (_Identity.DeviceTypeCode == 8011)
                {
                    validityVarCollection = device.GetItemCollectionFromGroup("Device4200ValidityVars");
                }
                else
                {
                    validityVarCollection = device.GetItemCollectionFromGroup("DeviceValidityVars");
                }


                ItemValueResultCollection validityResultCollection = null;
                DiagnosticInfoCollection validityDiagnostics = null;
                device.Read(new OperationContext(), validityVarCollection, out validityResultCollection, out validityDiagnostics);

                object firmwareRevision = validityResultCollection["TransmitterSoftwareRevision"].Value;
                if (firmwareRevision != null)
                {
                    Log.Debug("CheckDeviceValidity: TransmitterSoftwareRevision = " + Convert.ToInt16(firmwareRevision));
                }

                // These device types, plus 8011, carry a permanent and a temporary license word.
                // The feature counts as licensed if either word has the mask bit set. For example,
                // HART with permanent = 2048 gives 2048 & 2048 != 0, so FeatureKey = 2048.
                if (device.Identity.DeviceTypeCode == 8006 || 
                    device.Identity.DeviceTypeCode == 8007 ||
                    device.Identity.DeviceTypeCode == 22272 || 
                    device.Identity.DeviceTypeCode == 8011 ||
                    device.Identity.DeviceTypeCode == 8012)
                {
                    uint featureCodePermanentLicense = 0;
                    uint featureCodeTemporaryLicense = 0;
                    object licensePermanentObject = validityResultCollection["FeatureKeyCodePermanentLicense"].Value;
                    if (licensePermanentObject != null)
                    {
                        featureCodePermanentLicense = Convert.ToUInt32(licensePermanentObject);
                    }

                    object licenseTemporaryObject = validityResultCollection["FeatureKeyCodeLicense"].Value;
                    if (licenseTemporaryObject != null)
                    {
                        featureCodeTemporaryLicense = Convert.ToUInt32(licenseTemporaryObject);
                    }

                    // The mask is 4096 for "ff" and 2048 for every other device type. It is reused
                    // below as the code passed to IsMeterVerificationEnabled.
                    deviceValidityCode = _Identity.DeviceType.ToLower() == "ff" ? 4096 : 2048;

                    if ((featureCodePermanentLicense & deviceValidityCode) != 0 ||
                        (featureCodeTemporaryLicense & deviceValidityCode) != 0)
                    {
                        _Identity.FeatureKey = deviceValidityCode;
                    }
                    else
                    {
                        _Identity.FeatureKey = 0;
                        // Clearing the code makes IsMeterVerificationEnabled return false, so only
                        // the IsMCSupported feature can still let the device through.
                        deviceValidityCode = 0;
                    }
                }
                else
                {
                    // Other device types report a single FeatureKeyCode. A value outside the Int16
                    // range throws, which ends in the catch and returns false.
                    if (validityResultCollection["FeatureKeyCode"].Value != null)
                    {
                        deviceValidityCode = Convert.ToInt16(validityResultCollection["FeatureKeyCode"].Value);
                    }
                }
                //For 3051S and 3051SFx devices, skip validation since all devices will have MC Enabled
                if ((!_Device.IsFeatureEnabled("IsMCSupported")) && (!IsMeterVerificationEnabled(deviceValidityCode)))
                {
                    ShowError("MV_not_enabled");
                    Log.Error("Meter Verification not enabled!");
                    return false;
                }

                // check if 3051, 3051S, 3051SFx, then is ECP connect
                if (validityResultCollection.Contains("DeviceTypeCodeForAttachedCore"))
                {

                    object attachedCoreDeviceTypeObject = validityResultCollection["DeviceTypeCodeForAttachedCore"].Value;

                    if (attachedCoreDeviceTypeObject != null)
                    {
                        //Get device type codes to check for ECP and 3051S with E-flex
                        int productDeviceTypeCode = device.Identity.DeviceTypeCode;
                        int aedDeviceTypeCode = Convert.ToInt16(attachedCoreDeviceTypeObject);
                        // Fails only when neither the product code is 52 nor the attached core
                        // code is 50; either match passes. If the item is absent or null, the
                        // check is skipped.
                        if (productDeviceTypeCode != 52 &&
                            aedDeviceTypeCode != 50)
                        {
                            ShowError("ecp_not_connected");
                            Log.Error("ECP not connected!");
                            return false;
                        }
                    }
                }

                // From here on the device counts as valid. Any exception in the identity reads
                // below is caught and the method still returns true, so these reads are best
                // effort.
                validated = true;


                object deviceID = validityResultCollection["DeviceID"].Value;
                if (deviceID != null)
                {
                    _Identity.DeviceID = Convert.ToString(deviceID);
                }

                //Read the device id for the 3051S
                object deviceID_3051S = validityResultCollection["700HartDevID_700"].Value;
                if (deviceID_3051S != null)
                {
                    _Identity.DeviceID = Convert.ToString(deviceID_3051S);
                }

                object senSN = validityResultCollection["SensorSerialNumber"].Value;
                if (senSN != null)
                {
                    _Identity.SensorSerialNumber = Convert.ToString(senSN);
                }

                object deviceTag = validityResultCollection["Tag_Str8"].Value;
                if (deviceTag != null)
                {
                    _Identity.DeviceTag = Convert.ToString(deviceTag);
                }

                //Long Tag is not supported for FF devices. So checking if the value is returned. (else part is for FF case).
                if (validityResultCollection.Contains("LongTag_Str32"))
                {
                    object deviceLongTag = validityResultCollection["LongTag_Str32"].Value;
                    if (deviceLongTag != null)
                    {
                        _Identity.LongTag = Convert.ToString(deviceLongTag);
                    }
                }

                //TxSN
                object finalAssemblyNumber = validityResultCollection["FinalAssemblyNumber"].Value;
                if (finalAssemblyNumber != null)
                {
                    _Identity.TransmitterSerialNumber = Convert.ToString(finalAssemblyNumber);
                }
                
                //SensorModel
                object sensorModel = validityResultCollection["SensorType_Str16"].Value;
                if (sensorModel != null)
                {
                    // Trailing whitespace is removed from the sensor type string.
                    _Identity.SensorModel = Convert.ToString(sensorModel).TrimEnd();
                }

                //  for 2500 validity check

                if(validityResultCollection.Contains("OutputOptionBoard"))
                {
                    object outputMode = validityResultCollection["OutputOptionBoard"].Value;

                    if(outputMode != null)
                    {
                        ushort optionBoard = Convert.ToUInt16(outputMode);

                        // The option board value 0x05 renames the device only for these two type
                        // codes.
                        if (_Identity.DeviceTypeCode == 0x1F04 ||
                            _Identity.DeviceTypeCode == 0x24) 
                        {
                            // Differrentiate HART terminal block board since both were on 3051, 2240 devices
                            if (optionBoard == 0x05)
                            {
                                _Identity.DeviceName = _ResourceProvider.GetString("2500Config");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured in MeterVerificationApplication.CheckDeviceValidity ", ex);
            }
            Log.Debug("Exit MeterVerificationApplication.CheckDeviceValidity");
            return validated;
        }

        /// <summary>
        /// Masks the feature code by device type: "hart" uses 2048, "ff" uses 4096 for ITK devices
        /// or type 22272 and 16 otherwise. Any other device type is tested unmasked, so any nonzero
        /// code passes. For example, 2064 (2048 + 16) passes as HART and as non-ITK FF.
        /// </summary>
        private bool IsMeterVerificationEnabled(int FeatureKeycode)
        {
            Log.Debug("Enter MeterVerificationApplication.IsMeterVerificationEnabled");
            if (_Identity.DeviceType.ToLower() == "hart")
            {
                FeatureKeycode &= 2048;
            }
            else if (_Identity.DeviceType.ToLower() == "ff")
            {
                if (_Device.IsFeatureEnabled("IsITKDevice")  || 
                    _Device.Identity.DeviceTypeCode == 22272)
                {
                    FeatureKeycode &= 4096;
                }
                else
                    FeatureKeycode &= 16;
            }

            bool result = FeatureKeycode != 0;
            Log.Debug("Exit MeterVerificationApplication.IsMeterVerificationEnabled");
            return result;
        }

        /// <summary>
        /// This method reads the device features.
        /// </summary>
        public override void ReadFeatures()
        {
            Log.Debug("Enter MeterVerificationApplication.ReadFeatures");
            (_Device as SnapOnDevice).ReadFeatures();

            Log.Debug("Exit MeterVerificationApplication.ReadFeatures");
        }


        /// <summary>
        /// Calls the base class dispose method
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        private void ApplyMsgBoxLables()
        {
            Log.Debug("Enter MeterVerificationApplication.ApplyMsgBoxLables");
            string _no = _ResourceProvider.GetString("res_No");
            DPIMessageBoxButton.btn_Apply = _ResourceProvider.GetString("res_Apply");
            DPIMessageBoxButton.btn_Cancel = _ResourceProvider.GetString("res_Cancel");
            DPIMessageBoxButton.btn_Discard = _ResourceProvider.GetString("res_Discard");
            DPIMessageBoxButton.btn_No = _ResourceProvider.GetString("res_No");
            DPIMessageBoxButton.btn_OK = _ResourceProvider.GetString("res_Ok");
            DPIMessageBoxButton.btn_Yes = _ResourceProvider.GetString("res_Yes");
            Log.Debug("Exit MeterVerificationApplication.ApplyMsgBoxLables");
        }

    }
}
