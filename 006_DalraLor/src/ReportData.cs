
/*
 * Holds the labels and values of a report as plain string properties, with no logic of its own.
 * Each item is a pair: a ...Key property and a matching ...Value property, both auto-implemented.
 * Nothing is checked or computed here, so every property stays null until a caller sets it.
 * Consumers must handle null for any pair that was not filled.
 */
namespace DalraLor
{
    public class ReportData
    {
        /// <summary>
        /// Contact block: each Key property holds label text and the paired Value property holds
        /// the entry shown beside it. ContactValue is declared before ContactKey, but pairing
        /// depends only on the names, not on the order.
        /// </summary>
        public string OwnerKey { get;set; }
        public string OwnerValue { get; set; }
        public string CompanyKey { get; set; }
        public string CompanyValue { get; set; }
        public string ContactValue { get; set; }
        public string ContactKey { get; set; }
        public string TelephoneKey { get; set; }
        public string TelephoneValue { get; set; }

        /// <summary>
        /// Test description pairs. Like every pair here, Key and Value are independent strings, so
        /// setting one never sets the other.
        /// </summary>
        public string TestNameKey { get; set; }
        public string TestNameValue { get; set; }
        public string NoteKey { get; set; }
        public string NoteValue { get; set; }
        public string SpecLimitKey { get; set; }
        public string SpecLimitValue { get; set; }

        /// <summary>
        /// Identification pairs such as tag, model and serial number. Values stay as text, so any
        /// formatting or leading zeros the caller supplies are kept unchanged.
        /// </summary>
        public string TagKey { get; set; }
        public string TagValue { get; set; }
        public string LongTagKey { get; set; }
        public string LongTagValue { get; set; }
        public string ModelKey { get; set; }
        public string ModelValue { get; set; }
        public string TransSerialNumberKey { get; set; }
        public string TransSerialNumberValue { get; set; }

        /// <summary>
        /// More identity pairs. The Uniqe spelling in the CPUniqeID names is part of the property
        /// names and must be used as written.
        /// </summary>
        public string CPUniqeIDKey { get; set; }
        public string CPUniqeIDValue { get; set; }
        public string SensorModelKey { get; set; }
        public string SensorModelValue { get; set; }
        public string SensorSerialNumberKey { get; set; }
        public string SensorSerialNumberValue { get; set; }
        public string CPAssemblyNumberKey { get; set; }
        public string CPAssemblyNumberValue { get; set; }

        /// <summary>
        /// Factor and damping pairs are strings rather than numbers, so rounding, units and any
        /// culture-specific decimal separators are set by whoever fills them.
        /// </summary>
        public string FlowDampingKey { get; set; }
        public string FlowDampingValue { get; set; }
        public string FlowCalibrationFactorKey { get; set; }
        public string FlowCalibrationFactorValue { get; set; }
        public string MassFactorKey { get; set; }
        public string MassFactorValue { get; set; }
        public string DensityFactorKey { get; set; }
        public string DensityFactorValue { get; set; }
        public string VolumeFactorKey { get; set; }
        public string VolumeFactorValue { get; set; }

        /// <summary>
        /// D1 and D2 declare both keys before both values. The order of declaration has no effect
        /// on how the pairs are accessed.
        /// </summary>
        public string FactoryZeroKey { get; set; }
        public string FactoryZeroValue { get; set; }
        public string DensityDampingKey { get; set; }
        public string DensityDampingValue { get; set; }
        public string K1Key { get; set; }
        public string K1Value { get; set; }
        public string K2Key { get; set; }
        public string K2Value { get; set; }
        public string D1Key { get; set; }
        public string D2Key { get; set; }
        public string D1Value { get; set; }
        public string D2Value { get; set; }
        public string MassFlowRateKey { get; set; }
        public string MassFlowRateValue { get; set; }
        public string VolumeFlowRateKey { get; set; }
        public string VolumeFlowRateValue { get; set; }
        public string DensityKey { get; set; }
        public string DensityValue { get; set; }
        public string TemperatureKey { get; set; }
        public string TemperatureValue { get; set; }
        public string External_PressureInputKey { get; set; }
        public string External_PressureInputValue { get; set; }
        public string CurrentZeroKey { get; set; }
        public string CurrentZeroValue { get; set; }
        public string ConfigurationChangedKey { get; set; }
        public string ConfigurationChangedValue { get; set; }
        public string ZeroChangedKey { get; set; }
        public string ZeroChangedValue { get; set; }

        /// <summary>
        /// Revision and version pairs are plain text, so this class does no comparison or parsing
        /// of version numbers.
        /// </summary>
        public string MVResultKey { get; set; }
        public string MVResultValue { get; set; }
        public string RunCounterKey { get; set; }
        public string RunCounterValue { get; set; }
        public string LocationKey { get; set; }
        public string LocationValue { get; set; }
        public string ApplicationServiceKey { get; set; }
        public string ApplicationServiceValue { get; set; }
        public string TransmitterSoftwareRevisionKey { get; set; }
        public string TransmitterSoftwareRevisionValue { get; set; }
        public string AttachedCoreSoftwareRevisionKey { get; set; }
        public string AttachedCoreSoftwareRevisionValue { get; set; }
        public string SnapOnVersionKey { get; set; }
        public string SnapOnVersionValue { get; set;  }

        /// <summary>
        /// Status pairs. Any pass or fail wording is whatever string the caller assigns.
        /// </summary>
        public string TubeStiffnessIntegrityKey { get; set; }
        public string TubeStiffnessIntegrityValue { get; set; }
        public string TransmitterElectronicsKey { get; set; }
        public string TransmitterElectronicsValue { get; set; }
        public string SensorKey { get; set; }
        public string SensorValue { get; set; }

        /// <summary>
        /// The next-test pair is spelled NextSchduledTestKey for the key but NextScheduledTestValue
        /// for the value, so code naming either property must use that exact spelling.
        /// </summary>
        public string CriticalAlarmsKey { get; set; }
        public string CriticalAlarmsValue { get; set; }
        public string MaintenanceAlarmsKey { get; set; }
        public string MaintenanceAlarmsValue { get; set; }
        public string OtherAlarmsKey { get; set; }
        public string OtherAlarmsValue { get; set; }
        public string NextSchduledTestKey { get; set; }
        public string NextScheduledTestValue{ get; set; }

        /// <summary>
        /// DensityCoefficientKey pairs with DensityCoefficentValue. The two names differ in
        /// spelling, not only in suffix.
        /// </summary>
        public string DensityCoefficientKey { get; set; }
        public string DensityCoefficentValue { get; set; }
        public string FTKey { get; set; }
        public string FTValue { get; set; }
        public string FDKey { get; set; }
        public string FDValue { get; set; }
        public string InletSMVFactorKey { get; set; }
        public string InletSMVFactorValue { get; set; }
        public string OutletSMVFactorKey { get; set; }
        public string OutletSMVFactorValue { get; set; }
        public string DriveGainKey { get; set; }
        public string DriveGainValue { get; set; }
    }
}
