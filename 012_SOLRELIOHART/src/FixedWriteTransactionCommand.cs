/*
 * Sends a write whose request parameters each come from one of four sources, in this order: a
 * configured value (always for the transaction command number), the caller's item value, a value
 * cached in the data source, or a batched read from the data source. After the request is
 * assembled and the reply layout rebuilt, ExecuteCommand runs once. Only on a good status are the
 * cacheable values supplied by the caller stored back into the data source cache. Read and the
 * single-item Write return Bad.
 */
using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using DPI.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Represents the fixed write transaction command.
    /// </summary>
    /// <CreatedDate> 07-May-12</CreatedDate>
    public class FixedWriteTransactionCommand : HartCommand
    {
		/// <summary>
		/// Name of the request parameter that is always taken from configuration, even when its
		/// configured Value is null.
		/// </summary>
		private readonly string TRANSACTION_COMMAND_NUMBER_PARAM = "TransactionCommandNumber";

		public FixedWriteTransactionCommand()
        { }
		public FixedWriteTransactionCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
			: base(dataSource, tag, config, channel)
		{
		}

        ///<summary>
        ///
        /// Read is not supported by this command.
        /// 
        /// </summary>
        /// <Params> OperationContext, itemCollection, out itemValueResults, out diagnosticInfoCollection</Params>
        /// <return>Status Code</return>
        /// <CreatedDate>07-May-12</CreatedDate>
		public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
		{
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();
            return StatusCode.Bad;
		}

        ///<summary>
        ///
        /// Write method for ItemValue collection
        /// 
        /// </summary>
        /// <Params> OperationContext, ItemValue Collection, out result Collection, out newDiagnosticInfo Collection</Params>
        /// <return>Status Code</return>
        /// <CreatedDate>07-May-12</CreatedDate>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out SOLRELIO.Data.ItemResultCollection results, out Common.DiagnosticInfoCollection diagnosticInfo)
        {
            // entry point validation
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            // Created lazily, so it stays null when no cacheable parameter received a non-null
            // caller value, which also skips the cache update at the end.
            Dictionary<string, object> valueTobeUpdated = null;

            StatusCode status = StatusCode.Good;
            results = new ItemResultCollection();
            // Left null on every path, so callers get no diagnostics from this command.
            diagnosticInfo = null;
            
            // One result is added for each item, in input order, before the request is built.
            foreach (ItemValue itemValue in itemsToWrite)
            {
                ItemResult result = new ItemResult(new ItemIdentifier(itemValue.Name));
                results.Add(result);
            }
            // Fresh request and response collections replace the previous call's, because both are
            // instance state reused across calls.
            _Request.Parameters = new HartParameterCollection();
            _Response.Parameters = new HartParameterCollection();
            ItemCollection itemsToRead = new ItemCollection(); // used for param which are not in write item value collection

            foreach (HartParameterTag param in _Tag.Request)
            {
				// Configured parameters are sent as they are: the transaction command number
				// always, and any tag whose Value is set, even when the caller also supplied that
				// name.
				if (param.Name == TRANSACTION_COMMAND_NUMBER_PARAM || param.Value != null)
				{
					HartParameter TrCmdParam = new HartParameter(param.Name, param.Length, param.DataType, param.Value);
					_Request.Parameters.Add(TrCmdParam);
				}
				else
				{
					// Request.
					object value = null;
					if (itemsToWrite.Contains(param.Name))
					{
						value = itemsToWrite[param.Name].Value;
						// Only cacheable parameters with a non-null caller value are queued for
						// the cache update that follows a good command.
						if ((param.IsCacheable) && (value != null))
						{
							if (valueTobeUpdated == null)
							{
								valueTobeUpdated = new Dictionary<string, object>();
							}
							valueTobeUpdated.Add(param.Name, value);
						}
					}
					else if (param.IsCacheable) //get from DS
					{
						// A cacheable parameter the caller did not supply reuses the value last
						// stored in the data source, so no read is needed for it.
						value = _HartDataSource.GetIndexItemValue(param.Name);
					}
					else
					{
						Item requestItem = new Item(new ItemIdentifier(param.Name));
						// A parameter that is neither supplied nor cacheable is queued for the
						// single batched read below.
						itemsToRead.Add(requestItem);
					}

					//Anyway put item to request
					HartParameter reqParam = new HartParameter(param.Name, param.Length, param.DataType);
					if (value != null)
						reqParam.Value = value;
					// Every non-configured parameter is added in tag order, with or without a
					// value yet, because Pack lays out the bytes in list order.
					_Request.Parameters.Add(reqParam);
				}				
            }

            // Read items which are not in Write ItemValue and not IsCachable
            if (itemsToRead.Count > 0)
            {
                ItemValueResultCollection valueResultCollection = null;
                DiagnosticInfoCollection diagInfo = null;

                // If this read is not good, the pending parameters get no value, but the command
                // below still runs, and its status replaces this one.
                status = _HartDataSource.Read(context, itemsToRead, out valueResultCollection, out diagInfo);
                if (StatusCode.IsGood(status))
				{
					// Read results are copied back into the request parameters by matching names.
					foreach (HartParameter reqParam in _Request.Parameters)
					{
						if (valueResultCollection.Contains(reqParam.Name))
						{
							reqParam.Value = valueResultCollection[reqParam.Name].Value;
						}
					}		
				}
            }

            // Response
            foreach (HartParameterTag param in _Tag.Reply)
            {
                // Reply parameters are built from the reply tags so that Unpack can split the
                // reply bytes by their lengths.
                HartParameter replyParam = new HartParameter(param.Name, param.Length, param.DataType);
                _Response.Parameters.Add(replyParam);
            }

            // Call command.
            status = ExecuteCommand();
            // Cache updates happen only after a good command, so a failed write leaves the cached
            // values unchanged.
            if (valueTobeUpdated != null)
            {
				if (StatusCode.IsGood(status))
				{
					foreach (string key in valueTobeUpdated.Keys)
					{
						_HartDataSource.SetIndexItemValue(key, valueTobeUpdated[key]);
					}
				}
            }
            return status;
        }

		/// <summary>
        ///
        /// Single item write is not supported by this command.
        /// 
        /// </summary>
		public override StatusCode Write(Common.OperationContext context, SOLRELIO.Data.ItemValue itemToWrite, out SOLRELIO.Data.ItemResult result, out Common.DiagnosticInfo diagnosticInfo)
		{
			result = null;
			diagnosticInfo = null;
			return StatusCode.Bad;
		}
    }
}
