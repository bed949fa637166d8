using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
    /// <summary>
    /// A widget (a window or tab of controls) of a device's UI configuration.
    /// </summary>
    [Serializable]
    public class WidgetDefinition : ControlDefinition
    {
        /// <summary>
        /// Whether the widget offers Apply for its changes.
        /// </summary>
        [ConfigXMLField("canSave")]
        public bool CanSave { get; set; }
    }

    /// <summary>
    /// A wizard widget: its pages (view) and the named paths through them (methodPaths).
    /// </summary>
    [Serializable]
    public class MethodWidgetDefinition : WidgetDefinition
    {
        /// <summary>
        /// Name of the path the wizard starts on.
        /// </summary>
        [ConfigXMLField("defaultMethodPath")]
        public string DefaultMethodPath { get; set; }

        /// <summary>
        /// The pages, by name (the child &lt;view&gt;).
        /// </summary>
        public MethodViewDefinition View
        {
            get { return GetElement("view") as MethodViewDefinition; }
        }

        protected internal override Type GetChildElementType(string xmlName)
        {
            switch (xmlName)
            {
                case "methodPaths":
                    return typeof(MethodPathCollectionDefinition);
                case "view":
                    return typeof(MethodViewDefinition);
                default:
                    return base.GetChildElementType(xmlName);
            }
        }
    }

    /// <summary>
    /// The pages of a wizard.
    /// </summary>
    [Serializable]
    public class MethodViewDefinition : ElementDefinition
    {
        protected internal override Type GetChildElementType(string xmlName)
        {
            return typeof(MethodPageDefinition);
        }
    }

    /// <summary>
    /// One wizard page: Type names the page class.
    /// </summary>
    [Serializable]
    public class MethodPageDefinition : ControlDefinition
    {
        [ConfigXMLField("type")]
        public string Type { get; set; }

        /// <summary>
        /// Whether the page closes the wizard (added after every path).
        /// </summary>
        [ConfigXMLField("isLast")]
        public bool IsLast { get; set; }
    }

    /// <summary>
    /// The named paths of a wizard.
    /// </summary>
    [Serializable]
    public class MethodPathCollectionDefinition : ElementDefinition
    {
        protected internal override Type GetChildElementType(string xmlName)
        {
            return typeof(MethodPathDefinition);
        }
    }

    /// <summary>
    /// A path: the pages, in order, by name.
    /// </summary>
    [Serializable]
    public class MethodPathDefinition : ElementDefinition
    {
        protected internal override Type GetChildElementType(string xmlName)
        {
            return typeof(MethodPageNameDefinition);
        }
    }

    /// <summary>
    /// A page of a path (its name).
    /// </summary>
    [Serializable]
    public class MethodPageNameDefinition : ElementDefinition
    {
    }
}
