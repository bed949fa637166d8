/*
 * Starts the Windows service named LantaRo when the program is run with any argument. It first
 * waits two minutes, then makes up to seven tries to start the service until it reports Running,
 * and logs each step through NLog. With no arguments it only logs a message. Both paths end the
 * process with exit code 0, so the exit code does not show whether the service came up.
 */
using NLog;
using System;
using System.ServiceProcess;
using System.Threading;

namespace TeldaRix
{
    class TeldaRix
    {
        private static readonly Logger Log = LogManager.GetLogger("TeldaRix");

        public static void Main(string[] args)
        {
            // Any argument selects the restart path, and the argument values are never read.
            if (args.Length != 0)
            {
                ServiceController dortaTroService = new ServiceController();
                //Service Name
                dortaTroService.ServiceName = "LantaRo";
                Log.Info("Waiting for services to restart within 2 minutes");

                // The fixed 120000 ms pause gives the service time to change state on its own
                // before it is checked.
                Thread.Sleep(120000);
               
                // The controller caches the status, so this Refresh is needed for Status to show
                // the state after the wait.
                dortaTroService.Refresh();
               
                int dortaTroRetryNoOfTimes = 0;
                string result=dortaTroService.Status.ToString();
                Log.Info("DortaTroUtitlity:>>Service Status after exiting from DortaTroService: " + result);
                // Stop once the service is Running or after seven tries, which at two minutes at
                // most each add at most fourteen minutes to the two-minute wait.
                while ((dortaTroService.Status != ServiceControllerStatus.Running) && (dortaTroRetryNoOfTimes < 7))
                {
                    Log.Info(string.Format("DortaTroUtitlity:>>Sevice Status Retry {0} to start services", dortaTroRetryNoOfTimes));
                    TimeSpan timeout = TimeSpan.FromMilliseconds(60000);
                    //Writing Logs
                    Log.Info(string.Format("DortaTroUtitlity:>>The LantaRo service status is currently set to {0}", dortaTroService.Status.ToString()));

                    //Checking Services Status
                    if ((dortaTroService.Status == ServiceControllerStatus.Stopped) || (dortaTroService.Status == ServiceControllerStatus.StopPending) || (dortaTroService.Status == ServiceControllerStatus.Paused) || (dortaTroService.Status == ServiceControllerStatus.PausePending) || (dortaTroService.Status == ServiceControllerStatus.StartPending) || (dortaTroService.Status == ServiceControllerStatus.ContinuePending))
                    {
                        // Every status other than Running appears in the condition above, so each
                        // pass of the loop counts as one try.
                        dortaTroRetryNoOfTimes++;
                        Log.Info("Starting the DortaTro service...");
                        {
                            try
                            {
                                dortaTroService.Start();
                                // If the service is not Running within 60 seconds, WaitForStatus
                                // throws and control goes to the catch.
                                dortaTroService.WaitForStatus(ServiceControllerStatus.Running, timeout);
                                Log.Info(string.Format("DortaTroUtitlity:>>The DortaTro service status is now set to {0}.", dortaTroService.Status.ToString()));
                            }
                            catch (Exception exception)
                            {
                                Log.Error("DortaTroUtitlity:>>Caught Exception while starting service : " + exception.Message, exception);
                                // The refresh after this sleep lets the loop condition test the
                                // current status rather than a stale one.
                                Thread.Sleep(timeout);
                                dortaTroService.Refresh();
                                continue;
                            }
                        }
                    }
                }
                Log.Info("DortaTroUtitlity:>>Exiting Application....");
                Environment.Exit(0);
            }
            else
            {
                Log.Info("DortaTroUtitlity:>>DortaTroService is null");
                Environment.Exit(0);
            }
        }
    }
}
