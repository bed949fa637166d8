/*
 * Turns item reads and writes into OPC group transactions on the AMS channel master. Read and
 * Write sort the requested item names by the OPC group the configuration assigns them to. Each
 * group is created on the server the first time it is needed and kept in the channel master's
 * group cache. A per-group copy holding only the requested items then goes through ExecuteCommand.
 * ExecuteCommand wraps that copy in a channel query, runs it synchronously, records communication
 * status on the data source and hands back the group returned with the response, from which
 * per-item results are built.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.HART;
using SOLRELIO.Network;
using DPI.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using DPI;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// This class receives requests from the user/application through DPIlib and performs
    /// all the necessary HART transactions to return the desired result
    /// </summary>
    public class DDCommand : HartCommand
    {
        /// <summary>
        /// Its OPC server connection and group cache outlive this command; Dispose only drops the
        /// reference.
        /// </summary>
        private AMSChannelMaster _ChannelMaster;
        private IAMSDataSource _DataSource;
        /// <summary>
        /// Passed to the timer started before each synchronous query.
        /// </summary>
        private const int _TransactionTimeOut = 300000;

        /// <summary>
        /// Both arguments are cast to the AMS-specific types, so passing any other channel or data
        /// source throws InvalidCastException here.
        /// </summary>
        public DDCommand(IDataSource dataSource, IChannel channel)
        {
            _ChannelMaster = (AMSChannelMaster)channel;
            _DataSource = (IAMSDataSource)dataSource;
        }

        /// <summary>
        /// Builds a client group from the named OPC group section. Each configured tag is kept only
        /// if an item definition with the same name exists, and is paired with that definition's
        /// VarName. AddItems may replace the group through ref before it is cached under grpName.
        /// Callers check IsOPCGroupExist first so the same key is not added twice.
        /// </summary>
        public void CreateOPCGroup(string grpName)
        {
            OPCClientGroup group = new OPCClientGroup();
            group.Groupname = grpName;
            group.Group = _ChannelMaster._Server.CreateGroup(grpName);
            group.ItemCollection = new List<OPCClientSideItem>();
            foreach (OPCItemTag I in _DataSource.DDConfiguration.OPCGroupCollection[grpName].OPCItemTagCollection)
            {
                DDItemDefinition item = _DataSource.DDConfiguration.DDItemCollection.Where(delegate (DDItemDefinition I1)
                {
                    return I1.Name == I.Name;
                }).FirstOrDefault();
                if (item != null)
                {
                    group.ItemCollection.Add(new OPCClientSideItem(I.Name, item.VarName));
                }
            }
            _ChannelMaster._Server.AddItems(ref group);
            _ChannelMaster.OPCClientgroupCollection.Add(grpName, group);
        }

        private bool IsOPCGroupExist(string grpName)
        {
            if (_ChannelMaster.OPCClientgroupCollection.ContainsKey(grpName))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Looks up the cached group under the given key. The instance created first is replaced by
        /// whatever TryGetValue writes to its out argument, and both callers check the result for
        /// null.
        /// </summary>
        public OPCClientGroup GetOPCGroup(string CommandName)
        {
            OPCClientGroup opcGrp = new OPCClientGroup();
            _ChannelMaster.OPCClientgroupCollection.TryGetValue(CommandName, out opcGrp);
            return opcGrp;
        }


        /// <summary>
        /// Returns the status of the last group query executed, or Bad when no requested item maps
        /// to a group. For example, A and B in group G1, C in G2 and D with no group give two
        /// queries, results for A, B and C only, and G2's status. Each name gets at most one
        /// result, even when requested twice.
        /// </summary>
        public override SOLRELIO.Common.StatusCode Read(
            OperationContext context,
            ItemCollection itemsToRead,
            out ItemValueResultCollection results,
            out DiagnosticInfoCollection diagnosticInfoCollection
            )
        {

            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            SOLRELIO.Common.StatusCode result;
            result = StatusCode.Bad;

            results = new ItemValueResultCollection();
            diagnosticInfoCollection = null;

            // Maps each group name to the distinct item names requested from it; names whose group
            // lookup gives an empty string are left out and get no result.
            Dictionary<string, List<string>> mapGrpItemDict = new Dictionary<string, List<string>>();
            string grpName;
            foreach (Item item in itemsToRead)
            {
                grpName = _DataSource.DDConfiguration.GetGroupName(item.Name);
                if (grpName != "")
                {
                    if (mapGrpItemDict.ContainsKey(grpName))
                    {
                        if (!mapGrpItemDict[grpName].Contains(item.Name))
                            mapGrpItemDict[grpName].Add(item.Name);
                    }
                    else
                    {
                        List<string> itemCollection = new List<string>();
                        itemCollection.Add(item.Name);
                        mapGrpItemDict.Add(grpName, itemCollection);
                    }
                }
            }
            foreach (var mapGrpItem in mapGrpItemDict)
            {
                grpName = mapGrpItem.Key;
                // Groups are created on first use and reused from the channel master's cache
                // afterwards.
                if (IsOPCGroupExist(grpName) == false)
                {
                    CreateOPCGroup(grpName);
                }
                OPCClientGroup group = GetOPCGroup(grpName);
                // Temporary group sharing the server-side group handle but listing only the
                // requested items, so the cached group's item list is left whole.
                OPCClientGroup GetItemGroup = new OPCClientGroup();
                if (group != null)
                {
                    List<OPCClientSideItem> itemList = new List<OPCClientSideItem>();
                    // Scans every requested item; only names present in this group's items are
                    // kept.
                    foreach (Item item in itemsToRead)
                    {
                        OPCClientSideItem opcItem = group.ItemCollection.Where(delegate (OPCClientSideItem I)
                        {
                            return I.Name == item.Name;
                        }).FirstOrDefault();

                        if (opcItem != null)
                        {
                            itemList.Add(opcItem);
                        }
                    }
                    GetItemGroup.Group = group.Group;
                    GetItemGroup.Groupname = grpName;
                    GetItemGroup.ItemCollection = itemList;


                    // Overwritten per group, so an earlier group's failure does not show in the
                    // returned status.
                    result = ExecuteCommand(ref GetItemGroup, AccessType.Read);
                    // ExecuteCommand may replace GetItemGroup with the group from the response, so
                    // values and ResultIDs are read from that.
                    foreach (OPCClientSideItem opcItem in GetItemGroup.ItemCollection)
                    {
                        if (results.Contains(opcItem.Name) == false)
                        {
                            ItemValueResult value = new ItemValueResult();
                            value.Name = opcItem.Name;
                            value.Value = opcItem.Value;
                            // Any ResultID other than S_OK is reported as Bad.
                            value.StatusCode = (opcItem.ResultID == Opc.ResultID.S_OK) ? StatusCode.Good : StatusCode.Bad;
                            results.Add(value);
                        }
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// Same grouping and per-group execution as Read, but each matched item's value is assigned
        /// before the query and results carry only a status.
        /// </summary>
        public override SOLRELIO.Common.StatusCode Write(
        OperationContext context,
        ItemValueCollection itemsToWrite,
        out ItemResultCollection results,
        out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            SOLRELIO.Common.StatusCode result;
            result = StatusCode.Bad;

            results = new ItemResultCollection();
            diagnosticInfo = null;
            Dictionary<string, List<string>> mapGrpItemDict = new Dictionary<string, List<string>>();
            string grpName;
            foreach (ItemValue item in itemsToWrite)
            {
                grpName = _DataSource.DDConfiguration.GetGroupName(item.Name);
                if (grpName != "")
                {
                    if (mapGrpItemDict.ContainsKey(grpName))
                    {
                        if (!mapGrpItemDict[grpName].Contains(item.Name))
                            mapGrpItemDict[grpName].Add(item.Name);
                    }
                    else
                    {
                        List<string> itemCollection = new List<string>();
                        itemCollection.Add(item.Name);
                        mapGrpItemDict.Add(grpName, itemCollection);
                    }
                }
            }
            foreach (var mapGrpItem in mapGrpItemDict)
            {
                grpName = mapGrpItem.Key;
                if (IsOPCGroupExist(grpName) == false)
                {
                    CreateOPCGroup(grpName);
                }
                OPCClientGroup group = GetOPCGroup(grpName);
                OPCClientGroup setItemGroup = new OPCClientGroup();
                if (group != null)
                {

                    List<OPCClientSideItem> itemList = new List<OPCClientSideItem>();
                    foreach (ItemValue item in itemsToWrite)
                    {
                        OPCClientSideItem opcItem = group.ItemCollection.Where(delegate (OPCClientSideItem I)
                        {
                            return I.Name == item.Name;
                        }).FirstOrDefault();

                        if (opcItem != null)
                        {
                            // The value is stored on the item object held in the channel master's
                            // cache, so it stays there after the call.
                            opcItem.Value = item.Value;
                            itemList.Add(opcItem);
                        }
                    }


                    setItemGroup.Group = group.Group;
                    setItemGroup.Groupname = grpName;
                    setItemGroup.ItemCollection = itemList;

                    result = ExecuteCommand(ref setItemGroup, AccessType.Write);
                    foreach (OPCClientSideItem opcItem in setItemGroup.ItemCollection)
                    {
                        if (results.Contains(opcItem.Name) == false)
                        {
                            ItemResult value = new ItemResult();
                            value.Name = opcItem.Name;
                            value.StatusCode = (opcItem.ResultID == Opc.ResultID.S_OK) ? StatusCode.Good : StatusCode.Bad;
                            results.Add(value);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Wraps the single item in a one-element collection and unpacks the first result. The
        /// result stays null when the item belongs to no group or is not found in its group, and
        /// the returned status is then Bad.
        /// </summary>
        public override SOLRELIO.Common.StatusCode Write(
                OperationContext context,
                ItemValue itemToWrite,
                out ItemResult result,
                out DiagnosticInfo diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.ArgumentNotNull(itemToWrite, "itemToWrite");

            result = null;
            diagnosticInfo = null;
            StatusCode opResult;
            opResult = StatusCode.Good;

            ItemValueCollection items = new ItemValueCollection();
            ItemResultCollection results = new ItemResultCollection();
            DiagnosticInfoCollection diagnosticInfoCollection = new DiagnosticInfoCollection();

            items.Add(itemToWrite);
            opResult = Write(context, items, out results, out diagnosticInfoCollection);

            #region Process the results

            if (results != null && results.Count > 0)
            {
                result = results[0];
            }
            if (diagnosticInfoCollection != null && diagnosticInfoCollection.Count > 0)
            {
                diagnosticInfo = diagnosticInfoCollection[0];
            }
            #endregion //Process the results

            return opResult;
        }

        /// <summary>
        /// Sends the group as a channel query and waits for it. Returns Bad on a missing response
        /// or on an exception thrown before the response status is read; otherwise it returns the
        /// response's status code. Communication status is set to failed on a missing response or
        /// status 5101, and to good otherwise. The ref group is replaced only when the response
        /// carries data.
        /// </summary>
        public SOLRELIO.Common.StatusCode ExecuteCommand(ref OPCClientGroup opcClientGroup, AccessType accessType)
        {
            SOLRELIO.Common.StatusCode opResult = StatusCode.Bad;
            try
            {
                //send query to channel master for execution and return...
                OPCClientChannelData opcChannelData = new OPCClientChannelData();
                opcChannelData.OPCClientGroup = opcClientGroup;
                opcChannelData.AccessType = accessType;

                SOLRELIO.Network.ChannelQuery query = new ChannelQuery();
                query.Data = (object)opcChannelData;
                HiPerfTimer timer = new HiPerfTimer();

                // Gives the query a context with priority 1 when none is set.
                if (query.Context == null)
                {
                    query.Context = new OperationContext();
                    query.Context.Priority = 1;
                }
                timer.Start(_TransactionTimeOut);
                _ChannelMaster.ExecuteQuerySync(query);


                // A result of any other type gives null here; the dereference below then throws,
                // and the catch logs it and returns Bad.
                AMSAsyncQueryResult queryResult = query.AsyncResult as AMSAsyncQueryResult;

                if (queryResult.Response == null)
                {
                    //timeout
                    _DataSource.SetCommunicationStatus(1 /*COMMFAIL*/);
                    return opResult;
                }

                opResult = new StatusCode(queryResult.Response.StatusCode.Code);

                // Status 5101 from the response also marks communication as failed and returns
                // before the group is replaced.
                if (opResult == 5101u)
                {
                    _DataSource.SetCommunicationStatus(1 /*COMMFAIL*/);
                    return opResult;
                }

                // Only a response carrying data replaces the caller's group with the one attached
                // to the result; otherwise the caller keeps the group it sent.
                if (queryResult.Response.Data != null)
                {
                    opcClientGroup = queryResult.OPCClientGroup;
                }

                _DataSource.SetCommunicationStatus(0 /*COMMGOOD*/);

            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown, so callers see only the returned status.
                Log.Error(string.Format("DDCommand->ExecuteCommand: Exception occurred {0}", ex));
            }
            return opResult;
        }

        /// <summary>
        /// Drops references only; the shared channel master and data source are not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _ChannelMaster = null;
                _DataSource = null;
            }
            base.Dispose(disposing);
        }
    }
}
