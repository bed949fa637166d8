// Replaces SingleInstanceDemoApp.ConsoleApp.InstanceProxy and InstanceCallbackEventArgs (third-party sample code, not
// served by NuGet): only the members 005_MVScheduler's ApplicationInstanceManager calls.
using System;

namespace SingleInstanceDemoApp.ConsoleApp
{
    /// <summary>
    /// Registered as a well-known singleton over .NET Remoting by the first instance; a later launch gets a proxy and
    /// calls SetCommandLineArgs, which stores its arguments in the first instance's process.
    /// </summary>
    [Serializable]
    public class InstanceProxy : MarshalByRefObject
    {
        /// <summary>Whether this process is the first instance.</summary>
        public static bool IsFirstInstance { get; set; }

        /// <summary>The command line last handed over (or this process's own).</summary>
        public static string[] CommandLineArgs { get; set; }

        /// <summary>Runs in the first instance when called through the remoting proxy.</summary>
        public void SetCommandLineArgs(bool isFirstInstance, string[] commandLineArgs)
        {
            IsFirstInstance = isFirstInstance;
            CommandLineArgs = commandLineArgs;
        }
    }

    /// <summary>Arguments of the callback the first instance runs when another launch signals it.</summary>
    public class InstanceCallbackEventArgs : EventArgs
    {
        public InstanceCallbackEventArgs(bool isFirstInstance, string[] commandLineArgs)
        {
            IsFirstInstance = isFirstInstance;
            CommandLineArgs = commandLineArgs;
        }

        public bool IsFirstInstance { get; private set; }

        public string[] CommandLineArgs { get; private set; }
    }
}
