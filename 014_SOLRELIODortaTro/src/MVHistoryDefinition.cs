using SOLRELIO.Common;
using DPI.Util;
using System;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Data object which defines a history.
    /// </summary>
    [Serializable]
    public class MVHistoryDefinition : ControlDefinition
    {
        /// <summary>
        /// Serializable marker type with no members of its own; all its data comes from
        /// ControlDefinition.
        /// </summary>
        public MVHistoryDefinition() { }
    }
}
