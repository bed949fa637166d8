using System.Windows;


namespace MeterVerification
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash : Window
    {
        /// <summary>
        /// Splash window; the picture is shown through the imgSplash element.
        /// </summary>
        public Splash()
        {
            // Loads Splash.xaml; imgSplash is null until this runs.
            InitializeComponent();
        }


    }
}
