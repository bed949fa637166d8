using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Common
{
    /// <summary>
    /// Each property is filled from the XML attribute named in its ConfigXMLField, so renaming an
    /// attribute string breaks existing configuration files. The class is Serializable, so it must
    /// remain serializable.
    /// </summary>
    [Serializable]
    public class HyperlinkDefinition : ControlDefinition
    {
        /// <summary>
        /// Configured command name
        /// </summary>
        [ConfigXMLField("commandName")]
        public string CommandName { get; set; }

        /// <summary>
        /// Short cut key
        /// </summary>
        [ConfigXMLField("shortCutKey")]
        public string ShortCutKey { get; set; }

        /// <summary>
        /// The name of the launcher
        /// </summary>
        [ConfigXMLField("launcher")]
        public string Launcher { get; set; }


        /// <summary>
        /// The configured action
        /// </summary>
        [ConfigXMLField("action")]
        public string Action { get; set; }

        /// <summary>
        /// The folder or address the link opens
        /// </summary>
        [ConfigXMLField("navigateUrl")]
        public string NavigateUrl { get; set; }

    }
}
