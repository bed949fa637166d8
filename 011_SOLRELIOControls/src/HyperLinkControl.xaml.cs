using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Navigation;
using DPI;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Interaction logic for HyperLinkControl.xaml
    /// </summary>
    public partial class HyperLinkControl : DataControl
    {
        private HyperlinkDefinition hyperlinkDef;

        /// <summary>
        /// Initializes the control. This method is invoked when the control is created
        /// programmatically.
        /// </summary>
        public HyperLinkControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes contents.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // Other definition types give null here, so the caption stays empty.
            hyperlinkDef = Definition as HyperlinkDefinition;
            
            if (hyperlinkDef != null)
            {
                HyperLinkText.Text = Controller.ResourceProvider.GetString(hyperlinkDef.Label);

                if (!string.IsNullOrWhiteSpace(hyperlinkDef.NavigateUrl))
                {
                    // The Uri constructor throws on a relative path. An absolute path such as
                    // C:\Data becomes a file URI.
                    HyperLink.NavigateUri = new Uri(hyperlinkDef.NavigateUrl);
                }
                if (!string.IsNullOrWhiteSpace(Definition.Margin))
                {
                    string[] marginStr = Definition.Margin.Split(',');
                    // Margin must hold four comma-separated numbers in left, top, right, bottom
                    // order, e.g. "5,0,5,0". Fewer parts or non-numeric parts throw.
                    Margin = new Thickness(Convert.ToDouble(marginStr[0]), Convert.ToDouble(marginStr[1]),
                        Convert.ToDouble(marginStr[2]), Convert.ToDouble(marginStr[3]));
                }
            }
        }

        /// <summary>
        /// Sets the navigation URL dynamically
        /// </summary>
        public void SetNavigationURL(string url)
        {
            HyperLink.NavigateUri = new Uri(url);
        }
        
        /// <summary>
        /// Responds to culture change events for the control.
        /// </summary>
        /// <param name="culture">The new culture name.</param>
        public override void OnCultureChanged(string culture)
        {
            base.OnCultureChanged(culture);
            
            //re-initialize properties that are text based
            HyperLinkText.Text = Controller.ResourceProvider.GetString(Definition.Label);
        }

        /// <summary>
        /// Close the control when parent window closes
        /// </summary>
        public override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// Called when [request navigate].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.RequestNavigateEventArgs" /> instance
        /// containing the event data.</param>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Clicks do nothing unless Initialize found a HyperlinkDefinition, even after
                // SetNavigationURL has set a target.
                if (hyperlinkDef != null)
                {
                    //validate the work directory before navigation
                    if (HyperLink.NavigateUri != null && Directory.Exists(HyperLink.NavigateUri.LocalPath))
                    {
                        // This is reached only when the target's local path is an existing
                        // directory; the shell opens it.
                        Process.Start(HyperLink.NavigateUri.ToString());
                    }
                    else
                    {
                        Log.Error("HyperLink Clicked: The Specified Directory: "
                            + HyperLink.NavigateUri + "Does NOT Exists.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from the check or the launch are logged and not rethrown, so a click
                // never throws out of the handler.
                Log.Error("Failed to launch window associated with operation in HyperLinkControl class", ex);
            }
        }
    }
}
