/*
 * Declares a fixed set of string keys, each a public constant on one class, with no state, methods
 * or logic. Code elsewhere refers to them as FDANames.Name instead of repeating literal text, so a
 * key's spelling lives in one place. Comments split the keys into groups: identity and tags,
 * calibration factors, process variables with their unit codes, factory and verification data,
 * indexed snapshot sets, alerts and graph series. Most values repeat their identifier exactly, but
 * several do not, and two fields share one value.
 */
using System;

namespace DalraLor
{
    /// <summary>
    /// Every member is a const, which is implicitly static, so callers never need an instance.
    /// Because C# copies const values into each assembly that uses them when it is compiled,
    /// changing a value here affects other assemblies only after they are rebuilt.
    /// </summary>
    public class FDANames
    {
        /// <summary>
        /// Most values match their identifier's text, so a key read from data can usually be mapped
        /// back to the field of the same name. Where the two differ, lookups match on the value,
        /// never on the identifier.
        /// </summary>
        public const string DeviceTypeCode = "DeviceTypeCode";
        /// <summary>
        /// Unlike the other values, this one contains a space, so any code that splits keys on
        /// whitespace or builds them by concatenation would not reproduce it.
        /// </summary>
        public const string TransmitterRevision = "Transmitter Revision";

        /// <summary>
        /// The identifier is HartDevID but the stored text is "DeviceID". A search for this key in
        /// data must use "DeviceID".
        /// </summary>
        public const string HartDevID = "DeviceID"; 
        /// <summary>
        /// The value starts with "700" and differs from both its identifier and HartDevID's value,
        /// so the two HART ID fields name separate items.
        /// </summary>
        public const string HartDevID_700 = "700HartDevID_700";
        
        /// <summary>
        /// The _Str8 and _Str32 suffixes appear in the values as well as the identifiers. They are
        /// part of the key text, so dropping them from a value would create a different key.
        /// </summary>
        public const string Tag_Str8 = "Tag_Str8";
        public const string LongTag_Str32 = "LongTag_Str32";
        public const string FieldbusTag_Str32 = "FieldbusTag_Str32";

        public const string FinalAssemblyNumber = "FinalAssemblyNumber";
        public const string SensorSerialNumber = "SensorSerialNumber";

        public const string SensorType_Str16 = "SensorType_Str16";

        //Cal Factors
        //Flow
        public const string FlowRateInternalDamping = "FlowRateInternalDamping";
        /// <summary>
        /// As with the tag keys, the _Str10 suffix is part of the stored key.
        /// </summary>
        public const string FlowCalFactor_Str10 = "FlowCalFactor_Str10";
        public const string MassRateFactor = "MassRateFactor";
        //Density
        public const string DensityFactor = "DensityFactor";
        public const string VolumeRateFactor = "VolumeRateFactor";
        public const string DensityInternalDamping = "DensityInternalDamping";
        public const string DensityTemperatureCoefficient = "DensityTemperatureCoefficient";
        public const string DensityCalConstant1 = "DensityCalConstant1";
        public const string DensityCalConstant2 = "DensityCalConstant2";
        public const string Density1 = "Density1";
        public const string Density2 = "Density2";

        /// <summary>
        /// This value and the next form a pair of distinct keys; both begin with "Density" but
        /// neither is the same text as Density or DensityFactor.
        /// </summary>
        public const string DensityFDCalibration = "DensityFDCalibration";
        public const string DensityValueForFDCal = "DensityValueForFDCal";

        public const string FlowSignalOffsetAtZeroFlow = "FlowSignalOffsetAtZeroFlow";
        /// <summary>
        /// The "Factory" prefix makes this a separate key from FlowSignalOffsetAtZeroFlow, so the
        /// two are read and written independently.
        /// </summary>
        public const string FactoryFlowSignalOffsetAtZeroFlow = "FactoryFlowSignalOffsetAtZeroFlow";

        public const string StiffnessLimitSetpoint = "StiffnessLimitSetpoint";


        //Process Variables
        //Flow
        public const string StdOrSpclMassFlowRateUnitCode = "StdOrSpclMassFlowRateUnitCode";
        public const string MassFlowRate = "MassFlowRate";
        public const string MassFlowCutoffForDigitalOutputs = "MassFlowCutoffForDigitalOutputs";

        public const string StdOrSpclVolumeFlowRateUnitCode = "StdOrSpclVolumeFlowRateUnitCode";
        public const string VolumeFlowRate = "VolumeFlowRate";
        public const string GSVRefVolumeFlowRate = "GSVRefVolumeFlowRate";
        /// <summary>
        /// This GSV unit code is a separate key from StdOrSpclVolumeFlowRateUnitCode, even though
        /// both sit in the volume flow group.
        /// </summary>
        public const string GSVFlowRateUnitCode = "GSVFlowRateUnitCode";
        //Density
        public const string DensityUnitCode = "DensityUnitCode";
        public const string Density = "Density";
        //Temperature
        public const string TemperatureUnitCode = "TemperatureUnitCode";
        public const string Temperature = "Temperature";
        public const string TemperatureInternalDamping = "TemperatureInternalDamping";
        //Pressure
        public const string PressureUnitCode = "PressureUnitCode";
        /// <summary>
        /// External_PressureInput and PressureInput are different strings and therefore different
        /// keys.
        /// </summary>
        public const string External_PressureInput = "External_PressureInput";
        public const string PressureInput = "PressureInput";
        public const string PressureCorrectionFactorForFlow = "PressureCorrectionFactorForFlow"; 
        public const string PressureCorrectionFactorForDensity = "PressureCorrectionFactorForDensity"; 
        public const string FlowCalibrationPressure = "FlowCalibrationPressure";
        public const string EnableCoriolisPressureComp = "EnableCoriolisPressureComp";


        //Factory Data Items
        public const string StiffnessOutOfLimitsLPO = "StiffnessOutOfLimitsLPO";
        public const string StiffnessOutOfLimitsRPO = "StiffnessOutOfLimitsRPO";
        /// <summary>
        /// The six indexed stiffness keys per side run from _0 to _5. Building "StiffnessLPO_" + i
        /// for i from 0 to 5 gives exactly these six values.
        /// </summary>
        public const string StiffnessLPO_0 = "StiffnessLPO_0";
        public const string StiffnessLPO_1 = "StiffnessLPO_1";
        public const string StiffnessLPO_2 = "StiffnessLPO_2";
        public const string StiffnessLPO_3 = "StiffnessLPO_3";
        public const string StiffnessLPO_4 = "StiffnessLPO_4";
        public const string StiffnessLPO_5 = "StiffnessLPO_5";
        public const string StiffnessRPO_0 = "StiffnessRPO_0";
        public const string StiffnessRPO_1 = "StiffnessRPO_1";
        public const string StiffnessRPO_2 = "StiffnessRPO_2";
        public const string StiffnessRPO_3 = "StiffnessRPO_3";
        public const string StiffnessRPO_4 = "StiffnessRPO_4";
        public const string StiffnessRPO_5 = "StiffnessRPO_5";


        /// <summary>
        /// Four tones (T1 to T4) and Dr, each split into Real and Imag, for LPO and then RPO: 5 × 2
        /// × 2 = 20 keys in this block and the next.
        /// </summary>
        public const string FRFCoeff_T1_LPO_Real = "FRFCoeff_T1_LPO_Real";
        public const string FRFCoeff_T1_LPO_Imag = "FRFCoeff_T1_LPO_Imag";
        public const string FRFCoeff_T2_LPO_Real = "FRFCoeff_T2_LPO_Real";
        public const string FRFCoeff_T2_LPO_Imag = "FRFCoeff_T2_LPO_Imag";
        public const string FRFCoeff_T3_LPO_Real = "FRFCoeff_T3_LPO_Real";
        public const string FRFCoeff_T3_LPO_Imag = "FRFCoeff_T3_LPO_Imag";
        public const string FRFCoeff_T4_LPO_Real = "FRFCoeff_T4_LPO_Real";
        public const string FRFCoeff_T4_LPO_Imag = "FRFCoeff_T4_LPO_Imag";
        public const string FRFCoeff_Dr_LPO_Real = "FRFCoeff_Dr_LPO_Real";
        public const string FRFCoeff_Dr_LPO_Imag = "FRFCoeff_Dr_LPO_Imag";

        public const string FRFCoeff_T1_RPO_Real = "FRFCoeff_T1_RPO_Real";
        public const string FRFCoeff_T1_RPO_Imag = "FRFCoeff_T1_RPO_Imag";
        public const string FRFCoeff_T2_RPO_Real = "FRFCoeff_T2_RPO_Real";
        public const string FRFCoeff_T2_RPO_Imag = "FRFCoeff_T2_RPO_Imag";
        public const string FRFCoeff_T3_RPO_Real = "FRFCoeff_T3_RPO_Real";
        public const string FRFCoeff_T3_RPO_Imag = "FRFCoeff_T3_RPO_Imag";
        public const string FRFCoeff_T4_RPO_Real = "FRFCoeff_T4_RPO_Real";
        public const string FRFCoeff_T4_RPO_Imag = "FRFCoeff_T4_RPO_Imag";
        public const string FRFCoeff_Dr_RPO_Real = "FRFCoeff_Dr_RPO_Real";
        public const string FRFCoeff_Dr_RPO_Imag = "FRFCoeff_Dr_RPO_Imag";

        /// <summary>
        /// Tone frequencies are numbered from 1 to 4, unlike the stiffness keys, which start at 0.
        /// </summary>
        public const string TestToneFreq_1 = "TestToneFreq_1";
        public const string TestToneFreq_2 = "TestToneFreq_2";
        public const string TestToneFreq_3 = "TestToneFreq_3";
        public const string TestToneFreq_4 = "TestToneFreq_4";
        public const string CarrierFrequency = "CarrierFrequency";
        public const string Pole_Real = "Pole_Real";
        public const string Pole_Imag = "Pole_Imag";
        public const string Residue_LPO_Real = "Residue_LPO_Real";
        public const string Residue_LPO_Imag = "Residue_LPO_Imag";
        public const string Residue_RPO_Real = "Residue_RPO_Real";
        public const string Residue_RPO_Imag = "Residue_RPO_Imag";

        public const string FrfToneLevel = "FrfToneLevel";
        public const string ToneRampTime = "ToneRampTime";
        public const string BLCoef = "BLCoef";
        public const string FRFDriveTarget = "FRFDriveTarget";
        public const string FRFDrivePCoefficient = "FRFDrivePCoefficient";

        /// <summary>
        /// Keys with the FCFVDatalog_ prefix form their own family. Several share a base name with
        /// an unprefixed key elsewhere, such as AbortCode.
        /// </summary>
        public const string FCFVDatalog_RunNumber = "FCFVDatalog_RunNumber";
        public const string FCFVDatalog_Status = "FCFVDatalog_Status";
        public const string FCFVDatalog_RPONormalizedData = "FCFVDatalog_RPONormalizedData";
        public const string FCFVDatalog_LPONormalizedData = "FCFVDatalog_LPONormalizedData";
        public const string FCFVDatalog_TimeInitiated = "FCFVDatalog_TimeInitiated";
        public const string AbortCode = "AbortCode";
        public const string StateAtAbort = "StateAtAbort";
        /// <summary>
        /// This key is distinct from the unprefixed AbortCode above, so the two values are stored
        /// separately.
        /// </summary>
        public const string FCFVDatalog_AbortCode = "FCFVDatalog_AbortCode";

        public const string FCFVToneSpacingMultiplier = "FCFVToneSpacingMultiplier";
        public const string FCFVFrequencyDriftLimit = "FCFVFrequencyDriftLimit";
        public const string FCFVMaxSensorCurrent = "FCFVMaxSensorCurrent";
        public const string FCFVKFQ2LinearCorrectionStiffness = "FCFVKFQ2LinearCorrectionStiffness";
        public const string TSeriesFTG = "TSeriesFTG";
        public const string TSeriesFFQ = "TSeriesFFQ";
        public const string TSeriesDTG = "TSeriesDTG";
        public const string TSeriesDFQ1 = "TSeriesDFQ1";
        public const string TSeriesDFQ2 = "TSeriesDFQ2";


        /// <summary>
        /// StiffnessLPO without a suffix is a different key from StiffnessLPO_0 through _5 and from
        /// StiffnessLPOLog.
        /// </summary>
        public const string StiffnessLPO = "StiffnessLPO";
        public const string StiffnessRPO = "StiffnessRPO";

        public const string MassLPO = "MassLPO";
        public const string MassRPO = "MassRPO";
        public const string ResonantFreqEstimate = "ResonantFreqEstimate";

        public const string DriveCurrent = "DriveCurrent";
        public const string DeltaT = "DeltaT";
        public const string DriveFrequency = "DriveFrequency";

        public const string LPOFilter = "LPOFilter";
        public const string RPOFilter = "RPOFilter";

        /// <summary>
        /// One drive tone plus four test tones, each with Real and Imag parts, gives ten amplitude
        /// calibration keys.
        /// </summary>
        public const string AmpCal_DriveTone_Real = "AmpCal_DriveTone_Real";
        public const string AmpCal_DriveTone_Imag = "AmpCal_DriveTone_Imag";
        public const string AmpCal_TestTone1_Real = "AmpCal_TestTone1_Real";
        public const string AmpCal_TestTone1_Imag = "AmpCal_TestTone1_Imag";
        public const string AmpCal_TestTone2_Real = "AmpCal_TestTone2_Real";
        public const string AmpCal_TestTone2_Imag = "AmpCal_TestTone2_Imag";
        public const string AmpCal_TestTone3_Real = "AmpCal_TestTone3_Real";
        public const string AmpCal_TestTone3_Imag = "AmpCal_TestTone3_Imag";
        public const string AmpCal_TestTone4_Real = "AmpCal_TestTone4_Real";
        public const string AmpCal_TestTone4_Imag = "AmpCal_TestTone4_Imag";

        public const string Damping = "Damping";
        public const string AbortStatus = "AbortStatus";

        public const string MVState = "MVState";
        public const string FactoryZero = "FactoryZero";
        public const string TransModel = "TransModel";

        public const string ConfigChanged = "ConfigChanged";
        public const string ZeroChanged = "ZeroChanged";
        public const string MVCalType = "MVCalType";     
        public const string Source = "Source";

        /// <summary>
        /// The next-run and first-run timer keys are separate strings. The first-run key is
        /// declared further down, beside AttachedCoreSoftwareRevision.
        /// </summary>
        public const string FCFVTimer_TimeUntilNextRunHours = "FCFVTimer_TimeUntilNextRunHours";
        public const string FCFVerificationDataSetIndex = "FCFVerificationDataSetIndex";
        public const string FCFVDatalog_Index = "FCFVDatalog_Index";
        public const string FCFValidationCounter = "FCFValidationCounter";
        public const string AlgorithmProgress = "AlgorithmProgress";
        public const string AlgorithmState = "AlgorithmState";
        public const string EnableFCFVerification = "EnableFCFVerification";
        public const string OutputStateDuringFCFV = "OutputStateDuringFCFV";
        public const string AnalogOutputFault = "AnalogOutputFault";

        public const string DeviceTypeCodeForAttachedCore = "DeviceTypeCodeForAttachedCore";        
        public const string TransmitterSoftwareRevision = "TransmitterSoftwareRevision";

        public const string MeterFingerPrintUnits = "MeterFingerPrintUnits";
        public const string MeterFingerPrintPVIndex = "MeterFingerPrintPVIndex";
        public const string FingerPrintType = "FingerPrintType";
        public const string FingerPrintVarAverage = "FingerPrintVarAverage"; // PhaseGenius Finger Print Variation

        //MVDeviceOutput
        public const string MVDeviceOutput = "MVDeviceOutput";

        /// <summary>
        /// The identifier says History, but the value carries the FCFVDatalog_ prefix, so by stored
        /// text these keys belong to the datalog family.
        /// </summary>
        public const string HistorySensorSerialNumber = "FCFVDatalog_SensorSerialNumber";
        public const string HistorySensorType = "FCFVDatalog_SensorType";
        /// <summary>
        /// There are six alert condition keys, numbered 1 to 6, while the alarm status keys below
        /// stop at 5.
        /// </summary>
        public const string Alert1Condition = "Alert1Condition";
        public const string Alert2Condition = "Alert2Condition";
        public const string Alert3Condition = "Alert3Condition";
        public const string Alert4Condition = "Alert4Condition";
        public const string Alert5Condition = "Alert5Condition";
        public const string Alert6Condition = "Alert6Condition";

        public const string AlarmStatus1 = "AlarmStatus1";
        public const string AlarmStatus2 = "AlarmStatus2";
        public const string AlarmStatus3 = "AlarmStatus3";
        public const string AlarmStatus4 = "AlarmStatus4";
        public const string AlarmStatus5 = "AlarmStatus5";

        public const string FCFVTimer_TimeUntilFirstRunHours = "FCFVTimer_TimeUntilFirstRunHours";
        public const string AttachedCoreSoftwareRevision = "AttachedCoreSoftwareRevision";
        public const string DeviceStatus = "DeviceStatus";
        public const string Model700SoftwareRevision = "Model700SoftwareRevision";

        public const string FRF_MV_OUTPUT = "FRF_MV_OUTPUT";
        /// <summary>
        /// The digits are part of the key text only. Nothing here turns them into numbers.
        /// </summary>
        public const string Register5587 = "Register5587";
        public const string Register5590 = "Register5590";
        public const string Register5591 = "Register5591";
        public const string MC_FlowRange_Status = "MC_FlowRange_Status";
        public const string PhaseGeniusFlowSeverity = "PhaseGeniusFlowSeverity";

        public const string FRF_Std_LPO_Dev = "FRF_Std_LPO_Dev";
        public const string FRF_Std_RPO_Dev = "FRF_Std_RPO_Dev";
        public const string FRF_Std_LPO_RPO_Dev = "FRF_Std_LPO_RPO_Dev";
        public const string FRF_Uncertainty = "FRF_Uncertainty";
        public const string FRF_Std_Pooled_Stiff = "FRF_Std_Pooled_Stiff";
        public const string FRF_LPO_RPO_Norm = "FRF_LPO_RPO_Norm";

        public const string MC_Support = "MC_Support";

        public const string InletSMVFactor = "InletSMVFactor";
        public const string OutletSMVFactor = "OutletSMVFactor";

        public const string DriveGain = "DriveGain";


        /// <summary>
        /// The _3 snapshot keys do not always equal an unsuffixed key plus "_3". For example,
        /// DriveCurrent + "_3" gives "DriveCurrent_3", while the value here is "Drive_Current_3";
        /// DeltaT follows the same pattern. DriveFrequency_3 has no extra underscore, and the dfp
        /// keys use lower case. Code that builds these keys must copy the exact spellings.
        /// </summary>
        public const string DAMPING_3 = "Damping_3";
        public const string MASSLPO_3 = "MassLPO_3";
        public const string MASSRPO_3 = "MassRPO_3";
        public const string DRIVE_CURRENT_3 = "Drive_Current_3";
        public const string DELTA_T_3 = "Delta_T_3";
        public const string TEMPERATURE_DFP_3 = "Temperature_dfp_3";
        public const string DENSITY_DFP_3 = "Density_dfp_3";
        
        public const string DRIVE_FREQUENCY_3 = "DriveFrequency_3";

        public const string LPOFILTER_3 = "LPOFilter_3";
        public const string RPOFILTER_3 = "RPOFilter_3";

        /// <summary>
        /// The _0 set uses the same spellings as the _3 set with the final digit changed, so
        /// "Damping_0" and "Damping_3" differ only in their last character.
        /// </summary>
        public const string DAMPING_0 = "Damping_0";
        public const string MASSLPO_0 = "MassLPO_0";
        public const string MASSRPO_0 = "MassRPO_0";
        public const string DRIVE_CURRENT_0 = "Drive_Current_0";
        public const string DELTA_T_0 = "Delta_T_0";
        public const string TEMPERATURE_DFP_0 = "Temperature_dfp_0";
        public const string DENSITY_DFP_0 = "Density_dfp_0";
        
        public const string DRIVE_FREQUENCY_0 = "DriveFrequency_0";
        
        public const string LPOFILTER_0 = "LPOFilter_0";
        public const string RPOFILTER_0 = "RPOFilter_0";

        /// <summary>
        /// These unsuffixed dfp keys have no capitalised counterpart among the ordinary Temperature
        /// and Density keys. "Temperature_dfp" is a separate string from "Temperature".
        /// </summary>
        public const string TEMPERATURE_DFP = "Temperature_dfp";
        public const string DENSITY_DFP = "Density_dfp";
        
              
        /// <summary>
        /// ResonantFreqEstimate has only a _0 variant here, with no _3 counterpart.
        /// </summary>
        public const string RESONANT_FREQ_ESTIMATE_0 = "ResonantFreqEstimate_0";
        
        /// <summary>
        /// Upper-case identifiers in this block still map to PascalCase values, so a case-sensitive
        /// comparison against "SNAPONVERSION" would not match.
        /// </summary>
        public const string SNAPON_VERSION = "SnapOnVersion";
        public const string TRANSMITTER_MODEL = "TransmitterModel";
        public const string ATTACHED_CORE = "AttachedCore";
        public const string MVSTART_TYPE_CODE = "MVStartTypeCode";

        public const string FCFVDatalog_LPOFlex = "FCFVDatalog_LPOFlex";
        public const string FCFVDatalog_RPOFlex = "FCFVDatalog_RPOFlex";
        /// <summary>
        /// Datalog copies of the stiffness limit keys repeat the unprefixed names after
        /// FCFVDatalog_, keeping them distinct from StiffnessOutOfLimitsLPO and
        /// StiffnessOutOfLimitsRPO.
        /// </summary>
        public const string FCFVDatalog_StiffnessOutOfLimitsLPO = "FCFVDatalog_StiffnessOutOfLimitsLPO";
        public const string FCFVDatalog_StiffnessOutOfLimitsRPO = "FCFVDatalog_StiffnessOutOfLimitsRPO";
        public const string StiffnessLPOLog = "StiffnessLPOLog";
        public const string StiffnessRPOLog = "StiffnessRPOLog";

        /// <summary>
        /// MVMode has the same value as MVSTART_TYPE_CODE, so both fields refer to one key. A
        /// switch statement cannot list both as case labels, because duplicate constant labels are
        /// a compile error.
        /// </summary>
        public const string MVMode = "MVStartTypeCode";

        public const string TimeZone = "TimeZone";
        /// <summary>
        /// DeviceUID and TimeZone follow the general rule: each value equals its identifier.
        /// </summary>
        public const string DeviceUID = "DeviceUID";
     
        //FDS Meter Verification Graphs
        public const string LPOAmplitude = "LPOAmplitude";
        /// <summary>
        /// LPOAmplitude and RPOAmplitude follow the same LPO and RPO pairing used by the factory
        /// data keys.
        /// </summary>
        public const string RPOAmplitude = "RPOAmplitude";

        /// <summary>
        /// The word Formatter is part of the key itself; nothing in this class formats anything.
        /// </summary>
        public const string TwoDecimalVersionFormatter = "TwoDecimalVersionFormatter";

        /// <summary>
        /// As with the tag keys, the _Str8 suffix is part of the stored text.
        /// </summary>
        public const string SpecialMassFlowUnit_Str8 = "SpecialMassFlowUnit_Str8";

        // FRF frozen deadband
        public const string FRFDeadBandBase = "FRF_DeadBand_Base";
        /// <summary>
        /// The deadband values use underscores ("FRF_DeadBand_Base", "FRF_DeadBand_Sym") that the
        /// identifiers omit, so text searches must use the underscored form.
        /// </summary>
        public const string FRFDeadBandSym = "FRF_DeadBand_Sym";

        // FRF live zero
        public const string LiveZero = "LiveZero";

    }
}
