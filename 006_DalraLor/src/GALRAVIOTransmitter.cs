/*
 * Gathers integer device type codes as public constants, with no logic of its own. Code elsewhere
 * compares a device's type code against these names. Some names share a value, so a code cannot
 * always be mapped back to a single name.
 */
using DPI;
using System.Data.Linq;
using DbLinq.Sqlite;
using SOLRELIO.Common;
using System.Data.Common;
using SOLRELIO.DortaTro;
using System.Data.SQLite;

namespace DalraLor
{
    /// <summary>
    /// Only constants live here, so the class is used by its name and never needs an instance.
    /// </summary>
    public class GalravioTransmitter
    {        
        /// <summary>
        /// The codes are not in order and some are far apart, such as 8192 and 999, so no range
        /// check can stand in for comparing against the named values.
        /// </summary>
        public const int TYPE_2700_CONFIGIO = 36;
        public const int TYPE_1500 = 37;
        public const int TYPE_2700_ISOUTPUT = 38;
        public const int TYPE_1700_ISOUTPUT = 39;
        public const int TYPE_1700_ANALOG = 41;
        public const int TYPE_2700_ANALOG = 42;
        public const int TYPE_2700_FIELDBUS = 8192;
        public const int TYPE_2700_PROFIBUS = 44;
        public const int TYPE_2750_CONFIGIO = 45;
        public const int TYPE_700_CORE = 40;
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
        /// TYPE_FORK and TYPE_MVD_9739 are both 22, so a switch cannot use both as case labels and
        /// a match on 22 fits either name.
        /// </summary>
        public const int TYPE_FORK = 22;
        public const int TYPE_CDM = 23;
        public const int TYPE_FDM = 0;
        public const int TYPE_5700_Analog = 8006;
        public const int TYPE_5700_ISOUTPUT = 8007;
        
        /// <summary>
        /// TYPE_Mercury has the same value, 23, as TYPE_CDM, so the two cannot be told apart by
        /// value.
        /// </summary>
        public const int TYPE_Mercury = 23;
        
        /// <summary>
        /// These codes are written in hex and sit in one block from 0x1F24 to 0x1F2A.
        /// </summary>
        public const int TYPE_HART7_2500_2700C = 0x1F24;
        public const int TYPE_HART7_2700_Analog = 0x1F2A;
        public const int TYPE_HART7_1700I_Analog = 0x1F27;
        public const int TYPE_HART7_1700_Analog = 0x1F29;
        public const int TYPE_HART7_1500_Analog = 0x1F25;
        public const int TYPE_HART7_2700I_Analog = 0x1F26;

        /// <summary>
        /// The literal is hex, so its value is 22272 and not 5700; comparing it with a decimal 5700
        /// will never match.
        /// </summary>
        public const int TYPE_5700_FIELDBUS = 0x005700;

        public const int TYPE_4200 = 0x1F4B;
        public const int TYPE_4700 = 0x1F4C;


    }
}
