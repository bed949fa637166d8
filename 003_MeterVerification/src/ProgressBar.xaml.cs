using SOLRELIO.Common;
using SOLRELIO.Controls;

namespace MeterVerification
{
   /// <summary>
   /// Control to display a progress bar for a data item
   /// </summary>
   public partial class ProgressBar : DataControl
   {
      #region Constructors

      /// <summary>
      /// Default Constructor
      /// </summary>
      public ProgressBar()
      {
         InitializeComponent(); 
      }

      #endregion // Constructors

      #region Methods

      /// <summary>
      /// Called when the culture changes
      /// </summary>
      /// <param name="culture">New culture</param>
      public override void OnCultureChanged(string culture)
      {
         base.OnCultureChanged(culture);
      }

      /// <summary>
      /// Creates a control definition
      /// </summary>
      /// <returns>Control definition</returns>
      public override ControlDefinition CreateControlDefinition()
      {
         // Only the common settings are saved; minimum, maximum and width are not written back to
         // the definition.
         ControlDefinition controlDefinition = new ControlDefinition();
         controlDefinition.Name = ControlName;
         controlDefinition.Label = ControlLabel;
         controlDefinition.Enabled = Enabled;
         controlDefinition.Visible = Visible;
         controlDefinition.IncludeIf = IncludeIf;
         return controlDefinition;
      }

      /// <summary>
      /// Apply the control state
      /// </summary>
      protected override void ApplyControlState()
      {
      }

      /// <summary>
      /// Initialize the progress bar
      /// </summary>
      public override void Initialize()
      {
         // The data item and text are set up before base initialization runs.
         SetDataItem(Definition.DataItem);
         UpdateText();

         base.Initialize();
         InitializeConverter();

         // Only a ProgressBarDefinition carries range and width; any other definition leaves the
         // bar at its XAML defaults and skips setting the data context.
         var def = Definition as ProgressBarDefinition;
         if (def == null)
         {
            return;
         }

         // Minimum is set before Maximum, so a range wholly above the defaults can see Maximum
         // coerced up to Minimum first.
         Progress.Minimum = def.Minimum;
         Progress.Maximum = def.Maximum;
         Progress.Width = def.Width;

         DataContext = this;
      }

      /// <summary>
      /// De-initializes the control
      /// </summary>
      public override void Close()
      {
         base.Close();
      }

      /// <summary>
      /// Set the progress value
      /// </summary>
      /// <param name="value">Value</param>
      public void SetValue(int value)
      {
         // WPF coerces the value into the Minimum to Maximum range, so out-of-range values show as
         // empty or full.
         Progress.Value = value;
      }
      #endregion // Methods
   }
}
