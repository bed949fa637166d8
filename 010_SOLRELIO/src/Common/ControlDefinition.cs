using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
    /// <summary>
    /// A UI control of a device's UI configuration; its children are controls too.
    /// </summary>
    [Serializable]
    public class ControlDefinition : ElementDefinition
    {
        public ControlDefinition()
        {
            ElementIndex = -1;
            Enabled = true;
            Visible = true;
            Width = -1;
            Height = -1;
        }

        /// <summary>
        /// Position among its siblings; negative until set.
        /// </summary>
        [ConfigXMLField("elementIndex")]
        public int ElementIndex { get; set; }

        [ConfigXMLField("enabled")]
        public bool Enabled { get; set; }

        [ConfigXMLField("visible")]
        public bool Visible { get; set; }

        [ConfigXMLField("scroll")]
        public bool Scroll { get; set; }

        /// <summary>
        /// "left,top,right,bottom".
        /// </summary>
        [ConfigXMLField("margin")]
        public string Margin { get; set; }

        /// <summary>
        /// Feature expressions that enable, show or include the control.
        /// </summary>
        [ConfigXMLField("enableIf")]
        public string EnableIf { get; set; }

        [ConfigXMLField("visibleIf")]
        public string VisibleIf { get; set; }

        [ConfigXMLField("includeIf")]
        public string IncludeIf { get; set; }

        /// <summary>
        /// Resource key of the help text.
        /// </summary>
        [ConfigXMLField("description")]
        public string Description { get; set; }

        /// <summary>
        /// Name of the device variable the control shows.
        /// </summary>
        [ConfigXMLField("dataItem")]
        public string DataItem { get; set; }

        [ConfigXMLField("isDefault")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Name of the widget operation a button runs (else the button's name).
        /// </summary>
        [ConfigXMLField("operation")]
        public string Operation { get; set; }

        [ConfigXMLField("isImageRadioButton")]
        public bool IsImageRadioButton { get; set; }

        /// <summary>
        /// Width and height; -1 leaves them to the layout.
        /// </summary>
        [ConfigXMLField("width")]
        public double Width { get; set; }

        [ConfigXMLField("height")]
        public double Height { get; set; }

        protected internal override Type GetChildElementType(string xmlName)
        {
            return typeof(ControlDefinition);
        }
    }

    /// <summary>
    /// A control that arranges child controls.
    /// </summary>
    [Serializable]
    public class LayoutDefinition : ControlDefinition
    {
    }

    /// <summary>
    /// Child controls stacked in one direction.
    /// </summary>
    [Serializable]
    public class StackLayoutDefinition : LayoutDefinition
    {
        public StackLayoutDefinition()
        {
            MinWidth = -1;
        }

        /// <summary>
        /// "Horizontal" or "Vertical".
        /// </summary>
        [ConfigXMLField("orientation")]
        public string Orientation { get; set; }

        [ConfigXMLField("horizontalAlignment")]
        public string HorizontalAlignment { get; set; }

        [ConfigXMLField("verticalAlignment")]
        public string VerticalAlignment { get; set; }

        [ConfigXMLField("minWidth")]
        public double MinWidth { get; set; }
    }

    /// <summary>
    /// A set of options laid out together (its Height sizes the stack holding it).
    /// </summary>
    [Serializable]
    public class WaveOptionSetDefinition : LayoutDefinition
    {
    }

    /// <summary>
    /// A menu entry that launches a use case.
    /// </summary>
    [Serializable]
    public class MenuItemDefinition : ControlDefinition
    {
    }

    /// <summary>
    /// A radio button over a device variable, optionally with an image.
    /// </summary>
    [Serializable]
    public class RadioButtonDefinition : ControlDefinition
    {
        [ConfigXMLField("toolTip")]
        public string ToolTip { get; set; }

        [ConfigXMLField("imageSource")]
        public string ImageSource { get; set; }

        [ConfigXMLField("imageMargin")]
        public string ImageMargin { get; set; }

        [ConfigXMLField("radiobuttonMargin")]
        public string RadiobuttonMargin { get; set; }

        [ConfigXMLField("groupName")]
        public string GroupName { get; set; }

        /// <summary>
        /// Whether a change is written to the device at once.
        /// </summary>
        [ConfigXMLField("autoWrite")]
        public bool AutoWrite { get; set; }
    }

    /// <summary>
    /// A progress bar over a device variable.
    /// </summary>
    [Serializable]
    public class ProgressBarDefinition : ControlDefinition
    {
        public ProgressBarDefinition()
        {
            Maximum = 100;
        }

        [ConfigXMLField("minimum")]
        public double Minimum { get; set; }

        [ConfigXMLField("maximum")]
        public double Maximum { get; set; }
    }
}
