using System;
using SOLRELIO.Common;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Data object which defines a Chart.
    /// </summary>
    [Serializable]
    public class MVChartDefinition : ControlDefinition
    {
        /// <summary>
        /// Serializable marker type with no members of its own; all its data comes from
        /// ControlDefinition.
        /// </summary>
        public MVChartDefinition() { }
    }
}
