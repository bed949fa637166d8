/*
 * Writes item values to the device in one command whose request starts from the configured request
 * tags and their default values. The single-item Write wraps its item in a one-element collection,
 * forwards it to the collection Write, and returns the first result and diagnostic. The collection
 * Write fills matching request parameters, rebuilds the response layout from the reply tags, and
 * runs ExecuteCommand once for the whole batch. Read returns Bad with empty collections.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using DPI.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Represents the fixed value write hart command.
    /// </summary>
    /// <CreatedDate> 07-May-12</CreatedDate>
    public class FixedValueWriteHartCommand : HartCommand
    {
        public FixedValueWriteHartCommand()
        { }
		public FixedValueWriteHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
			: base(dataSource, tag, config, channel)
		{
		}

        ///<summary>
        ///
        /// Read is not supported by this command.
        /// 
        /// </summary>
        /// <Params>OperationContext, itemtoRead, out values, out diag</Params>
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
        /// Write method for ItemValue
        /// 
        /// </summary>
        /// <Params> OperationContext, ItemValue, out result, out newDiagnosticInfo</Params>
        /// <return>Status Code</return>
        /// <CreatedDate>07-May-12</CreatedDate>
        public override StatusCode Write(Common.OperationContext context, SOLRELIO.Data.ItemValue itemToWrite, out SOLRELIO.Data.ItemResult result, out Common.DiagnosticInfo diagnosticInfo)
		{
			// entry point validation
			Guard.ArgumentNotNull(context, "context");
			Guard.ArgumentNotNull(itemToWrite, "itemToWrite");

            StatusCode status = StatusCode.Good;
            result = null;
            diagnosticInfo = null;

		    ItemValueCollection valueCollection = new ItemValueCollection();
            ItemResultCollection resultCollection = new ItemResultCollection();
            DiagnosticInfoCollection diagCollection = new DiagnosticInfoCollection();
        
			valueCollection.Add(itemToWrite);

			// The collection overload does all the work; this wrapper only takes element 0 of each
			// output, so result and diagnosticInfo stay null when their collections come back
			// empty.
			status = Write(context, valueCollection, out resultCollection, out diagCollection);
			if (resultCollection != null && resultCollection.Count > 0)
			{
				 result = resultCollection[0];
			}

			if (diagCollection != null && diagCollection.Count > 0)
			{
				diagnosticInfo = diagCollection[0];
			}

			return status;
		}
		
		///<summary>
        ///
        /// Write method for ItemValue collection
        /// 
        /// </summary>
        /// <Params> OperationContext, ItemValue Collection, out result Collection, out newDiagnosticInfo Collection</Params>
        /// <return>Status Code</return>
        /// <CreatedDate>07-May-12</CreatedDate>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {
            // entry point validation
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode status = StatusCode.Good;
            resultCollection = new ItemResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();

            // request
            _Request.Parameters = GetWriteParameterCollection();

            // Every request parameter starts at its tag's configured value; each item then
            // overrides at most one parameter, and an item whose name matches nothing leaves the
            // request unchanged.
            foreach (ItemValue itemValue in itemsToWrite)
            {
                // A result is added for each item before any lookup, so results keep input order
                // even for items that change nothing; this method sets no per-item status on them.
                ItemResult result = new ItemResult(new ItemIdentifier(itemValue.Name));
                resultCollection.Add(result);
                // An extended request tag with this item's name redirects the write: its Group
                // names the request parameter to fill, and its Value is sent in place of the
                // caller's value.
                HartParameterTag tag = _Tag.ExtendedRequest.Find(compareItem => compareItem.Name == itemValue.Name);
                HartParameter param = _Request.Parameters.Find(itemValue.Name);
                // A direct name match in the request wins; the tag's Group is tried only when no
                // request parameter carries the item's name.
                if (param == null && tag != null)
                {
                     param = _Request.Parameters.Find(tag.Group);
                }
                if (param != null)
                {
                    // When a tag exists, its configured Value is sent, so an item mapped to a tag
                    // with Value 5 writes 5 whatever the caller passed.
                    param.Value = (tag == null) ? itemValue.Value : tag.Value;
                }
            }

            // response
            _Response.Parameters.Clear();
            // The reply layout is rebuilt from the reply tags after clearing, so that Unpack finds
            // parameters whose lengths follow the reply.
            foreach (HartParameterTag param in _Tag.Reply)
            {
                HartParameter reply= new HartParameter(param.Name, param.Length, param.DataType);
                _Response.Parameters.Add(reply);
            }

            // Call command.
            status = ExecuteCommand();
            StatusCode commandResult = status;

            return commandResult;
        }
    }
}
