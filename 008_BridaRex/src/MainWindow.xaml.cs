/*
 * A WPF dialog that sets a new password for one local Windows account and copies the same password
 * into the stored credentials of a Windows service. On load it shows an explanation and selects
 * the default-password option. The OK handler validates the input and finds the account through
 * the WinNT directory provider. It then stops the service through ServiceManager, commits the
 * account entry, rewrites the service's stored password with advapi32 calls and starts the service
 * again. Each step returns early with a message box on failure, and the window closes only when
 * every step succeeds.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.DirectoryServices;
using System.ComponentModel;
using System.ServiceProcess;

namespace BridaRex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 

    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Win32 access-rights masks for the service control manager and for single services; of
        /// these, only SC_MANAGER_ALL_ACCESS, SERVICE_QUERY_CONFIG, SERVICE_CHANGE_CONFIG and
        /// SERVICE_NO_CHANGE are passed to the native calls in this class.
        /// </summary>
        const int SC_MANAGER_ALL_ACCESS = 0xF003F;
        /// <summary>
        /// Passed as service type, start type and error control to ChangeServiceConfig, so those
        /// three settings keep their current values and only the password is replaced.
        /// </summary>
        const UInt32 SERVICE_NO_CHANGE = 0xffffffff;
        const UInt32 SERVICE_QUERY_CONFIG = 0x00000001;
        const UInt32 SERVICE_CHANGE_CONFIG = 0x00000002;
        const UInt32 SERVICE_QUERY_STATUS = 0x00000004;
        const UInt32 SERVICE_ENUMERATE_DEPENDENTS = 0x00000008;
        const UInt32 SERVICE_START = 0x00000010;
        const UInt32 SERVICE_STOP = 0x00000020;
        const UInt32 SERVICE_PAUSE_CONTINUE = 0x00000040;
        const UInt32 SERVICE_INTERROGATE = 0x00000080;
        const UInt32 SERVICE_USER_DEFINED_CONTROL = 0x00000100;
        const UInt32 STANDARD_RIGHTS_REQUIRED = 0xF0000;
        const UInt32 SERVICE_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | SERVICE_CHANGE_CONFIG | SERVICE_QUERY_STATUS | SERVICE_ENUMERATE_DEPENDENTS | SERVICE_START | SERVICE_STOP | SERVICE_PAUSE_CONTINUE | SERVICE_INTERROGATE | SERVICE_USER_DEFINED_CONTROL);

        /// <summary>
        /// Service name used for the stop, the configuration change and the start; the message box
        /// texts spell the name out separately, so renaming the service means updating both.
        /// </summary>
        private string serviceName = "LantaRo";
        

        /// <summary>
        /// Service parameter setups
        ///      Prarameters
        ///         hService                     handle to service
        ///         nServiceType                 type of service
        ///         nStartType                   when/how to start the service
        ///         nErrorControl                severity of service failure
        ///         lpBinaryPathName             b inary file name
        ///         lpLoadOrderGroup             name of load ordering group
        ///         lpdwTagId                    tag id
        ///         lpDependencies               dependencies
        ///         lpServiceStartName           account name
        ///         lpPassword                   account password
        ///         lpDisplayName                display name
        ///     return value: true = success.
        /// </summary>
        /// <param name="hService"></param>
        /// <param name="nServiceType"></param>
        /// <param name="nStartType"></param>
        /// <param name="nErrorControl"></param>
        /// <param name="lpBinaryPathName"></param>
        /// <param name="lpLoadOrderGroup"></param>
        /// <param name="lpdwTagId"></param>
        /// <param name="lpDependencies"></param>
        /// <param name="lpServiceStartName"></param>
        /// <param name="lpPassword"></param>
        /// <param name="lpDisplayName"></param>
        /// <returns></returns>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeServiceConfig(
            IntPtr hService,
            UInt32 nServiceType,
            UInt32 nStartType,
            UInt32 nErrorControl,
            String lpBinaryPathName,
            String lpLoadOrderGroup,
            IntPtr lpdwTagId,
            [In] char[] lpDependencies,
            String lpServiceStartName,
            String lpPassword,
            String lpDisplayName);

        /// <summary>
        /// Obtain handle for the service
        /// </summary>
        /// <param name="hSCManager"></param>
        /// <param name="lpServiceName"></param>
        /// <param name="dwDesiredAccess"></param>
        /// <returns></returns>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        /// <summary>
        /// Open service manager
        /// </summary>
        /// <param name="machineName"></param>
        /// <param name="databaseName"></param>
        /// <param name="dwAccess"></param>
        /// <returns></returns>
        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, uint dwAccess);

        
        /// <summary>
        /// Class initialization
        /// </summary>
        public MainWindow()
        {
            // Builds the XAML controls; it must run before the Loaded handler touches txtBlockNote
            // or radioDefault.
            InitializeComponent();
 
            // Added this to get the window shown properly.
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);          
        }

        /// <summary>
        /// Form load event handling.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds the fixed explanation shown in the dialog; it describes the same order of
            // steps that btnOk_Click performs.
            StringBuilder sb = new StringBuilder();
            sb.Append("\r\n   If you click Ok button the following will occur:\r\n\r\n");
            sb.Append("       * The DortaTro Service will be stopped.\r\n");
            sb.Append("       * The password of windows user account GALRAVIODortaTroServiceUser will be changed.\r\n");
            sb.Append("       * The DortaTro Service will be started with new credential.\r\n");
            sb.Append("   If you click Cancel button no action performed.\r\n\r\n");
            sb.Append("Note: Windows user account GALRAVIODortaTroServiceUser passwords must be the same on all stations in the distributed system.\r\n");
            txtBlockNote.Text = sb.ToString();
            // Starts in default-password mode, so an untouched dialog takes the fixed-password
            // branch in btnOk_Click.
            radioDefault.IsChecked = true;
        }

        
        /// <summary>
        /// Change windows user account GALRAVIODortaTroServiceUser password and Stop and Start
        /// GALRAVIODortaTro service.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string userPassword = "";

            // IsChecked is a nullable bool, so comparing with true sends both false and null to
            // the specific-password branch.
            if(radioDefault.IsChecked == true)
            {
                userPassword = "DEFAULT_SERVICE_PASSWORD";
            }
            else
            {
                // Empty or whitespace-only entries are rejected before the fields are compared, so
                // two blank fields never count as a match.
                if(string.IsNullOrWhiteSpace(textNewPassword.Password) || string.IsNullOrWhiteSpace( textConformPassword.Password))
                {
                    MessageBox.Show("Please enter valid password!", "Password Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                
                // Ordinal comparison makes the match exact and case-sensitive: "Abc" and "abc" are
                // reported as mismatching.
                if(!string.Equals(textNewPassword.Password, textConformPassword.Password, StringComparison.Ordinal))
                {
                    MessageBox.Show("Password is mismatching, Please enter valid password!", "Password Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The value is trimmed after validation, so entering "  secret " in both fields
                // yields "secret".
                userPassword = textConformPassword.Password.Trim();
            }
            

            try        
            {
                // Binds to the local machine container of the WinNT provider; its children include
                // the local user accounts searched by name below.
                DirectoryEntry local = new DirectoryEntry("WinNT://" + System.Environment.MachineName.ToString());
                DirectoryEntries children = local.Children;
                if(children == null)
                {
                    MessageBox.Show("Unable to get users account information!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                
                DirectoryEntry user = children.Find("GALRAVIODortaTroServiceUser");
                if(user == null)
                {
                    MessageBox.Show("User account GALRAVIODortaTroServiceUser not found on this computer!", "Acccount Not Found", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Assigns the Password property of the in-memory entry; CommitChanges waits until
                // the service has stopped, so a stop failure returns before anything is committed.
                user.Password = userPassword;

                //Stop GALRAVIODortaTro Jobbing servu
                bool status = ServiceManager.StopService(serviceName, 600000);
                // On failure the message includes ServiceManager.LastErrorMessage when it is
                // non-empty, otherwise only the generic text; the start step below uses the same
                // pattern.
                if(!status)
                {
                    if(!string.IsNullOrEmpty(ServiceManager.LastErrorMessage))
                    {
                        MessageBox.Show("Failed to stop LantaRo service.\r\n" + ServiceManager.LastErrorMessage,
                        "Service Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        MessageBox.Show("Failed to stop LantaRo service.",
                            "Service Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    
                    return;
                }

                //Change stored credential
                user.CommitChanges();

                //Update service
                if(!ServicePasswordChange(userPassword, serviceName))
                {
                    // ServicePasswordChange shows its own error dialog, so this branch returns
                    // without a second message and without starting the service.
                    return;
                }

                //Start GALRAVIODortaTro Jobbing service
                status = ServiceManager.StartService(serviceName, 600000);
                if(!status)
                {
                    if(!string.IsNullOrEmpty(ServiceManager.LastErrorMessage))
                    {
                        MessageBox.Show("Failed to start LantaRo service.\r\n" + ServiceManager.LastErrorMessage,
                        "Service Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        MessageBox.Show("Failed to start LantaRo service.",
                            "Service Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return;
                }
                
                MessageBox.Show("User account GALRAVIODortaTroServiceUser password changed successfully",
                    "Password updated", MessageBoxButton.OK, MessageBoxImage.Information);

                // The window closes only on this fully successful path; every failure leaves the
                // dialog open so the user can retry or cancel.
                this.Close();
            }
            catch(Exception ex)
            {
                // Catches anything thrown by the directory lookup, the commit or the
                // ServiceManager calls, and keeps the window open; ServicePasswordChange handles
                // its own exceptions, so they do not reach this block.
                MessageBox.Show(ex.Message, "Acccount Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Button click event OK and Cancel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closes without touching the account or the service.
            this.Close();
        }

        private void radioDefault_Checked(object sender, RoutedEventArgs e)
        {
            // Switching back to default mode clears both password boxes, so text typed earlier is
            // not kept.
            textNewPassword.Clear();
            textConformPassword.Clear();
            ShowHideControls(false);
        }

        private void radioSpecific_Checked(object sender, RoutedEventArgs e)
        {
            ShowHideControls(true);
        }

        
        /// <summary>
        /// Hide or show specific password entry controls
        /// </summary>
        /// <param name="showControl"></param>
        private void ShowHideControls(bool showControl)
        {
            // Despite the method's name, it toggles IsEnabled rather than visibility: the controls
            // stay on screen but are greyed out.
            labelNewPassword.IsEnabled = showControl;
            textNewPassword.IsEnabled = showControl;
            labelConformPassword.IsEnabled = showControl;
            textConformPassword.IsEnabled = showControl;
        }

        /// <summary>
        /// Change service attached credential
        /// </summary>
        /// <param name="changePassword"></param>
        /// <param name="strServiceName"></param>
        /// <returns></returns>
        private bool ServicePasswordChange(string changePassword, string strServiceName)
        {
            try
            {
                // Null machine and database names open the service control manager on the local
                // machine with its active database; a zero handle means the call failed.
                IntPtr sc_manager_handle = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);

                if(sc_manager_handle == IntPtr.Zero)
                {
                    throw new ExternalException("Open Service Manager Error");
                }

                // Requests only the query and change-configuration rights on the service, which is
                // what ChangeServiceConfig needs here.
                IntPtr service_handle = OpenService(sc_manager_handle,
                                                    strServiceName,
                                                      SERVICE_QUERY_CONFIG | SERVICE_CHANGE_CONFIG);

                if(service_handle == IntPtr.Zero)
                {
                    throw new ExternalException("Open Service Error");
                }

                // Every argument except the password is SERVICE_NO_CHANGE or null, which leaves
                // type, start mode, binary path, load order group, dependencies, account name and
                // display name as they are.
                if(!ChangeServiceConfig(
                        service_handle,
                          SERVICE_NO_CHANGE,
                          SERVICE_NO_CHANGE,
                          SERVICE_NO_CHANGE,
                          null,
                          null,
                          IntPtr.Zero,
                          null,
                          null,
                          changePassword,
                          null))
                {
                    // SetLastError = true on the import lets GetLastWin32Error read the native
                    // error code, and Win32Exception turns that code into the system's message
                    // text.
                    int nError = Marshal.GetLastWin32Error();
                    var win32Exception = new Win32Exception(nError);
                    throw new ExternalException("Could not change password : " + win32Exception.Message);
                }

                return true;
            }
            catch(Exception ex)
            {
                // Every failure, whether a zero handle, a failed ChangeServiceConfig call or any
                // other exception, ends in this one message box and a false return, so the caller
                // only needs to test the result.
                MessageBox.Show("Failed to change LantaRo password.\r\n" + ex.Message,
                        "Service Error", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }
        }
    }
}
