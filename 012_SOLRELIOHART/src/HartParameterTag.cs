using System.Collections.Generic;
using SOLRELIO.Configuration;

namespace SOLRELIO.HART
{
    /// <summary>
    /// One parameter of a configured HART command (request, reply or their extended forms), in frame
    /// order. For extended-reply items of the alarm log, Value is the alarm group, Group the reply
    /// parameter holding the bit and Index the bit number.
    /// </summary>
    public class HartParameterTag : ConfigurationElement
    {
        [ConfigXMLField("length")]
        public int Length { get; set; }

        [ConfigXMLField("dataType")]
        public string DataType { get; set; }

        /// <summary>
        /// Configured value; null when the element has none.
        /// </summary>
        [ConfigXMLField("value")]
        public string Value { get; set; }

        [ConfigXMLField("group")]
        public string Group { get; set; }

        [ConfigXMLField("index")]
        public int Index { get; set; }

        /// <summary>
        /// Written values are remembered by the data source and reused when not written.
        /// </summary>
        [ConfigXMLField("isCacheable")]
        public bool IsCacheable { get; set; }

        /// <summary>
        /// "Read" or "Write" puts the item on that side of the item-to-command map; without it,
        /// request items are written and reply items read through this command.
        /// </summary>
        [ConfigXMLField("access")]
        public string Access { get; set; }
    }

    /// <summary>
    /// Base of the request/reply element types of the command configuration (DeviceDefinition.cs).
    /// </summary>
    public class HartDataItemDefinition : HartParameterTag
    {
    }

    /// <summary>
    /// Parameter tags in frame order; Find(name) answers null for an unknown name.
    /// </summary>
    public class HartParameterTagCollection : List<HartParameterTag>
    {
        public HartParameterTag Find(string name)
        {
            return Find(delegate (HartParameterTag tag) { return tag.Name == name; });
        }
    }
}
