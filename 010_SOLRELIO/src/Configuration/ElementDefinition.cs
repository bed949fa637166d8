using System;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// A configuration element with the attributes most definitions share.
    /// </summary>
    [Serializable]
    public class ElementDefinition : ConfigurationElement
    {
        /// <summary>
        /// Name of the runtime class the element stands for (looked up in the typeSection).
        /// </summary>
        [ConfigXMLField("typeOf")]
        public string TypeOf { get; set; }

        /// <summary>
        /// The value attribute, or the element's text.
        /// </summary>
        [ConfigXMLField("value")]
        public string Value { get; set; }

        /// <summary>
        /// Resource key of the text shown for the element.
        /// </summary>
        [ConfigXMLField("label")]
        public string Label { get; set; }
    }
}
