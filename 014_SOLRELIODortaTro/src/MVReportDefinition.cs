using SOLRELIO.Common;
using DPI.Util;
using System;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Data object which defines a report.
    /// </summary>
    [Serializable]
    public class MVReportDefinition : ControlDefinition
    {
        /// <summary>
        /// Serializable marker type with no members of its own; all its data comes from
        /// ControlDefinition.
        /// </summary>
        public MVReportDefinition() { }
    }
}
