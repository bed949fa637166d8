using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
    /// <summary>
    /// A named group of alerts of a device's UI configuration.
    /// </summary>
    [Serializable]
    public class AlertGroupDefinition : ElementDefinition
    {
        protected internal override Type GetChildElementType(string xmlName)
        {
            return typeof(AlertDefinition);
        }
    }

    /// <summary>
    /// An alert: the device items telling whether it is active, its severity and its
    /// acknowledgement; its child holds the actions offered.
    /// </summary>
    [Serializable]
    public class AlertDefinition : ElementDefinition
    {
        [ConfigXMLField("activeItemName")]
        public string ActiveItemName { get; set; }

        [ConfigXMLField("severityItemName")]
        public string SeverityItemName { get; set; }

        [ConfigXMLField("acknowledgeItemName")]
        public string AcknowledgeItemName { get; set; }

        [ConfigXMLField("includeIf")]
        public string IncludeIf { get; set; }

        protected internal override Type GetChildElementType(string xmlName)
        {
            return typeof(AlertActionsDefinition);
        }
    }

    /// <summary>
    /// The actions (buttons) of an alert.
    /// </summary>
    [Serializable]
    public class AlertActionsDefinition : ElementDefinition
    {
        protected internal override Type GetChildElementType(string xmlName)
        {
            return typeof(AlertActionDefinition);
        }
    }

    /// <summary>
    /// A button of an alert; Text is its caption, set at run time.
    /// </summary>
    [Serializable]
    public class AlertActionDefinition : ElementDefinition
    {
        [ConfigXMLField("buttonType")]
        public string ButtonType { get; set; }

        [ConfigXMLField("text")]
        public string Text { get; set; }
    }
}
