/*
 * Copies meter-verification test records from an Access .mdb file into an existing SQLite
 * database, then applies a one-time schema upgrade to that SQLite database. Initialize does all
 * the work: if the SQLite MVDeviceInfo table is empty, it reads every row of tblTestInfo_SI
 * through OLE DB and renames each column through DicItemListName. For each row it writes one
 * MVReport, MVTestInfo and MVDeviceInfo row, plus one MVData name/value row per mapped column, all
 * keyed by a fresh GUID. GetDPIName does the renaming, logMessage writes to a shared static log
 * writer that must be opened first, and ExecuteNoneQuery runs upgrade statements, logging and
 * swallowing their errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;
using System.Data.OleDb;

namespace SQLiteSamples
{
    /// <summary>
    /// Nothing is opened by the constructor; all database and log work happens inside one call to
    /// Initialize.
    /// </summary>
    class SnapONDBtoDPIDB
    {
        /// <summary>
        /// Static, so one writer is shared by every instance; logMessage writes through it and
        /// Initialize assigns it before the first log call in each branch.
        /// </summary>
        private static StreamWriter m_LogFile;
        /// <summary>
        /// Connection to the SQLite database used only by the migration branch; the schema upgrade
        /// opens its own local connection.
        /// </summary>
        SQLiteConnection dbConnection;
        /// <summary>
        /// Only used to locate the Access file; the SQLite database itself is opened from a fixed
        /// folder under CommonApplicationData.
        /// </summary>
        private String m_SnapOndbPath = String.Empty;
        /// <summary>
        /// Maps each Access column name to the item name used in the SQLite tables and in
        /// MVData.Name. It is filled by Dictionary.Add, which throws on a repeated key, so every
        /// key must be unique.
        /// </summary>
        private Dictionary<string,string> DicItemListName=new Dictionary<string,string>();
        /// <summary>
        /// Keyed by the mapped item name. Each value is built from the Access column name and the
        /// raw column value, read before DBNull is turned into null and before any scaling.
        /// </summary>
        private Dictionary<string, DataMigration> DicDataMigrate = new Dictionary<string, DataMigration>();
        /// <summary>
        /// One entry is appended after each Access row has been written to SQLite.
        /// </summary>
        private List<Dictionary<string, DataMigration>> _lstDataMigration = new List<Dictionary<string, DataMigration>>();

        /// <summary>
        /// dbPath is expected to end in the SQLite file path; Initialize derives the Access file
        /// path from it by text replacement.
        /// </summary>
        public SnapONDBtoDPIDB(String dbPath)
        {
            m_SnapOndbPath = dbPath;
        }

        /// <summary>
        /// Runs the migration and then the schema upgrade, in that order. The migration needs both
        /// the fixed-path SQLite file and the Access file to exist. The upgrade needs only the
        /// SQLite file, so it can still run when the Access file is absent.
        /// </summary>
        public void Initialize()
        {
            // The Access file is expected next to the folder that holds "Database\DalraLor.db".
            // If dbPath does not contain that segment, accessPath is just dbPath unchanged.
            string accessPath = m_SnapOndbPath.Replace("Database\\DalraLor.db", "FlowCalFactor.mdb");
            // This location does not depend on dbPath, so the migration reads the SQLite file here
            // even if dbPath names another copy.
            String oldversionDbPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                            + @"\GALRAVIO\AMS Snap-On\Meter Verification\Database\DalraLor.db";
            if (File.Exists(oldversionDbPath)
                && File.Exists(accessPath))
            {
                // Opened in append mode with a relative name, so the log lands in the current
                // working directory and grows across runs.
                m_LogFile = new StreamWriter("SnapOnDBMigration.log",true);
                logMessage("Application Start execution");
                dbConnection = new SQLiteConnection(string.Format("Data Source={0};Version=3;", oldversionDbPath));
                dbConnection.Open();
                logMessage("Snap new db is opened");
                #region
                string queryCountReport = "SELECT COUNT (*) FROM MVDeviceInfo";
                SQLiteCommand cmd = new SQLiteCommand(queryCountReport, dbConnection);
                // SQLite returns COUNT(*) as a 64-bit integer, so the scalar is unboxed as Int64
                // and not int.
                Int64 reportCount = (Int64)cmd.ExecuteScalar();
                // If MVDeviceInfo already has rows, the migration is skipped; the schema upgrade
                // further down still runs.
                if (reportCount > 0)
                {
                    // The connection and log are closed before jumping, because the upgrade
                    // section opens a new connection and a new log writer.
                    dbConnection.Close();
                    dbConnection.Dispose();
                    m_LogFile.Close();
                    goto SchemaUpgrade;
                }
                // Each entry maps an Access column on the left to the item name on the right. Any
                // Access column not listed here is logged as missed and gets no MVData row.
                DicItemListName.Add("dtsTestDate", "DateTime");
                DicItemListName.Add("idRunNumber", "MVRunNumber");
                DicItemListName.Add("idMVCalType", "MVCalType");
                DicItemListName.Add("txtFlowCal", "FlowCalFactor_Str10");
                DicItemListName.Add("dfpMassFactor", "MassRateFactor");
                DicItemListName.Add("dfpDensityFactor", "DensityFactor");
                DicItemListName.Add("dfpVolFactor", "VolumeRateFactor");
                DicItemListName.Add("dfpDensityDamping", "DensityInternalDamping");
                DicItemListName.Add("idFCFStatus", "FCFStatus");
                DicItemListName.Add("idSource", "SourceType");
                DicItemListName.Add("txtTransRev", "TransmitterRevision");
                DicItemListName.Add("txtCPHartDeviceID", "HartDevID_700");
                DicItemListName.Add("txtTransTag", "FieldbusTag_Str32");
                DicItemListName.Add("txtTransModel", "TransmitterModel");
                DicItemListName.Add("txtTransSerial", "FinalAssemblyNumber");
                DicItemListName.Add("txtSensorSerial", "SensorSerialNumber");
                DicItemListName.Add("txtSensorModel", "SensorType_Str16");
                DicItemListName.Add("dfpDensityTempCoef", "DensityTemperatureCoefficient");
                DicItemListName.Add("dfpK1", "DensityCalConstant1");
                DicItemListName.Add("dfpK2", "DensityCalConstant2");
                DicItemListName.Add("dfpD1", "Density1");
                DicItemListName.Add("dfpD2", "Density2");
                DicItemListName.Add("dfpFD", "DensityFDCalibration");
                DicItemListName.Add("dfpDensityForFDCal", "DensityValueForFDCal");
                DicItemListName.Add("dfpCurrentZero", "FlowSignalOffsetAtZeroFlow");
                DicItemListName.Add("dfpFactoryZero", "FactoryFlowSignalOffsetAtZeroFlow");
                DicItemListName.Add("txtInstrOwner", "InstrumentOwner");
                DicItemListName.Add("txtCompany", "CompanyName");
                DicItemListName.Add("txtContact", "TestedBy");
                DicItemListName.Add("txtPhone", "Telephone");
                DicItemListName.Add("txtTestName", "TestName");
                DicItemListName.Add("txtOpProcFluid", "ProcessFluid");
                DicItemListName.Add("txtTestNote", "TestNote");
                DicItemListName.Add("txtTestFluid", "TestFluid");
                DicItemListName.Add("dfpUncertaintyLimit", "StiffnessLimitSetpoint");
                DicItemListName.Add("idMassFlowUnits", "StdOrSpclMassFlowRateUnitCode");
                DicItemListName.Add("dfpMassFlow", "MassFlowRate");
                DicItemListName.Add("dfpMassFlowCutoff", "MassFlowCutoffForDigitalOutputs");
                DicItemListName.Add("idVolFlowUnits", "StdOrSpclVolumeFlowRateUnitCode");
                DicItemListName.Add("dfpVolFlow", "VolumeFlowRate");
                DicItemListName.Add("idDensityUnits", "DensityUnitCode");
                DicItemListName.Add("dfpDensity", "Density");
                DicItemListName.Add("idTempUnits", "TemperatureUnitCode");
                DicItemListName.Add("dfpTemp", "Temperature");
                DicItemListName.Add("dfpTempDamping", "TemperatureInternalDamping");
                DicItemListName.Add("idStaticPressUnits", "PressureUnitCode");
                DicItemListName.Add("dfpStaticPress", "External_PressureInput");
                DicItemListName.Add("dfpPressCompFlowFactor", "PressureCorrectionFactorForFlow");
                DicItemListName.Add("dfpPressCompDensityFactor", "PressureCorrectionFactorForDensity");
                DicItemListName.Add("dfpPressFlowCal", "FlowCalibrationPressure");
                DicItemListName.Add("bPressureCompEnabled", "EnableCoriolisPressureComp");
                DicItemListName.Add("bConfigChanged", "ConfigChanged");
                DicItemListName.Add("bZeroChanged", "ZeroChanged");
                DicItemListName.Add("bMVState", "Result");

                // The remaining entries cover per-index measurement sets (suffixes _0 to _5),
                // coefficient pairs and device descriptors. Each appears only in MVData, unless
                // one of the three key lists below also names it.
                DicItemListName.Add("idStiffnessOutOfLimitsLPO", "StiffnessOutOfLimitsLPO");
                DicItemListName.Add("idStiffnessOutOfLimitsRPO", "StiffnessOutOfLimitsRPO");
                DicItemListName.Add("dfpStiffnessLPO_0", "StiffnessLPO_0");
                DicItemListName.Add("dfpStiffnessRPO_0", "StiffnessRPO_0");
                DicItemListName.Add("dfpDamping_0", "Damping_0");
                DicItemListName.Add("dfpMassLPO_0", "MassLPO_0");
                DicItemListName.Add("dfpMassRPO_0", "MassRPO_0");
                DicItemListName.Add("dfpResFreqEst_0", "ResonantFreqEstimate_0");
                DicItemListName.Add("dfpDriveCurrent_0", "DriveCurrent_0");
                DicItemListName.Add("dfpDeltaT_0", "Delta_T_0");
                DicItemListName.Add("dfpTemp_0", "Temperature_dfp_0");
                DicItemListName.Add("dfpDensity_0", "Density_dfp_0");
                DicItemListName.Add("dfpDriveFreq_0", "DriveFrequency_0");
                DicItemListName.Add("dfpLPOFilter_0", "LPOFilter_0");
                DicItemListName.Add("dfpRPOFilter_0", "RPOFilter_0");
                DicItemListName.Add("dfpAmpCalDriveToneReal_0", "AmpCal_DriveTone_Real_0");
                DicItemListName.Add("dfpAmpCalDriveToneImag_0", "AmpCal_DriveTone_Imag_0");
                DicItemListName.Add("dfpAmpCalTestTone1Real_0", "AmpCal_TestTone1_Real_0");
                DicItemListName.Add("dfpAmpCalTestTone1Imag_0", "AmpCal_TestTone1_Imag_0");
                DicItemListName.Add("dfpAmpCalTestTone2Real_0", "AmpCal_TestTone2_Real_0");
                DicItemListName.Add("dfpAmpCalTestTone2Imag_0", "AmpCal_TestTone2_Imag_0");
                DicItemListName.Add("dfpAmpCalTestTone3Real_0", "AmpCal_TestTone3_Real_0");
                DicItemListName.Add("dfpAmpCalTestTone3Imag_0", "AmpCal_TestTone3_Imag_0");
                DicItemListName.Add("dfpAmpCalTestTone4Real_0", "AmpCal_TestTone4_Real_0");
                DicItemListName.Add("dfpAmpCalTestTone4Imag_0", "AmpCal_TestTone4_Imag_0");

                DicItemListName.Add("dfpStiffnessLPO_1", "StiffnessLPO_1");
                DicItemListName.Add("dfpStiffnessRPO_1", "StiffnessRPO_1");
                DicItemListName.Add("dfpDamping_1", "Damping_1");
                DicItemListName.Add("dfpMassLPO_1", "MassLPO_1");
                DicItemListName.Add("dfpMassRPO_1", "MassRPO_1");
                DicItemListName.Add("dfpResFreqEst_1", "ResonantFreqEstimate_1");

                DicItemListName.Add("dfpStiffnessLPO_2", "StiffnessLPO_2");
                DicItemListName.Add("dfpStiffnessRPO_2", "StiffnessRPO_2");
                DicItemListName.Add("dfpDamping_2", "Damping_2");
                DicItemListName.Add("dfpMassLPO_2", "MassLPO_2");
                DicItemListName.Add("dfpMassRPO_2", "MassRPO_2");
                DicItemListName.Add("dfpResFreqEst_2", "ResonantFreqEstimate_2");
                DicItemListName.Add("dfpDriveCurrent_2", "Drive_Current_2");
                DicItemListName.Add("dfpDeltaT_2", "Delta_T_2");
                DicItemListName.Add("dfpTemp_2", "Temperature_dfp_2");
                DicItemListName.Add("dfpDensity_2", "Density_dfp_2");
                DicItemListName.Add("dfpDriveFreq_2", "DriveFrequency_2");
                DicItemListName.Add("dfpLPOFilter_2", "LPOFilter_2");
                DicItemListName.Add("dfpRPOFilter_2", "RPOFilter_2");
                DicItemListName.Add("dfpAmpCalDriveToneReal_2", "AmpCal_DriveTone_Real_2");
                DicItemListName.Add("dfpAmpCalDriveToneImag_2", "AmpCal_DriveTone_Imag_2");
                DicItemListName.Add("dfpAmpCalTestTone1Real_2", "AmpCal_TestTone1_Real_2");
                DicItemListName.Add("dfpAmpCalTestTone1Imag_2", "AmpCal_TestTone1_Imag_2");
                DicItemListName.Add("dfpAmpCalTestTone2Real_2", "AmpCal_TestTone2_Real_2");
                DicItemListName.Add("dfpAmpCalTestTone2Imag_2", "AmpCal_TestTone2_Imag_2");
                DicItemListName.Add("dfpAmpCalTestTone3Real_2", "AmpCal_TestTone3_Real_2");
                DicItemListName.Add("dfpAmpCalTestTone3Imag_2", "AmpCal_TestTone3_Imag_2");
                DicItemListName.Add("dfpAmpCalTestTone4Real_2", "AmpCal_TestTone4_Real_2");
                DicItemListName.Add("dfpAmpCalTestTone4Imag_2", "AmpCal_TestTone4_Imag_2");

                DicItemListName.Add("dfpStiffnessLPO_3", "StiffnessLPO_3");
                DicItemListName.Add("dfpStiffnessRPO_3", "StiffnessRPO_3");
                DicItemListName.Add("dfpDamping_3", "Damping_3");
                DicItemListName.Add("dfpMassLPO_3", "MassLPO_3");
                DicItemListName.Add("dfpMassRPO_3", "MassRPO_3");
                DicItemListName.Add("dfpResFreqEst_3", "ResonantFreqEstimate_3");
                DicItemListName.Add("dfpDriveCurrent_3", "Drive_Current_3");
                DicItemListName.Add("dfpDeltaT_3", "Delta_T_3");
                DicItemListName.Add("dfpTemp_3", "Temperature_dfp_3");
                DicItemListName.Add("dfpDensity_3", "Density_dfp_3");
                DicItemListName.Add("dfpDriveFreq_3", "DriveFrequency_3");
                DicItemListName.Add("dfpLPOFilter_3", "LPOFilter_3");
                DicItemListName.Add("dfpRPOFilter_3", "RPOFilter_3");
                DicItemListName.Add("dfpAmpCalDriveToneReal_3", "AmpCal_DriveTone_Real_3");
                DicItemListName.Add("dfpAmpCalDriveToneImag_3", "AmpCal_DriveTone_Imag_3");
                DicItemListName.Add("dfpAmpCalTestTone1Real_3", "AmpCal_TestTone1_Real_3");
                DicItemListName.Add("dfpAmpCalTestTone1Imag_3", "AmpCal_TestTone1_Imag_3");
                DicItemListName.Add("dfpAmpCalTestTone2Real_3", "AmpCal_TestTone2_Real_3");
                DicItemListName.Add("dfpAmpCalTestTone2Imag_3", "AmpCal_TestTone2_Imag_3");
                DicItemListName.Add("dfpAmpCalTestTone3Real_3", "AmpCal_TestTone3_Real_3");
                DicItemListName.Add("dfpAmpCalTestTone3Imag_3", "AmpCal_TestTone3_Imag_3");
                DicItemListName.Add("dfpAmpCalTestTone4Real_3", "AmpCal_TestTone4_Real_3");
                DicItemListName.Add("dfpAmpCalTestTone4Imag_3", "AmpCal_TestTone4_Imag_3");

                DicItemListName.Add("dfpStiffnessLPO_4", "StiffnessLPO_4");
                DicItemListName.Add("dfpStiffnessRPO_4", "StiffnessRPO_4");
                DicItemListName.Add("dfpDamping_4", "Damping_4");
                DicItemListName.Add("dfpMassLPO_4", "MassLPO_4");
                DicItemListName.Add("dfpMassRPO_4", "MassRPO_4");
                DicItemListName.Add("dfpResFreqEst_4", "ResonantFreqEstimate_4");

                DicItemListName.Add("dfpStiffnessLPO_5", "StiffnessLPO_5");
                DicItemListName.Add("dfpStiffnessRPO_5", "StiffnessRPO_5");
                DicItemListName.Add("dfpDamping_5", "Damping_5");
                DicItemListName.Add("dfpMassLPO_5", "MassLPO_5");
                DicItemListName.Add("dfpMassRPO_5", "MassRPO_5");
                DicItemListName.Add("dfpResFreqEst_5", "ResonantFreqEstimate_5");
                DicItemListName.Add("dfpFRFCoeffT1LPOReal", "FRFCoeff_T1_LPO_Real");
                DicItemListName.Add("dfpFRFCoeffT1LPOImag", "FRFCoeff_T1_LPO_Imag");
                DicItemListName.Add("dfpFRFCoeffT2LPOReal", "FRFCoeff_T2_LPO_Real");
                DicItemListName.Add("dfpFRFCoeffT2LPOImag", "FRFCoeff_T2_LPO_Imag");
                DicItemListName.Add("dfpFRFCoeffT3LPOReal", "FRFCoeff_T3_LPO_Real");
                DicItemListName.Add("dfpFRFCoeffT3LPOImag", "FRFCoeff_T3_LPO_Imag");
                DicItemListName.Add("dfpFRFCoeffT4LPOReal", "FRFCoeff_T4_LPO_Real");
                DicItemListName.Add("dfpFRFCoeffT4LPOImag", "FRFCoeff_T4_LPO_Imag");
                DicItemListName.Add("dfpFRFCoeffDrLPOReal", "FRFCoeff_Dr_LPO_Real");
                DicItemListName.Add("dfpFRFCoeffDrLPOImag", "FRFCoeff_Dr_LPO_Imag");
                DicItemListName.Add("dfpFRFCoeffT1RPOReal", "FRFCoeff_T1_RPO_Real");
                DicItemListName.Add("dfpFRFCoeffT1RPOImag", "FRFCoeff_T1_RPO_Imag");
                DicItemListName.Add("dfpFRFCoeffT2RPOReal", "FRFCoeff_T2_RPO_Real");
                DicItemListName.Add("dfpFRFCoeffT2RPOImag", "FRFCoeff_T2_RPO_Imag");
                DicItemListName.Add("dfpFRFCoeffT3RPOReal", "FRFCoeff_T3_RPO_Real");
                DicItemListName.Add("dfpFRFCoeffT3RPOImag", "FRFCoeff_T3_RPO_Imag");
                DicItemListName.Add("dfpFRFCoeffT4RPOReal", "FRFCoeff_T4_RPO_Real");
                DicItemListName.Add("dfpFRFCoeffT4RPOImag", "FRFCoeff_T4_RPO_Imag");
                DicItemListName.Add("dfpFRFCoeffDrRPOReal", "FRFCoeff_Dr_RPO_Real");
                DicItemListName.Add("dfpFRFCoeffDrRPOImag", "FRFCoeff_Dr_RPO_Imag");
                DicItemListName.Add("dfpTestToneFreq1", "TestToneFreq_1");
                DicItemListName.Add("dfpTestToneFreq2", "TestToneFreq_2");
                DicItemListName.Add("dfpTestToneFreq3", "TestToneFreq_3");
                DicItemListName.Add("dfpTestToneFreq4", "TestToneFreq_4");
                DicItemListName.Add("dfpCarrierFreq", "CarrierFrequency");
                DicItemListName.Add("dfpPoleReal", "Pole_Real");
                DicItemListName.Add("dfpPoleImag", "Pole_Imag");
                DicItemListName.Add("dfpResidueLPOReal", "Residue_LPO_Real");
                DicItemListName.Add("dfpResidueLPOImag", "Residue_LPO_Imag");
                DicItemListName.Add("dfpResidueRPOReal", "Residue_RPO_Real");
                DicItemListName.Add("dfpResidueRPOImag", "Residue_RPO_Imag");
                DicItemListName.Add("dfpFRFToneLevel", "FrfToneLevel");
                DicItemListName.Add("dfpToneRampTime", "ToneRampTime");
                DicItemListName.Add("dfpBLCoef", "BLCoef");
                DicItemListName.Add("dfpFRFDriveTarget", "FRFDriveTarget");
                DicItemListName.Add("dfpFRFDrivePCoef", "FRFDrivePCoefficient");
                DicItemListName.Add("dfpRPONormalizedData", "FCFVDatalog_RPONormalizedData");
                DicItemListName.Add("dfpLPONormalizedData", "FCFVDatalog_LPONormalizedData");
                DicItemListName.Add("idTimeInitiated", "FCFVDatalog_TimeInitiated");
                DicItemListName.Add("idAbortCode", "AbortCode");
                DicItemListName.Add("idAbortStatus", "StateAtAbort");
                DicItemListName.Add("dfpToneSpaceMultiplier", "FCFVToneSpacingMultiplier");
                DicItemListName.Add("dfpFreqDriftLimit", "FCFVFrequencyDriftLimit");
                DicItemListName.Add("dfpMaxSensorCurrent", "FCFVMaxSensorCurrent");
                DicItemListName.Add("dfpKFQ2LinearDensity", "FCFVKFQ2LinearCorrectionStiffness");
                DicItemListName.Add("dfpFTG","TSeriesFTG");
                DicItemListName.Add("dfpFFQ","TSeriesFFQ");
                DicItemListName.Add("dfpDTG","TSeriesDTG");
                DicItemListName.Add("dfpDFQ1","TSeriesDFQ1");
                DicItemListName.Add("dfpDFQ2","TSeriesDFQ2");
                DicItemListName.Add("txtAmsTag", "AMSTag");
                DicItemListName.Add("txtProtocol", "Protocol");
                DicItemListName.Add("idDeviceOutput", "MVDeviceOutput");
                DicItemListName.Add("txtManufacturer", "Manufacturer");
                DicItemListName.Add("txtGroupName", "TaskGroupName");

                // Mapped item names that also fill a MVTestInfo column. Each name must have a
                // matching "@R" + name parameter on cmdTestInfo.
                List<string> lstTestInfoKey = new List<string>();
                lstTestInfoKey.Add("InstrumentOwner");
                lstTestInfoKey.Add("CompanyName");
                lstTestInfoKey.Add("TestedBy");
                lstTestInfoKey.Add("Telephone");
                lstTestInfoKey.Add("TestName");
                lstTestInfoKey.Add("TestNote");
                lstTestInfoKey.Add("MVDeviceOutput");

                // Mapped item names that fill MVReport columns; every entry needs an "@R" + name
                // parameter on cmdReport. No mapping produces IsOffline, so that parameter keeps
                // the placeholder set for each row.
                List<string> lstReportKey = new List<string>();
                lstReportKey.Add("DateTime");
                lstReportKey.Add("AMSTag");
                lstReportKey.Add("TaskGroupName");
                lstReportKey.Add("HartDevID_700");
                lstReportKey.Add("SensorSerialNumber");
                lstReportKey.Add("MVRunNumber");
                lstReportKey.Add("Result");
                lstReportKey.Add("SourceType");
                lstReportKey.Add("IsOffline");


                // Mapped item names that fill MVDeviceInfo columns through "@R" + name parameters
                // on cmdDeviceInfo. For example, FinalAssemblyNumber binds to
                // TransmitterSerialNumber.
                List<string> lstDeviceInfoKey = new List<string>();
                lstDeviceInfoKey.Add("TransmitterRevision");
                lstDeviceInfoKey.Add("FieldbusTag_Str32");
                lstDeviceInfoKey.Add("TransmitterModel");
                lstDeviceInfoKey.Add("FinalAssemblyNumber");
                lstDeviceInfoKey.Add("SensorType_Str16");
                lstDeviceInfoKey.Add("Manufacturer");
                lstDeviceInfoKey.Add("Protocol");

                // Builds the OLE DB connection string for the Jet provider pointing at the derived
                // Access file path.
                var connectionStringBuilder = new OleDbConnectionStringBuilder();
                connectionStringBuilder.Provider = "Microsoft.Jet.OLEDB.4.0";
                connectionStringBuilder.DataSource = accessPath;
                // The four insert commands are prepared once and reused for every Access row; only
                // their parameters change per row.
                SQLiteCommand Insertcmd = dbConnection.CreateCommand();
                // All inserts below run inside this one transaction and are committed together
                // after the last Access row.
                SQLiteTransaction sqlTransaction =dbConnection.BeginTransaction();
                // Receives one row per mapped column of every Access row, so a row with N mapped
                // columns adds N MVData rows under the same ReportID.
                Insertcmd.CommandText = "INSERT INTO MVData (ReportID,Name,Value) VALUES(@RID,@RName, @RValue)";

                SQLiteCommand cmdTestInfo = dbConnection.CreateCommand();
                // Parameter names follow the mapped item names rather than the SQL column names,
                // e.g. @RCompanyName fills Company and @RTestNote fills Note, so the "@R" +
                // itemName lookups below can find them.
                cmdTestInfo.CommandText = "INSERT INTO MVTestInfo(ReportID,InstrumentOwner,Company,TestedBy,Telephone,TestName,Note,MVDeviceOutput) VALUES " +
                    "(@RReportID,@RInstrumentOwner,@RCompanyName,@RTestedBy,@RTelephone,@RTestName,@RTestNote,@RMVDeviceOutput)";

                SQLiteCommand cmdDeviceInfo = dbConnection.CreateCommand();
                cmdDeviceInfo.CommandText = "INSERT INTO MVDeviceInfo(TransmitterRevision,ReportID,Tag,TransmitterModel,TransmitterSerialNumber,SensorModel, Manufacturer, Protocol) VALUES" +
                    "(@RTransmitterRevision,@RID,@RFieldbusTag_Str32,@RTransmitterModel,@RFinalAssemblyNumber,@RSensorType_Str16,@RManufacturer,@RProtocol)";

                SQLiteCommand cmdReport = dbConnection.CreateCommand();
                // The GUID used here as ID is the same value written as ReportID in MVTestInfo,
                // MVDeviceInfo and MVData, which is what ties one migrated test together.
                cmdReport.CommandText = "INSERT INTO MVReport(ID, Result,DateTime,CPHartUniqueID,SensorSerialNumber,RunNumber,SourceType,IsOffline,AMSTag,TaskGroupName) VALUES" +
                    "(@RID,@RResult,@RDateTime,@RHartDevID_700,@RSensorSerialNumber,@RMVRunNumber,@RSourceType,@RIsOffline,@RAMSTag,@RTaskGroupName)";

                OleDbConnection connection = new OleDbConnection(connectionStringBuilder.ConnectionString);
                // Every row of tblTestInfo_SI is migrated; there is no filter or ordering.
                OleDbCommand command = new OleDbCommand("Select * From tblTestInfo_SI", connection);
                connection.Open();
                logMessage("MSAcess database opened");
                OleDbDataReader reader = command.ExecuteReader();
                logMessage("Started reading MS acess db data");
                while (reader.Read())
                {
                    // Set while scanning the columns when the mass-flow unit code is -1, and
                    // applied to SourceType only after all columns are read, so it wins over the
                    // mapped SourceType value.
                    bool isSourceChanged = false;
                    if (reader.HasRows)
                    {
                        // A new GUID per Access row becomes the report key across all four tables.
                        string guid = Guid.NewGuid().ToString();
                        logMessage("Generated GUID");

                        // Clearing and re-adding the parameters for every row stops values from
                        // the previous row from carrying over; a column the row lacks keeps the
                        // placeholder added here.
                        cmdTestInfo.Parameters.Clear();
                        cmdDeviceInfo.Parameters.Clear();
                        cmdReport.Parameters.Clear();
                        cmdTestInfo.Parameters.AddWithValue("@RReportID", "");
                        cmdTestInfo.Parameters.AddWithValue("@RInstrumentOwner", "");
                        cmdTestInfo.Parameters.AddWithValue("@RCompanyName", "");
                        cmdTestInfo.Parameters.AddWithValue("@RTelephone", "");
                        cmdTestInfo.Parameters.AddWithValue("@RTestedBy", "");
                        cmdTestInfo.Parameters.AddWithValue("@RTestName", "");
                        cmdTestInfo.Parameters.AddWithValue("@RTestNote", "");
                        cmdTestInfo.Parameters.AddWithValue("@RMVDeviceOutput", "");

                        cmdDeviceInfo.Parameters.AddWithValue("@RTransmitterRevision", "");
                        cmdDeviceInfo.Parameters.AddWithValue("@RID", "");
                        cmdDeviceInfo.Parameters.AddWithValue("@RFieldbusTag_Str32", "");
                        cmdDeviceInfo.Parameters.AddWithValue("@RTransmitterModel", "");
                        cmdDeviceInfo.Parameters.AddWithValue("@RFinalAssemblyNumber", "");
                        cmdDeviceInfo.Parameters.AddWithValue("@RSensorType_Str16", "");
                        cmdDeviceInfo.Parameters.AddWithValue("@RManufacturer", "");
                        cmdDeviceInfo.Parameters.AddWithValue("@RProtocol", "");

                        cmdReport.Parameters.AddWithValue("@RID", "");
                        cmdReport.Parameters.AddWithValue("@RResult", "");
                        cmdReport.Parameters.AddWithValue("@RDateTime", "");
                        cmdReport.Parameters.AddWithValue("@RHartDevID_700", "");
                        cmdReport.Parameters.AddWithValue("@RSensorSerialNumber", "");
                        cmdReport.Parameters.AddWithValue("@RMVRunNumber", "");
                        cmdReport.Parameters.AddWithValue("@RSourceType", "");
                        cmdReport.Parameters.AddWithValue("@RIsOffline", "");
                        cmdReport.Parameters.AddWithValue("@RAMSTag", "");
                        cmdReport.Parameters.AddWithValue("@RTaskGroupName", "");

                        // The key parameters are set after the placeholders, so all three table
                        // rows of this Access row share the same GUID.
                        cmdTestInfo.Parameters["@RReportID"].Value = guid;
                        cmdDeviceInfo.Parameters["@RID"].Value = guid;
                        cmdReport.Parameters["@RID"].Value = guid;

                        // Holds the unmapped idMVCount column, used after the loop as a fallback
                        // run number.
                        object objMVCount = null;
                        // Columns are handled in reader order. The fallback and source-type
                        // decisions below rely on having seen every column of the row first.
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string DPIName = reader.GetName(i);
                            object oldValue = reader.GetValue(i);
                            // Captured before the DBNull check, so the stored DataMigration keeps
                            // the raw DBNull while the values written to SQLite use null.
                            DataMigration data = new DataMigration(DPIName, oldValue);
                            if (oldValue == DBNull.Value)
                            {
                                oldValue = null;
                            }
                            // Null here means the column has no entry in DicItemListName.
                            String itemName = GetDPIName(DPIName);
                            if (itemName != null)
                            {
                                // A mapped name can appear in more than one key list and then
                                // fills each matching command; it is also always written to MVData
                                // below.
                                if (lstTestInfoKey.Contains(itemName))
                                {
                                    cmdTestInfo.Parameters["@R" + itemName].Value = oldValue;
                                }
                                if (lstDeviceInfoKey.Contains(itemName))
                                {
                                    cmdDeviceInfo.Parameters["@R" + itemName].Value = oldValue;
                                }
                                if (lstReportKey.Contains(itemName))
                                {
                                    // The boolean result is stored as 1 or 0 in MVReport, and a
                                    // null value converts to false, giving 0. The item is then
                                    // renamed so its MVData row and DicDataMigrate key use MVState
                                    // instead of Result.
                                    if (itemName == "Result")
                                    {
                                        cmdReport.Parameters["@R" + itemName].Value = ((Convert.ToBoolean(oldValue)) ? 1 : 0);
                                        itemName = "MVState";
                                    }
                                    else if (itemName == "DateTime" && oldValue != null)
                                    {
                                        // The timestamp is written as text in year-month-day,
                                        // 24-hour format. A null date skips this branch and keeps
                                        // the placeholder value.
                                        String date = Convert.ToDateTime(oldValue).ToString("yyyy-MM-dd HH:mm:ss");
                                        cmdReport.Parameters["@R" + itemName].Value = date;
                                    }
                                    else
                                    {
                                        cmdReport.Parameters["@R" + itemName].Value = oldValue;
                                    }
                                }
                                // A unit code of -1 marks the row for SourceType 0; any other code
                                // leaves SourceType as mapped.
                                if (itemName == "StdOrSpclMassFlowRateUnitCode" && oldValue != null)
                                {
                                    Int16 valve=Convert.ToInt16(oldValue);
                                    if (valve == -1)
                                    {
                                        isSourceChanged = true;
                                    }
                                }
                                // Values of 100 or more are divided by 10000, so 100 becomes 0.01
                                // and 250 becomes 0.025. Smaller values are treated as already
                                // converted and written unchanged. Only the MVData value is
                                // scaled; the DataMigration captured above keeps the raw value.
                                if (itemName == "StiffnessLimitSetpoint" && oldValue != null)
                                {
                                    //Old Version 100% and new Version its .010
                                    Double valve = Convert.ToDouble(oldValue);
                                    if(valve>=100)
                                    {
                                        valve=valve/10000;
                                        oldValue = valve;
                                    }
                                }
                                // Indexer assignment rather than Add, so a repeated item name
                                // overwrites the earlier entry instead of throwing.
                                DicDataMigrate[itemName] = data;
                                // Parameters are rebuilt for each column, and each column is
                                // inserted immediately as one MVData row.
                                Insertcmd.Parameters.Clear();
                                Insertcmd.Parameters.AddWithValue("@RID", "");
                                Insertcmd.Parameters.AddWithValue("@RName", "");
                                Insertcmd.Parameters.AddWithValue("@RValue", "");
                                Insertcmd.Parameters["@RID"].Value = guid;
                                Insertcmd.Parameters["@RName"].Value = itemName;
                                Insertcmd.Parameters["@RValue"].Value = oldValue;
                                Insertcmd.ExecuteNonQuery();
                            }
                            else
                            {
                                // idMVCount has no mapping, so it is kept here for the run-number
                                // fallback; it is still logged as missed below.
                                if ((DPIName) == "idMVCount")
                                {
                                    objMVCount = oldValue;
                                }
                                logMessage(String.Format("Item Missed to add to New Database {0}", DPIName));
                            }
                        }
                        // Applied after the loop so it overrides whatever SourceType value the
                        // mapped column set.
                        if (isSourceChanged)
                        {
                            cmdReport.Parameters["@RSourceType"].Value = 0;
                        }
                        int reportCnt=0;
                        int tempCnt=0;
                        if (objMVCount != null)
                        {
                            // Both values go through String.Format and TryParse, so null, the
                            // placeholder or non-numeric text all leave 0. For example, run number
                            // null with idMVCount 7 gives reportCnt 0 and tempCnt 7, and the run
                            // number becomes 7; a run number of 3 is kept as is.
                            int.TryParse(String.Format("{0}", cmdReport.Parameters["@RMVRunNumber"].Value), out reportCnt);
                            int.TryParse(String.Format("{0}", objMVCount), out tempCnt);
                            if (reportCnt == 0 && tempCnt > 0)
                            {
                                cmdReport.Parameters["@RMVRunNumber"].Value = objMVCount;
                            }
                        }
                        // The three table rows are inserted only after every column of the Access
                        // row has been processed, because their parameters are filled during the
                        // column loop.
                        cmdTestInfo.ExecuteNonQuery();
                        logMessage("Added Data to MVTestInfo table");
                        cmdDeviceInfo.ExecuteNonQuery();
                        logMessage("Added Data to MVDeviceInfo table");
                        cmdReport.ExecuteNonQuery();
                        logMessage("Added Data to MVReportInfo table");
                        // Appended once per Access row after all of its inserts have run.
                        _lstDataMigration.Add(DicDataMigrate);
                    }
                }
                // Commits every MVData, MVTestInfo, MVDeviceInfo and MVReport insert from all
                // Access rows at once.
                sqlTransaction.Commit();
                dbConnection.Close();
                dbConnection.Dispose();
                #endregion
            }
            #region

            // Reached either after a finished migration, after the early jump when MVDeviceInfo
            // already had rows, or directly when either file was missing for the migration.
            SchemaUpgrade:
            if (File.Exists(oldversionDbPath))
            {
                // A second log file, separate from the migration log, again appended in the
                // working directory.
                m_LogFile = new StreamWriter("SnapOnDBUpdation.log",true);
                logMessage("Application Start execution");
                SQLiteConnection connection = new SQLiteConnection(string.Format("Data Source={0};Version=3;", oldversionDbPath));
                connection.Open();
                logMessage("Opened Database");
                int resultValue = 0;
                try
                {
                    //update version table
                    string query = "SELECT COUNT(ID) FROM DatabaseVersion WHERE MajorVersion = 2";
                    SQLiteCommand cmd = new SQLiteCommand(query, connection);
                    // A DatabaseVersion row with MajorVersion 2 marks the upgrade as done, so a
                    // count above 0 skips every statement below and the upgrade runs at most once
                    // per database.
                    resultValue = Convert.ToInt32(cmd.ExecuteScalar());
                    if (resultValue == 0)
                    {
                        // The version row is inserted first. Because ExecuteNoneQuery logs and
                        // swallows failures, a failing ALTER after it does not undo the version
                        // row, and the upgrade is not retried on the next run.
                        query = "INSERT INTO DatabaseVersion ( MajorVersion,MinorVersion,Description) VALUES(2,0,\"Application Version 3.2 Release\")";
                        ExecuteNoneQuery(query, connection);
                        // Each ALTER adds one column; a column that already exists makes that
                        // statement fail and be logged while the rest still run.
                        query = "ALTER TABLE MvSchedulerHistory ADD COLUMN ReasonCode INTEGER";
                        ExecuteNoneQuery(query, connection);
                        query = "ALTER TABLE MVTestInfo ADD COLUMN Location nvarchar(50)";
                        ExecuteNoneQuery(query, connection);
                        query = "ALTER TABLE MVTestInfo ADD COLUMN AppService nvarchar(50)";
                        ExecuteNoneQuery(query, connection);
                        query = "ALTER TABLE MVReport ADD COLUMN NextScheduledTime datetime";
                        ExecuteNoneQuery(query, connection);
                        query = "ALTER TABLE MVReport ADD COLUMN ReportFormat INTEGER";
                        ExecuteNoneQuery(query, connection);
                    }
                    cmd.Dispose();
                }

                catch (Exception exp)
                {
                    // Catches failures from the version check itself, since the statements run
                    // through ExecuteNoneQuery handle their own errors.
                    logMessage("Exception while Adding Column to MVTestInfo, " + exp.Message);
                }
                finally
                {
                    // The connection is closed in finally so it is released whether the version
                    // check succeeds or throws.
                    connection.Close();
                    connection.Dispose();
                }
            }
            #endregion
        }
        /// <summary>
        /// Translates an Access column name to its SQLite item name through DicItemListName,
        /// returning null when the column has no mapping. Callers use that null to route the column
        /// to the missed-item log.
        /// </summary>
        String GetDPIName(String name)
        {
            String DPIName=String.Empty;
            if (DicItemListName.ContainsKey(name))
            {
                DicItemListName.TryGetValue(name,out DPIName);
                return DPIName;
            }
            return null;
        }
        /// <summary>
        /// Prefixes each message with the local time in month/day/two-digit-year and 24-hour
        /// H:mm:ss form, e.g. a time part of 9:05:07. It needs m_LogFile to be opened first.
        /// </summary>
        private static void logMessage(String message)
        {
            String logFormat = String.Format("{0:MM/dd/yy H:mm:ss} {1}",DateTime.Now,message);
            m_LogFile.WriteLine(logFormat);
            // Flushing after every line keeps the log complete up to the last message even if the
            // process stops before the writer is closed.
            m_LogFile.Flush();
        }
        /// <summary>
        /// Runs one statement on the given open connection and returns the rows affected. It
        /// returns 0 when the statement throws, because the exception is logged and swallowed so
        /// the caller can keep going.
        /// </summary>
        int ExecuteNoneQuery(String sqlQuery, SQLiteConnection connection)
        {
            int resultValue = 0;
            try
            {
                SQLiteCommand cmd = new SQLiteCommand(sqlQuery, connection);
                resultValue = cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception exp)
            {
                // Logs the failing query text and the error message on separate indented lines so
                // each failed upgrade statement can be identified.
                logMessage(String.Format("Exception at FN ExecuteNoneQuery:\r\n\tQuery string : {0}\r\n\t{1} ", sqlQuery, exp.Message));
            }
            return resultValue;
        }
    }
}
