/*
 * Connects item reads and writes to a device through a channel, using a DDConfiguration loaded
 * from DDConfigurationPath. Initialize must run first: it loads the configuration and stores and
 * requests the channel that every Read and Write passes to a new DDCommand. Each Read and Write
 * pre-fills results in request order, lets the DDCommand do the I/O, and copies the command's
 * per-item results back by item name. The command is then disposed. Exceptions are logged and
 * returned as StatusCode.Bad instead of being thrown, and Dispose releases the configuration
 * before the base class cleans up.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Network;
using DPI.Util;
using DPI;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Implements the IDataSource interface, in order to communicate with the device via the channel.
    /// </summary>
    public class AMSDataSource : DataSource, IAMSDataSource
    {
        #region global variables

        /// <summary>
        /// Created by Initialize, exposed through the DDConfiguration property and released in
        /// Dispose.
        /// </summary>
        DDConfiguration _DDConfiguration;
        /// <summary>
        /// Only the deviceTag constructor sets this (to the instance itself); the other
        /// constructors leave it null.
        /// </summary>
        public DataSource _AMSDataSource = null;

        #endregion

        #region Constructors
        public AMSDataSource(IDPIApplication dpiApplication) : base(dpiApplication) { }

        public AMSDataSource(NamedProperties connectionProperties, IDPIApplication dpiApplication) : base(connectionProperties, dpiApplication) { }

        /// <summary>
        /// Marks the source as Connected without any channel, so Read and Write still need
        /// Initialize to supply one.
        /// </summary>
        public AMSDataSource(string deviceTag)
        {
            this._CommunicationStatus = CommunicationStatus.Connected;
            _DeviceTag = deviceTag;
            _AMSDataSource = this;
        }

        #endregion
        #region public methods

        /// <summary>
        /// Loads the DD configuration and requests the channel for this data source
        /// </summary>
        /// <param name="channel"></param>
        public void Initialize(IChannel channel)
        {
            // A failure here is logged and swallowed, not thrown. If DDConfiguration.Initialize
            // throws, _Channel is never assigned and RequestChannel is never called.
            try
            {
                this._DDConfiguration = new DDConfiguration();
                // DDConfigurationPath must be set before Initialize, because it is copied only at
                // this point.
                this._DDConfiguration._ConfigPath = this.DDConfigurationPath;
                this._DDConfiguration.Initialize();

                _Channel = channel;
                _Channel.RequestChannel(this);
            }
            catch (Exception ex)
            {
                Log.Error("Could not load configuration files ",ex);
            }
        }
        #region IDataSource Members

        /// <summary>
        /// Array form of Read. Every slot starts as BadWaitingForResponse and is replaced by the
        /// command's result of the same name. A requested item that the command returns no result
        /// for keeps BadWaitingForResponse.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values,
            out DiagnosticInfo[] diagnosticInfos)
        {
            Guard.ArgumentNotNull(context, "context");
            // Also rejects an empty collection, so the arrays below always have at least one slot.
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            int i = 0;
            StatusCode status = StatusCode.Good;

            values = new ItemValueResult[itemsToRead.Count];
            diagnosticInfos = new DiagnosticInfo[itemsToRead.Count];

            DDCommand command = null;
            try
            {

                foreach (Item item in itemsToRead)
                {
                    ItemValueResult itemResult = new ItemValueResult(new ItemIdentifier(item.Name));
                    itemResult.StatusCode = StatusCodes.BadWaitingForResponse;
                    int index = itemsToRead.IndexOf(item);
                    if (index < itemsToRead.Count)
                        values[index] = itemResult;
                }
                // A new command is built for every call and bound to the channel stored by
                // Initialize.
                command = new DDCommand(this, _Channel);

                ItemValueResultCollection tmpItemValueResultCollection;
                DiagnosticInfoCollection tmpDiagnosticInfo = null;
                status = command.Read(context, itemsToRead, out tmpItemValueResultCollection, out tmpDiagnosticInfo);
                if (tmpItemValueResultCollection != null)
                {

                    // Once a result is not good, status keeps that code as the return value, while
                    // every result keeps its own code. For example,
                    // reading A good, B bad, C good returns B's code and leaves only B marked bad.
                    foreach (ItemValueResult itemResult in tmpItemValueResultCollection)
                    {
                        if (!StatusCode.IsGood(itemResult.StatusCode))
                        {
                            status = itemResult.StatusCode;
                            Log.Error("Error while reading the item" + itemResult.Name + " Status : " +
                                      itemResult.StatusCode);
                        }
                        // Looks up the requested item by the result's name. This puts results in
                        // request order even when the command returns them in a different order.
                        int index = itemsToRead.IndexOf(itemResult.Name);
                        if (index < values.Length)
                        {
                            i++;
                            values[index] = itemResult;
                            values[index].StatusCode = itemResult.StatusCode;
                        }

                    }

                }
            }
            catch (Exception Ex)
            {
                // Slots already filled keep their placeholder or merged result; only the returned
                // status becomes Bad.
                Log.Error("AMSDataSource:Read1 - Read Error exception occurred ", Ex);
                status = StatusCode.Bad;
            }

            // Placed after the catch so the command is disposed on both the normal and the
            // exception path.
            if (command != null)
                command.Dispose();
            return status;
        }

        /// <summary>
        /// Collection form of Read: returns one entry per requested item, in request order; only
        /// Value and StatusCode are copied from the command's results.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values,
            out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            StatusCode status = StatusCode.Good;
            diagnosticInfo = null;
            values = new ItemValueResultCollection();
            int i = 0;
            //set default output
            DDCommand command = null;
            try
            {

                foreach (Item item in itemsToRead)
                {
                    ItemValueResult newOutput = new ItemValueResult(new ItemIdentifier(item.Name));
                    values.Add(newOutput);
                }

                command = new DDCommand(this, _Channel);
                if (command != null)
                {
                    ItemValueResultCollection tmpItemValueResultCollection;
                    // The command's diagnostics are handed straight back to the caller through the
                    // out parameter.
                    status = command.Read(context, itemsToRead, out tmpItemValueResultCollection, out diagnosticInfo);
                    if (tmpItemValueResultCollection != null)
                    {
                        foreach (ItemValueResult itemResult in tmpItemValueResultCollection)
                        {
                            if (!StatusCode.IsGood(itemResult.StatusCode))
                            {
                                Log.Error(string.Format("Error while reading the item {0}", itemResult.Name));

                            }

                            // A result whose name was not requested is ignored, though its bad
                            // status still becomes the return value below.
                            if (values.Contains(itemResult.Name))
                            {
                                i++;
                                values[itemResult.Name].Value = itemResult.Value;
                                values[itemResult.Name].StatusCode = itemResult.StatusCode;
                            }
                            // The return value is the status of the last bad result processed, or
                            // the overall status from command.Read when every result is good.
                            if (!StatusCode.IsGood(itemResult.StatusCode))
                            {
                                status = itemResult.StatusCode;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Values merged before the exception stay in the collection; only the return value
                // becomes Bad.
                Log.Error("AMSDataSource:Read2 - Read Error exception occurred ", Ex);
                status = StatusCode.Bad;
            }

            if (command != null)
                command.Dispose();

            return status;
        }

        /// <summary>
        /// Collection form of Write: every result starts as BadWaitingForResponse, and at the end
        /// every result takes the overall status if it is bad; otherwise per-item codes are kept.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite,
                                                      out  ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode status = StatusCode.Good;
            diagnosticInfo = null;
            //set default output
            results = new ItemResultCollection();

            DDCommand command = null;
            // Placeholders are added before the try, so results holds one entry per item even if
            // building the command throws.
            foreach (ItemValue itemValue in itemsToWrite)
            {
                ItemResult newResult = new ItemResult();
                newResult.Name = itemValue.Name;
                newResult.StatusCode = StatusCodes.BadWaitingForResponse;
                results.Add(newResult);
            }

            try
            {
                command = new DDCommand(this, _Channel);
                if (command != null)
                {
                    ItemValueCollection tmpItemValueCollection = itemsToWrite;
                    ItemResultCollection tmpItemResultCollection = null;
                    status = command.Write(context, tmpItemValueCollection, out tmpItemResultCollection, out diagnosticInfo);

                    // This early return skips both the per-item merge and the overwrite loop
                    // below, so every result keeps BadWaitingForResponse. The command is disposed
                    // here because the dispose at the end is not reached.
                    if (!StatusCode.IsGood(status))
                    {
                       command.Dispose();
                        return status;
                    }

                    if (tmpItemResultCollection != null)
                    {
                        foreach (ItemResult itemResult in tmpItemResultCollection)
                        {
                            if (results.Contains(itemResult.Name))
                            {
                                results[itemResult.Name].StatusCode = itemResult.StatusCode;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Write Error exception occurred in AMSDataSource:Write1 " + ex);
                status = StatusCode.Bad;
            }

            // When the overall status is bad, this overwrites the per-item codes copied above, so
            // callers see that status on each item.
            if (!StatusCode.IsGood(status))
            {
                foreach (ItemResult itemResult in results)
                {
                    itemResult.StatusCode = (StatusCode)status.Code;
                }
            }

            if (command != null)
                command.Dispose();

            return status;
        }

        /// <summary>
        /// Array form of Write. The caller supplies results, which must be non-null. Items at
        /// positions beyond its length get no placeholder and no result. diagnosticInfos is left
        /// untouched.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode status = StatusCode.Good;
            DDCommand command = null;

            foreach (ItemValue itemValue in itemsToWrite)
            {
                int index = itemsToWrite.IndexOf(itemValue);
                if (index < results.Length)
                {
                    ItemResult newResult = new ItemResult();
                    newResult.Name = itemValue.Name;
                    newResult.StatusCode = StatusCodes.BadWaitingForResponse;
                    results[index] = newResult;
                }
            }
            try
            {
                ItemResultCollection tmpItemResultCollection = null;
                DiagnosticInfoCollection tmpDiagnosticInfo = null;
                command = new DDCommand(this, _Channel);
                // The command's diagnostics go to a local and are not copied to diagnosticInfos.
                status = command.Write(context, itemsToWrite, out tmpItemResultCollection, out tmpDiagnosticInfo);
                if (tmpItemResultCollection != null)
                {
                    foreach (ItemResult itemResult in tmpItemResultCollection)
                    {
                        if (itemsToWrite.Contains(itemResult.Name))
                        {
                            ItemValue item = itemsToWrite[itemResult.Name];
                            int index = itemsToWrite.IndexOf(item);
                            if (index != -1)
                            {
                                if (index < results.Length)
                                {
                                    results[index].StatusCode = itemResult.StatusCode;
                                }
                            }
                        }
                    }
                    // Unlike the collection form, per-item codes are merged before a bad status is
                    // returned. The common dispose below gives the same result when the command
                    // returns no collection.
                    if (!StatusCode.IsGood(status))
                    {
                        command.Dispose();
                        return status;
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.Error("Write Error exception occurred in AMSDataSource:Write2 " + Ex);
                // No per-item overwrite follows, so results keep their placeholders or any codes
                // already merged.
                status = StatusCode.Bad;
            }

            if (command != null)
                command.Dispose();
            
            return status;
        }

        #endregion

        #endregion

        #region IDisposable
        /// <summary>
        /// Implements IDisposable pattern.  Releases resources optionally managed by this class.
        /// </summary>
        /// <param name="disposing">true to release any resources which are managed by this class</param>
        protected override void Dispose(bool disposing)
        {
            // Nulling the field makes a second Dispose skip the configuration; base.Dispose runs
            // either way.
            if (disposing && _DDConfiguration != null) {
                _DDConfiguration.Dispose();
                _DDConfiguration = null;
            }
            base.Dispose(disposing);

        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the path to the configuration file from which to load the data source settings for this  data source.
        /// </summary>
        public string ConfigurationPath { get; set; }

        /// <summary>
        /// Gets or sets the path to the configuration file from which to load the dd configuration
        /// </summary>
        public string DDConfigurationPath { get; set; }

        /// <summary>
        /// Gets or sets the dd configuration set in initialize function
        /// </summary>
        public DDConfiguration DDConfiguration 
        {
            // The setter replaces the configuration without disposing the old one; Dispose
            // releases whichever instance is current.
            get{return this._DDConfiguration;}
            set{this._DDConfiguration = value;}
        }

        /// <summary>
        /// Set only by the deviceTag constructor; otherwise it stays empty.
        /// </summary>
        private string _DeviceTag = string.Empty;

        #endregion
    }
}
