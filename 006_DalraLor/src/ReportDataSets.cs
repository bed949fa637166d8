/*
 * Groups a report, its test info and a state flag as settable properties; nothing in this file
 * sets or reads them.
 */
using DPI;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;
using SOLRELIO.Configuration;
using SOLRELIO.UI;
using SOLRELIO.Network;
namespace DalraLor
{
    class ReportDataSets
    {
        public MVReport Report { get; set; }
        public MVTestInfo TestInfo { get; set; }
        public bool MVState { get; set; } 
    }
}
