using System;
using System.ServiceProcess;

namespace BridaRex
{
    /// <summary>
    /// Stops and starts a Windows service through the service manager and waits for the new state.
    /// </summary>
    public static class ServiceManager
    {
        /// <summary>
        /// Message of the last failed stop or start; empty after a success.
        /// </summary>
        public static string LastErrorMessage { get; private set; }

        /// <summary>
        /// True also when the service was already stopped; false sets LastErrorMessage.
        /// </summary>
        public static bool StopService(string serviceName, int timeoutMilliseconds)
        {
            return ChangeStatus(serviceName, timeoutMilliseconds, ServiceControllerStatus.Stopped);
        }

        public static bool StartService(string serviceName, int timeoutMilliseconds)
        {
            return ChangeStatus(serviceName, timeoutMilliseconds, ServiceControllerStatus.Running);
        }

        private static bool ChangeStatus(string serviceName, int timeoutMilliseconds, ServiceControllerStatus wanted)
        {
            // Cleared first so the message always belongs to this call.
            LastErrorMessage = string.Empty;
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    // No command when the service is already in that state: Stop or Start on such
                    // a service would throw.
                    if (service.Status != wanted)
                    {
                        if (wanted == ServiceControllerStatus.Stopped)
                        {
                            service.Stop();
                        }
                        else
                        {
                            service.Start();
                        }
                        // Passing the timeout throws a TimeoutException, which the catch turns
                        // into false.
                        service.WaitForStatus(wanted, TimeSpan.FromMilliseconds(timeoutMilliseconds));
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                return false;
            }
        }
    }
}
