/*
 * Finds a named WCF client endpoint in the executable's configuration and opens a duplex channel
 * to the scheduler service, with service callbacks delivered to a Callbacks instance. Connect
 * builds the factory and channel, subscribes to the channel's lifecycle events, opens the channel
 * and then calls RegisterCallback on the service. The retry counter rises before each attempt and
 * is reset only after registration succeeds, so a nonzero value marks an attempt that threw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.ServiceModel;
using System.Reflection;
using System.ServiceModel.Configuration;
using System.Diagnostics;
using SOLRELIO.DortaTro.WPFCore;


namespace SOLRELIO.DortaTro.Client
    {
    public class WCFClient
        {
        // Enable a client to make calls to the service
        private ISchedulerService _ChannelProxy;

        /// <summary>
        /// Built by Connect from the matched endpoint's configuration, with myCallbacks as the
        /// target for calls the service makes back to this client.
        /// </summary>
        private DuplexChannelFactory<ISchedulerService> _ChannelFactory = null;

        private int _RetryCount = 0;

        private Callbacks myCallbacks = new Callbacks();

        public WCFClient()
            {
            }

        public bool Connect()
            {
            // Reads the configuration of the assembly that called Connect, so a host executable
            // supplies the endpoint list from its own config file.
            ServiceModelSectionGroup ssmg = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(Assembly.GetCallingAssembly().Location));
            ServiceModelSectionGroup ssmgUser = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));

            if (ssmg != null)
                {
                ChannelEndpointElement eeFound = null;

                // Copied into an array so the endpoint collection can be searched with LINQ.
                ChannelEndpointElement[] eearray = new ChannelEndpointElement[ssmg.Client.Endpoints.Count];
                ssmg.Client.Endpoints.CopyTo(eearray, 0);

                // The endpoint must be named exactly "SOLRELIOServiceEndpoint"; with no match
                // nothing is created and the method returns.
                if (eearray != null)
                    eeFound = eearray.Where(EP => EP.Name == "SOLRELIOServiceEndpoint").FirstOrDefault();

                if (eeFound != null)
                    {
                    _ChannelFactory = new DuplexChannelFactory<ISchedulerService>(
                                                                                     myCallbacks
                                                                                     , eeFound.Name
                                                                                     );

                    _ChannelProxy = _ChannelFactory.CreateChannel();

                    _RetryCount++;

                    // The handlers are attached before Open so that the Opened event is caught for
                    // this first open.
                    try
                        {
                        ((IClientChannel)_ChannelProxy).Faulted += new EventHandler(WcfNetworkService_Faulted);
                        ((IClientChannel)_ChannelProxy).Closed += new EventHandler(WcfNetworkService_Closed);
                        ((IClientChannel)_ChannelProxy).Opened += new EventHandler(WcfNetworkService_Opened);

                        ((IClientChannel)_ChannelProxy).Open();
                        // Runs only after Open succeeds; if either call throws, _RetryCount stays
                        // raised.
                        _ChannelProxy.RegisterCallback();
                        _RetryCount = 0;
                        }
                    catch (Exception ex)
                        {
                        // Open failures are asserted in debug builds and passed on to the caller.
                        Debug.Assert(false, ex.Message);
                        throw;
                        }
                    }
                else
                    {    }
                }
            else
                {
                    }
            return false;
            }

        void WcfNetworkService_Opened(object sender, EventArgs e)
            {
            }

        void WcfNetworkService_Closed(object sender, EventArgs e)
            {
            }

        void WcfNetworkService_Faulted(object sender, EventArgs e)
            {
            }
        }
    }
