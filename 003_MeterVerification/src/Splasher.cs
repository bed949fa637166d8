using System.Windows;

namespace MeterVerification
{
    /// <summary>
    /// Holds the splash window shown while the program starts.
    /// </summary>
    public static class Splasher
    {
        public static Window Splash { get; set; }

        public static void Show()
        {
            if (Splash != null)
                Splash.Show();
        }
    }
}
