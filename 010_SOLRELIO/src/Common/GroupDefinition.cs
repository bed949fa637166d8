using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
    /// <summary>
    /// A named list of device items read together.
    /// </summary>
    [Serializable]
    public class GroupDefinition : ElementDefinition
    {
        protected internal override Type GetChildElementType(string xmlName)
        {
            return typeof(GroupItemDefinition);
        }
    }

    /// <summary>
    /// An item of a group: its name, an optional label overriding the variable's and a feature
    /// expression that must match for it to be included.
    /// </summary>
    [Serializable]
    public class GroupItemDefinition : ElementDefinition
    {
        [ConfigXMLField("includeIf")]
        public string IncludeIf { get; set; }
    }
}
