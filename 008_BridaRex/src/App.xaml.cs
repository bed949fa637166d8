using System.Windows;

namespace BridaRex
{
    /// <summary>
    /// Starts the tool with its one window (StartupUri in App.xaml).
    /// </summary>
    public partial class App : Application
    {
    }
}
