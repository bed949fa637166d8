/*
 * Opens a duplex connection to the scheduler service through WCFClient, then blocks on console
 * input so callbacks can arrive until Enter.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Configuration;

namespace SOLRELIO.DortaTro.Client
    {
    class Program
        {
        static void Main(string[] args)
            {
            WCFClient c = new WCFClient();
            c.Connect();

            Console.WriteLine("Service is available. " +
            "Press <ENTER> to exit.");
            Console.ReadLine();
            }
        }
    }
