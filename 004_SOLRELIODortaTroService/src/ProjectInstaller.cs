/*
 * Registers the service with Windows at install time and supplies the process entry point. The
 * installer runs the service under LocalSystem and starts it automatically. It registers it under
 * the same name that SnapOnService gives itself. Main hands a single SnapOnService to
 * ServiceBase.Run, which blocks until the service control manager stops the service.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using SOLRELIO.DortaTro.Service;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using SOLRELIO.DortaTro.WPFCore;
using COMWrapper = SOLRELIO.DortaTro.WPFCore.COMWrapper;

namespace SOLRELIO.DortaTro.Service
{
    /// <summary>
    /// RunInstaller(true) lets installer tools find and run this class when the assembly is
    /// installed.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller process;
        private ServiceInstaller service;

        public ProjectInstaller()
        {
            
            process = new ServiceProcessInstaller();
            process.Account = ServiceAccount.LocalSystem;
            service = new ServiceInstaller();
            service.Description = "Example Flow Instruments, Inc. SnapOn Service work with AMS Device Manager to run Meter Verification for Example Flow Instruments devices.";
            service.DisplayName = "LantaRo";
            service.StartType = ServiceStartMode.Automatic;
            // Same name that SnapOnService assigns to its own ServiceName.
            service.ServiceName = "LantaRo";
            this.Installers.Add(process);
            this.Installers.Add(service);
        }
      
    }

    internal static class Program
    {		
	/// <summary>
	/// The values match the remove flag that PeekMessage expects: 0 leaves the message in the queue
	/// and 1 removes it.
	/// </summary>
	enum PeekMessageOption { PM_NOREMOVE=0, PM_REMOVE }

	[DllImport("user32.dll", SetLastError = true)]
	static extern bool PeekMessage(ref COMWrapper.MSG lpMsg, int hwnd, int wMsgFilterMin, int wMsgFilterMax, PeekMessageOption wRemoveMsg);

	[DllImport("user32.dll", SetLastError = true)]
	static extern bool GetMessage(ref COMWrapper.MSG lpMsg, int hwnd, int wMsgFilterMin, int wMsgFilterMax);
	
	[DllImport("user32.dll", SetLastError = true)]
	static extern bool TranslateMessage(ref COMWrapper.MSG lpMsg);

	[DllImport("user32.dll", SetLastError = true)]
	static extern int DispatchMessage(ref COMWrapper.MSG lpMsg);

        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new SnapOnService()
             };
            // Does not return until the service control manager stops the service.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
