/*
 * Adds AMS-specific setup to the HART data source: it loads a DD configuration from
 * DDConfigurationPath before the base initialization runs, and it registers a raw HART command OPC
 * group on the channel's OPC server. DDConfigurationPath must be set before Initialize is called.
 * AddRawHartCmd needs the channel given to Initialize to be an AMSChannelMaster.
 */
using System;
using System.Collections.Generic;
using Common = SOLRELIO.Common;
using HART = SOLRELIO.HART;
using Net = SOLRELIO.Network;
using DPI;

namespace SOLRELIO.DortaTro
{
    public class AMSHartDataSource : HART.HartDataSource, Net.IDataSource, IAMSDataSource
    {
        private DDConfiguration _DDConfiguration  = new DDConfiguration();
        public DDConfiguration DDConfiguration
        {
            get { return _DDConfiguration; }
            set { _DDConfiguration = value; }
        }

        public string DDConfigurationPath { get; set; }

        private OPCClientgroupCollection _OPCClientgroupCollection = new OPCClientgroupCollection();
        public OPCClientgroupCollection OPCClientgroupCollection
        {
            get { return _OPCClientgroupCollection; }
            set { _OPCClientgroupCollection = value; }
        }



        #region Constructor and destructor
        public AMSHartDataSource(Common.NamedProperties connectionProperties, SOLRELIO.Core.IDPIApplication dpiApplication)
            : base(connectionProperties, dpiApplication)
        {
        }

        ~AMSHartDataSource()
        {
        }
        #endregion Constructor and destructor

        public void Initialize(Net.IChannel channel)
        {
            Log.Debug("Enter AMSHartDataSource:Initialize");
            try
            {
                // Any configuration assigned through the property is replaced here with a new one
                // built from DDConfigurationPath, and base.Initialize is reached only if that load
                // succeeds.
                _DDConfiguration = new DDConfiguration();
                _DDConfiguration._ConfigPath = DDConfigurationPath;
                _DDConfiguration.Initialize();
                base.Initialize(channel);
            }
            catch (Exception ex)
            {
                // Every exception, including one from base.Initialize, is logged and swallowed, so
                // callers get no failure signal and the source may stay uninitialized.
                Log.Error("AMSHartDataSource.Initialize Could not load configuration files ", ex);
            }
            Log.Debug("Exit AMSHartDataSource:Initialize");
        }

        public void AddRawHartCmd()
        {
            Log.Debug("Enter AMSHartDataSource:AddRawHartCmd");
            // The group is created on this channel's OPC server, so the cast must succeed or the
            // next lines dereference null.
            AMSChannelMaster amsChannel = _Channel as AMSChannelMaster;
            OPCClientGroup opcClientGroup = new OPCClientGroup();
            string opcGroupName = "RawHartCmd";
            opcClientGroup.Groupname = opcGroupName;
            opcClientGroup.Group = amsChannel._Server.CreateGroup(opcGroupName);

            // The AMS Server has a write variable called "HART Frame" which is updated with the latest available live HARTIP command data
            // that the server can stream out...

            string HARTFrameTagName = amsChannel._Server._DeviceTag + "HART_Frame";

            // The group holds one item, whose tag is the device tag with "HART_Frame" appended and
            // no separator; device tag "X" gives "XHART_Frame".
            opcClientGroup.ItemCollection = new List<OPCClientSideItem>();
            opcClientGroup.ItemCollection.Add(new OPCClientSideItem(opcGroupName, HARTFrameTagName));
            amsChannel._Server.AddRawHartCmd(ref opcClientGroup);
            // The server keeps the group it registered by ref in the previous call.
            amsChannel._Server.RawCmdOPCClientGrp = opcClientGroup;

            Log.Debug("Exit AMSHartDataSource:AddRawHartCmd");
        }

        /// <summary>
        /// Dispose resources used by the object
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_DDConfiguration != null)
                {
                    // Nulling after Dispose makes a repeated Dispose skip the configuration.
                    _DDConfiguration.Dispose();
                    _DDConfiguration = null;
                }
            }
            base.Dispose(disposing);
        }



        #region IAMSDataSource Members

        /// <summary>
        /// This only forwards to the base ConfigurationPath and is separate from
        /// DDConfigurationPath.
        /// </summary>
        string IAMSDataSource.ConfigurationPath
        {
            get
            {
                return base.ConfigurationPath;
            }
            set
            {
                base.ConfigurationPath = value;
            }
        }

        #endregion
    }
}
