using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
    /// <summary>
    /// The errors a command can answer, by code: ErrorDefinition children.
    /// </summary>
    [Serializable]
    public class CommandStatusDefinition : ElementDefinition
    {
        /// <summary>
        /// The error with that code, if configured.
        /// </summary>
        public bool TryGetValue(int code, out ErrorDefinition error)
        {
            foreach (IConfigurationElement child in Children)
            {
                ErrorDefinition definition = child as ErrorDefinition;
                if (definition != null && definition.Code == code)
                {
                    error = definition;
                    return true;
                }
            }
            error = null;
            return false;
        }

        protected internal override Type GetChildElementType(string xmlName)
        {
            return typeof(ErrorDefinition);
        }
    }
}
