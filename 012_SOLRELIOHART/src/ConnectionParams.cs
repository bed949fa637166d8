/*
 * A string-keyed dictionary of connection settings whose key names are exposed as static fields,
 * so every caller indexes it with the same strings.
 */
using System;
using System.Collections.Generic;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Represents the connection params.
    /// </summary>
    /// <CreatedDate> 07-May-12</CreatedDate>
    public class ConnectionParams : Dictionary<string, object>
    {
        public ConnectionParams () {}

        public static readonly String PORT = "PORT";
        public static readonly String TYPE = "TYPE";
        public static readonly String STOP_BITS = "STOP_BITS";
        public static readonly String PARITY = "PARITY";
        /// <summary>
        /// The key text is BAUDRATE, without the underscore that the field name has.
        /// </summary>
        public static readonly String BAUD_RATE = "BAUDRATE";
        public static readonly String ADDRESS = "ADDRESS";
        public static readonly String TOGGLES_RTS = "TOGGLES_RTS";
        public static readonly String MASTER_TYPE = "MASTER_TYPE";
    }
}
