using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
    /// <summary>
    /// A value formatter: its name and class.
    /// </summary>
    [Serializable]
    public class FormatterDefinition : ElementDefinition
    {
        [ConfigXMLField("type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// A value validator: its name and class.
    /// </summary>
    [Serializable]
    public class ValidatorDefinition : ElementDefinition
    {
        [ConfigXMLField("type")]
        public string Type { get; set; }
    }
}
