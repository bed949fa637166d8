/*
 * Integer device type codes, one constant per transmitter model. AppConstants builds some of its
 * values from these: the DeviceType enum and the licence device-type codes use the TYPE_5700,
 * TYPE_4200 and TYPE_4700 constants. Its CPType values mirror TYPE_700_CORE and TYPE_800_ECP, so
 * changing a code here changes those values too. The codes are not unique, so a value cannot
 * always be mapped back to a single name.
 */
namespace SOLRELIO.DortaTro
{   
    public class GalravioTransmitter
    {
        public const int TYPE_2700_CONFIGIO = 36;
        public const int TYPE_1500 = 37;
        public const int TYPE_2700_ISOUTPUT = 38;
        public const int TYPE_1700_ISOUTPUT = 39;
        public const int TYPE_1700_ANALOG = 41;
        public const int TYPE_2700_ANALOG = 42;
        /// <summary>
        /// Written in hex, this is 8192.
        /// </summary>
        public const int TYPE_2700_FIELDBUS = 0x2000;
        public const int TYPE_2700_PROFIBUS = 44;
        public const int TYPE_2750_CONFIGIO = 45;
        /// <summary>
        /// AppConstants.CPType.CoreProcessor repeats this value as a literal (40) rather than
        /// referencing it.
        /// </summary>
        public const int TYPE_700_CORE = 40;
        /// <summary>
        /// AppConstants.CPType.EnhancedCoreProcessor repeats this value as a literal (50).
        /// </summary>
        public const int TYPE_800_ECP = 50;
        public const int TYPE_1400_ANALOG = 51;
        public const int TYPE_2400_ANALOG = 52;
        public const int TYPE_2400_FIELDBUS = 53;
        public const int TYPE_2400_DEVICENET = 54;
        public const int TYPE_2400_PROFIBUS = 55;
        public const int TYPE_FMT = 57;
        public const int TYPE_2200S = 58;
        public const int TYPE_FMT_PROFIBUS = 59;
        public const int TYPE_800M_ECP = 80;

        public const int TYPE_IFT_9701_03 = 30;
        public const int TYPE_RFT_9712 = 7;
        public const int TYPE_RFT_9739 = 21;
        public const int TYPE_RFT_9709 = 33;
        public const int TYPE_ALTUS_NOC = 60;
        public const int TYPE_SERIES3000 = 65;
        public const int TYPE_ALL = 999;
        public const int TYPE_MVD = 998;
        public const int TYPE_MVD_9739 = 22;
        public const int TYPE_2500 = 361;
        public const int TYPE_2700AQIMING = 421;
        public const int TYPE_ORION = 61;
        /// <summary>
        /// Shares 22 with TYPE_MVD_9739, so comparing against either constant matches both types.
        /// </summary>
        public const int TYPE_FORK = 22;
        public const int TYPE_CDM = 23;
        public const int TYPE_FDM = 0;
        public const int TYPE_5700_Analog = 8006;
        public const int TYPE_5700_ISOUTPUT = 8007;
        public const int TYPE_HART7_2500_2700C = 7972;
        public const int TYPE_HART7_2700_Analog = 7978;
        public const int TYPE_HART7_1700I_Analog = 7975;
        public const int TYPE_HART7_1700_Analog = 7977;
        public const int TYPE_HART7_1500_Analog = 7973;
        public const int TYPE_HART7_2700I_Analog = 7974;
        /// <summary>
        /// Shares 23 with TYPE_CDM; a C# switch cannot have both as separate case labels.
        /// </summary>
        public const int TYPE_Mercury = 23;
        /// <summary>
        /// Referenced by AppConstants.DeviceType.CODE_5700 and
        /// AppConstants.JakartaConfigurationDeviceTypeCode.
        /// </summary>
        public const int TYPE_5700_FIELDBUS = 22272;
        /// <summary>
        /// Referenced by AppConstants.Analog4200TripleVariableDeviceTypeCode.
        /// </summary>
        public const int TYPE_4200 = 8011;
        public const int TYPE_4700 = 8012;
    }
}
