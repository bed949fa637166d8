using System;
using SOLRELIO.Common;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// The variables of a device: children are FDAVariableDefinitions unless the typeSection or
    /// the declaration's elementType names another class.
    /// </summary>
    public class VariableSection : Section
    {
        public VariableSection(string name, Configuration configuration)
            : base(name, configuration)
        {
            ElementType = typeof(FDAVariableDefinition);
        }
    }
}
