using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.HART
{
    /// <summary>
    /// One configured HART command: its name, number, frame type, the command class (Type) and its
    /// parameter tags, split by element type into request, reply and their extended forms.
    /// </summary>
    public class HartCommandDefinition : ConfigurationElement
    {
        [ConfigXMLField("number")]
        public string Number { get; set; }

        /// <summary>
        /// "Short" or "Long".
        /// </summary>
        [ConfigXMLField("frameType")]
        public string FrameType { get; set; }

        /// <summary>
        /// Command class, "Namespace.Type, Assembly"; without one the command only describes frames.
        /// </summary>
        [ConfigXMLField("type")]
        public string Type { get; set; }

        public HartParameterTagCollection Request
        {
            get { return Tags<HartRequestDefinition>(); }
        }

        public HartParameterTagCollection Reply
        {
            get { return Tags<HartReplyDefinition>(); }
        }

        public HartParameterTagCollection ExtendedRequest
        {
            get { return Tags<HartExtensionRequestDefinition>(); }
        }

        public HartParameterTagCollection ExtendedReply
        {
            get { return Tags<HartExtensionReplyDefinition>(); }
        }

        /// <summary>
        /// Response codes with their meaning, from the command's status children.
        /// </summary>
        public Dictionary<int, ErrorDefinition> CommandStatus
        {
            get
            {
                Dictionary<int, ErrorDefinition> status = new Dictionary<int, ErrorDefinition>();
                foreach (HartCommandStatusDefinition definition in Children.OfType<HartCommandStatusDefinition>())
                {
                    status[definition.Code] = new ErrorDefinition { Code = definition.Code, SpecErrorCode = definition.Code, Classification = definition.Classification, Message = definition.Message };
                }
                return status;
            }
        }

        /// <summary>
        /// Class of a child by its tag: request, reply, extendedRequest, extendedReply, status.
        /// </summary>
        protected override Type GetChildElementType(string xmlName)
        {
            switch (xmlName)
            {
                case "request": return typeof(HartRequestDefinition);
                case "reply": return typeof(HartReplyDefinition);
                case "extendedRequest": return typeof(HartExtensionRequestDefinition);
                case "extendedReply": return typeof(HartExtensionReplyDefinition);
                case "status": return typeof(HartCommandStatusDefinition);
                default: return base.GetChildElementType(xmlName);
            }
        }

        private HartParameterTagCollection Tags<T>() where T : HartParameterTag
        {
            HartParameterTagCollection tags = new HartParameterTagCollection();
            tags.AddRange(Children.OfType<T>());
            return tags;
        }
    }

    /// <summary>
    /// A response code of a command: Classification "Error" keeps it an error, any other makes the
    /// reply good; Message names the text shown for it.
    /// </summary>
    public class HartCommandStatusDefinition : ConfigurationElement
    {
        [ConfigXMLField("code")]
        public int Code { get; set; }

        [ConfigXMLField("classification")]
        public string Classification { get; set; }

        [ConfigXMLField("message")]
        public string Message { get; set; }
    }
}
