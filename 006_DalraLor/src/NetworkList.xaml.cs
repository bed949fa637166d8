/*
 * Shows the computer names returned by NetworkBrowser in a list. A failed lookup is logged and
 * leaves the list empty or partial.
 */
namespace DalraLor
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    public partial class NetworkList : Window
    {
        public NetworkList()
        {
            this.InitializeComponent();
            try
            {
                NetworkBrowser netbrowser = new NetworkBrowser();
                foreach (string networkComputer in netbrowser.getNetworkComputers())
                {
                    this.listnetwork.Items.Add(networkComputer);
                }
            }
            catch (Exception exception)
            {
                DPI.Log.Error("Failed to get list of network browser" + exception.Message, exception);
            }
            // Runs after the try block on both paths, so any override cursor is cleared whether or
            // not the lookup failed.
            Mouse.OverrideCursor = null;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
