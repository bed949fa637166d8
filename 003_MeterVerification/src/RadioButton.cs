/*
 * Provides a WPF radio-button control whose checked state is mirrored into a data item fetched
 * from the controller. Initialize reads the definition to set label, optional image, margins,
 * group, default check, visibility and enabled state, then subscribes to the item's
 * PropertyChanged and the resource provider's LanguageChanged. User actions (clicking the button,
 * its text block or its image) reach OnDataChanged, which writes the checked state into the item
 * and highlights it as hot when the group does not auto-write and the choice is not the default.
 * Each public setter marshals itself onto the dispatcher thread by re-invoking through a private
 * delegate, and most of them require Initialize to have assigned DataItem first.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using DPI.Localization;
using SOLRELIO.UI;

namespace MeterVerification
{
    /// <summary>
    /// Interaction logic for RadioButton.xaml
    /// </summary>
    public partial class RadioButton : DataControl
    {
        public IDPIContainer Container { get; set; }

        public RadioButton()
            : base()
        {
            InitializeComponent();
            // Every handler attached here is detached in Dispose with a fresh delegate, which
            // works because delegate equality compares target and method rather than instance.
            radiobutton.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(radiobutton_PreviewMouseMove);
            radiobutton.Checked += new System.Windows.RoutedEventHandler(DPIRadioButton_Checked);
            radiobutton.Unchecked += new System.Windows.RoutedEventHandler(DPIRadioButton_Unchecked);
            this.txtblock.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(txtblock_PreviewMouseLeftButtonDown);
            this.txtblock.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(txtblock_PreviewMouseMove);
        }

        void txtblock_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hovering shows help and label text; the definition holds resource keys, so each is
            // resolved through the controller's resource provider before display.
            this.Controller.ShowControlHelp(this.Controller.ResourceProvider.GetString(this.Definition.Description));
            this.Controller.ShowControlLabel(this.Controller.ResourceProvider.GetString(this.Definition.Label));
        }

        void radiobutton_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Controller.ShowControlHelp(this.Controller.ResourceProvider.GetString(this.Definition.Description));
            this.Controller.ShowControlLabel(this.Controller.ResourceProvider.GetString(this.Definition.Label));
        }

        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                radiobutton.PreviewMouseMove -= new System.Windows.Input.MouseEventHandler(radiobutton_PreviewMouseMove);
                radiobutton.Checked -= new System.Windows.RoutedEventHandler(DPIRadioButton_Checked);
                radiobutton.Unchecked -= new System.Windows.RoutedEventHandler(DPIRadioButton_Unchecked);
                this.txtblock.PreviewMouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(txtblock_PreviewMouseLeftButtonDown);
                this.txtblock.PreviewMouseMove -= new System.Windows.Input.MouseEventHandler(txtblock_PreviewMouseMove);
            }
            base.Dispose(disposable);
        }

        private void txtblock_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking the label only checks the button when it is enabled; changing IsChecked
            // from false to true raises Checked, so OnDataChanged records the selection, while a
            // button that is already checked raises nothing.
            if (radiobutton.IsEnabled)
            {
                radiobutton.IsChecked = true;
            }

            // A blank description leaves any earlier tooltip on the control untouched.
            if (!string.IsNullOrEmpty(this.Definition.Description))
            {
                this.ToolTip = this.Controller.ResourceProvider.GetString(this.Definition.Description);
            }
        }

        private void DPIRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking also routes here, so when another button in the same group takes the
            // selection, this item is updated to false and its highlight is cleared.
            OnDataChanged();
        }

        private void DPIRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            OnDataChanged();
        }

        /// <summary>
        /// Backing store for Enabled, kept apart from IsEnabled so the getter returns the last
        /// value written through this property.
        /// </summary>
        bool _IsControlEnabled = true;
        public override bool Enabled
        {
            get
            {
                return _IsControlEnabled;
            }
            set
            {
                // Dispatcher.Invoke is synchronous, so the early return runs only after the UI
                // thread has applied the value; the branch below repeats the same steps for
                // callers already on that thread.
                if (this.Dispatcher.CheckAccess() == false)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        _IsControlEnabled = value;
                        base.IsEnabled = value;

                        // Reads the field just written, so a disable also refreshes the button's
                        // tooltip through SetToolTip.
                        if (this.Enabled == false)
                        {
                            this.SetToolTip();
                        }
                    }));
                    return;
                }
                _IsControlEnabled = value;
                base.IsEnabled = value;

                if (this.Enabled == false)
                {
                    this.SetToolTip();
                }
            }
        }

        /// <summary>
        /// Gets or sets the Data Item associated with this control
        /// </summary>
        public DataItem DataItem
        {
            get;
            set;
        }

        /// <summary>
        /// Off the UI thread the method queues itself; on the re-entered call CheckAccess succeeds
        /// and the text is written.
        /// </summary>
        public void SetText(string value)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.txtblock.Text = value;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new SetTextDelegate(SetText), value);
            }
        }

        /// <summary>
        /// Setting IsChecked raises Checked or Unchecked when the state changes, which already
        /// calls OnDataChanged; for true it runs again after DataItem is updated, so a
        /// false-to-true change passes through OnDataChanged twice.
        /// </summary>
        public void SetDPIRadioButtonChecked(bool value)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.radiobutton.IsChecked = value;
                DataItem.Checked = value;
                DataItem.Value = value;
                if (value == true)
                {
                    OnDataChanged();
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new SetDPIRadioButtonCheckedDelegate(SetDPIRadioButtonChecked), value);
            }
        }

        /// <summary>
        /// IsDefault is updated before the button changes, so every OnDataChanged triggered here
        /// sees the new value; for true, the explicit call runs before IsChecked is set and so
        /// still reads the previous button state.
        /// </summary>
        public void SetDataItemChecked(bool value)
        {
            if (this.Dispatcher.CheckAccess())
            {
                if (value)
                {
                    this.Definition.IsDefault = true;   
                    this.OnDataChanged();                 
                }
                else
                {
                    this.Definition.IsDefault = false;  
                }
                this.radiobutton.IsChecked = value;
                this.DataItem.Checked = value;
                this.DataItem.Value = value;               

            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new SetDataItemCheckedDelegate(SetDataItemChecked), value);
            }
        }

        /// <summary>
        /// Unlike SetDataItemChecked there is no explicit OnDataChanged, yet changing IsChecked
        /// still fires the Checked or Unchecked handler, and because IsDefault is set first a true
        /// value takes the non-hot path.
        /// </summary>
        public void RadioButtonChecked(bool value)
        {
            if (this.Dispatcher.CheckAccess())
            {
                if (value)
                {
                    this.Definition.IsDefault = true;
                    this.radiobutton.IsChecked = true;                   
                }
                else
                {                   
                    this.Definition.IsDefault = false;
                    this.radiobutton.IsChecked = false;
                }
                this.DataItem.Checked = value;
                this.DataItem.Value = value;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new SetRadioButtonCheckedDelegate(RadioButtonChecked), value);
            }
        }

        /// <summary>
        /// Reads IsChecked.Value, so an indeterminate (null) button state would make this throw
        /// InvalidOperationException.
        /// </summary>
        public bool IsChecked()
        {
            if (this.Dispatcher.CheckAccess())
            {
                return radiobutton.IsChecked.Value;
            }
            else
            {
                // Dispatcher.Invoke returns object, so the re-invoked result is unboxed here.
                return (bool)this.Dispatcher.Invoke(DispatcherPriority.Normal, new SetDataItemIsCheckedDelegate(IsChecked));
            }
        }

        /// <summary>
        /// Only the inner button, text block and item flag change; the control's own IsEnabled and
        /// the Enabled field are left as they were.
        /// </summary>
        public void SetDataItemEnabled(bool value)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.radiobutton.IsEnabled = value;
                this.DataItem.Enabled = value;
                this.txtblock.IsEnabled = value;
                if(!value)
                {                   
                    this.txtblock.Foreground = new BrushConverter().ConvertFromString("#525252") as SolidColorBrush; //Color is changed to grey if it is disabled.
                }
                else
                {                    
                   this.txtblock.Foreground = new BrushConverter().ConvertFromString("#000000") as SolidColorBrush; //Color is changed to black if it is Enabled.
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new SetDataItemEnabledDelegate(SetDataItemEnabled), value);
            }
        }

        /// <summary>
        /// Gets or sets the DefaultValue
        /// </summary>
        public bool DefaultValue
        {
            get;
            set;
        }

        string _SelectedRadioBUttton = string.Empty;
        public string SelectedRadioButton
        {
            get
            {
                return _SelectedRadioBUttton;
            }
            set
            {
                _SelectedRadioBUttton = value;
            }
        }

        /// <summary>
        /// Removes the yellow hot highlight painted by OnDataChanged without changing the item's
        /// IsHot flag.
        /// </summary>
        public void SetBackgroundempty()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.txtblock.Background = null;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new SetBackgroundemptyDelegate(SetBackgroundempty));
            }
        }

        /// <summary>
        /// The button's tooltip is only set when the definition is a RadioButtonDefinition whose
        /// ToolTip is non-blank; the text itself is resolved from the Description key through the
        /// device's resource provider.
        /// </summary>
        public void SetToolTip()
        {
            if (this.Dispatcher.CheckAccess())
            {
                if (this.Definition != null)
                {
                    RadioButtonDefinition d = this.Definition as RadioButtonDefinition;//To get fe. this.Definition.ToolTip
                    if (d != null && d.ToolTip != null && !string.IsNullOrWhiteSpace(d.ToolTip.ToString())) //To be almost sure the tooltip is set in config xml
                    {
                        this.radiobutton.ToolTip = this.Device.ResourceProvider.GetString(d.Description);
                    }
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new SetToolTipDelegate(SetToolTip));
            }
        }

        /// <summary>
        /// Base handling runs first, then the label text is re-resolved for the new culture.
        /// </summary>
        public override void OnCultureChanged(string culture)
        {
            base.OnCultureChanged(culture);
            this.txtblock.Text = this.Device.ResourceProvider.GetString(this.Definition.Label);
        }

        public override void Initialize()
        {
            // With no data item the method returns at once, so nothing below is configured and
            // neither the PropertyChanged nor the LanguageChanged handler is attached.
            this.DataItem = this.Controller.GetOrCreateBindableDataItem(this.Definition.DataItem);
            if (this.DataItem == null)
            {
                return;
            }

            this.DataContext = this.DataItem;
            // d is null when the definition is not a RadioButtonDefinition; the image branch and
            // the tooltip checks test for that.
            RadioButtonDefinition d = this.Definition as RadioButtonDefinition;
            if (this.Definition.IsImageRadioButton == true)
            {
                // For image buttons the IncludeIf feature set decides visibility; a blank
                // IncludeIf leaves the definition's Visible as configured.
                if (!string.IsNullOrWhiteSpace(this.Definition.IncludeIf))
                {
                    if (!this.Device.IsFeatureSetMatch(this.Definition.IncludeIf))
                    {
                        this.Definition.Visible = false;
                    }
                    else
                    {
                        this.Definition.Visible = true;
                    }
                }
                if (string.IsNullOrWhiteSpace(this.Definition.Label))
                {
                    // Hidden, not Collapsed, so a blank label still keeps its layout slot next to
                    // the image.
                    this.txtblock.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    this.txtblock.Text = this.Device.ResourceProvider.GetString(this.Definition.Label);
                    this.txtblock.Visibility = (this.Definition.Visible) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
                if (d != null && !string.IsNullOrWhiteSpace(d.ImageSource))
                {
                    image.Visibility = System.Windows.Visibility.Visible;

                    image.Source = GetImageSource(d.ImageSource);
                    // Height comes from the definition, while the width is fixed at 200.
                    image.Height = d.Height;
                    image.Width = 200;
                    if (!string.IsNullOrWhiteSpace(d.ImageMargin))
                    {
                        string[] margin = d.ImageMargin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        stkPanelRadioButton.Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));
                    }
                    if(!string.IsNullOrWhiteSpace(d.RadiobuttonMargin))
                    {
                        string[] margin = d.RadiobuttonMargin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        radiobutton.Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));
                    }
                }
                else
                {
                    image.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                this.txtblock.Text = this.Device.ResourceProvider.GetString(this.Definition.Label);
                this.txtblock.Visibility = (this.Definition.Visible) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; 
            }

            // When IsDefault is set, checking the button here raises Checked, and because DataItem
            // is already assigned OnDataChanged records true on the non-hot path since the option
            // is the default.
            this.radiobutton.Name = this.Definition.Name;
            this.radiobutton.Content = this.Device.ResourceProvider.GetString(this.Definition.Label);
            if (this.Definition.IsDefault)
            {
                this.radiobutton.IsChecked = true;
            }
            // A width of -1 leaves the control's width as laid out.
            if (this.Definition.Width != -1)
            {
                this.Width = this.Definition.Width;
            }
            // Buttons that share a group name are mutually exclusive, which is what makes the
            // Unchecked path update the other items in the group.
            this.radiobutton.GroupName = d.GroupName;
            if (!string.IsNullOrWhiteSpace(d.Margin))
            {
                string[] margin = d.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                this.Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));
            }
             
            // Keeps the item's Checked flag following any later non-null Value change.
            this.DataItem.PropertyChanged += DataItem_PropertyChanged;
            // The button's visibility is only written when Visible is true, so the conditional
            // always yields Visible; a hidden definition leaves the button's existing visibility.
            if (this.Definition.Visible == true)
            {
                this.radiobutton.Visibility = (this.Definition.Visible) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            if (this.Definition.Enabled == true)
            {
                this.IsEnabled = this.Definition.Enabled;
                this.radiobutton.IsEnabled = this.Definition.Enabled;
                this.txtblock.IsEnabled = this.Definition.Enabled;
                this.IsEnabled = this.Definition.Enabled;
            }
            // A disabled definition greys out the text block and may show the configured tooltip,
            // but the control and the button keep their current IsEnabled here.
            if (this.Definition.Enabled == false)
            {
                this.txtblock.IsEnabled = false;
                this.txtblock.Foreground = new BrushConverter().ConvertFromString("#525252") as SolidColorBrush; //Color is changed to grey if it is disabled.
                if (d != null && d.ToolTip != null && !string.IsNullOrWhiteSpace(d.ToolTip))
                {
                    this.ToolTip = this.Device.ResourceProvider.GetString(d.ToolTip);
                }
            }
            // Runs after the Enabled checks, so a feature-set mismatch disables the control,
            // button and text block even when the definition is enabled.
            if (!string.IsNullOrWhiteSpace(this.Definition.IncludeIf) && this.Device.IsFeatureSetMatch(this.Definition.IncludeIf) == false)
            {
                this.IsEnabled = false;
                this.radiobutton.IsEnabled = false;
                this.txtblock.IsEnabled = false;
                if (d != null && d.ToolTip != null && !string.IsNullOrWhiteSpace(d.ToolTip))
                {
                    this.ToolTip = this.Device.ResourceProvider.GetString(d.ToolTip);
                }
            }
            // Keeps the label text in step with later language switches.
            Device.ResourceProvider.LanguageChanged += new LanguageChangedDelegate(ResourceProvider_LanguageChanged);
        }

        void ResourceProvider_LanguageChanged(string culture)
        {
            this.txtblock.Text = this.Device.ResourceProvider.GetString(this.Definition.Label);
        }

        /// <summary>
        /// Only Value changes are mirrored; Convert.ToBoolean maps a boolean directly and a number
        /// to true when it is nonzero, and a null Value is ignored.
        /// </summary>
        void DataItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value" && this.DataItem.Value != null)
            {
                this.DataItem.Checked = Convert.ToBoolean(this.DataItem.Value);
            }
        }

        /// <summary>
        /// Example: in a group that does not auto-write, checking a non-default option sets IsHot,
        /// paints the label yellow and stores true and returns. The default option that lost the
        /// selection gets Unchecked, takes the lower path, stores false and clears its background.
        /// Auto-write groups and default options always take the lower path.
        /// </summary>
        private void OnDataChanged()
        {
            if (this.DataItem != null)
            {
                if((this.Definition as RadioButtonDefinition).AutoWrite==false)
                {
                    if (this.radiobutton.IsChecked == true && this.Definition.IsDefault == false)
                    {
                        DataItem.IsHot = true;

                        txtblock.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);
                        DataItem.SetUserValue(this.radiobutton.IsChecked.Value);
                        DataItem.Checked = this.radiobutton.IsChecked.Value;

                        return;
                    }
                }

                DataItem.SetUserValue(this.radiobutton.IsChecked.Value);
                DataItem.Checked = this.radiobutton.IsChecked.Value;
                DataItem.IsHot = false;  

                txtblock.Background = null; 
            }           
        }

        /// <summary>
        /// Clicking the image selects this option through the same path a programmatic check uses,
        /// so OnDataChanged runs.
        /// </summary>
        private void image_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SetDPIRadioButtonChecked(true);
        }

        /// <summary>
        /// BeginInit and EndInit bracket the UriSource assignment so that the bitmap loads once on
        /// EndInit; the path is treated as a relative URI.
        /// </summary>
        private ImageSource GetImageSource(string imageSource)
        {
            BitmapImage logo = new BitmapImage();
            logo.BeginInit();
            logo.UriSource = new System.Uri(imageSource, UriKind.Relative);
            logo.EndInit();
            return logo;
        }
        /// <summary>
        /// These private delegates let each setter re-queue itself through Dispatcher.Invoke with a
        /// matching signature.
        /// </summary>
        private delegate void SetBackgroundemptyDelegate();

        private delegate void SetDataItemCheckedDelegate(bool value);

        private delegate void SetDataItemEnabledDelegate(bool value);

        private delegate bool SetDataItemIsCheckedDelegate();

        private delegate void SetDPIRadioButtonCheckedDelegate(bool value);

        private delegate void SetRadioButtonCheckedDelegate(bool value);

        private delegate void SetSetStatusIconDelegate(IOStatus status);

        private delegate void SetTextDelegate(string value);

        private delegate void SetToolTipDelegate();
    }
}
