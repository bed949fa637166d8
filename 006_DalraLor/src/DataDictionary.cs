/*
 * Holds one key and two string values as settable properties, with no logic of its own; nothing in
 * this file reads or writes them.
 */
using System.Data.Linq;
using DbLinq.Sqlite;
using DPI;
using SOLRELIO.Common;
using SOLRELIO.UI;
using SOLRELIO.DortaTro;
using SOLRELIO.Configuration;
using SOLRELIO.Network;
using DPI.Localization;
using System.Data.Common;
using System.Data.SQLite;

namespace DalraLor
{
    public class DataDictionary
    {
        public string DataKey { get; set; }
        public string DataValue { get; set; }
        public string DataValueResult { get; set; }
    }
}
