using SOLRELIO.HART;
using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.Data;
using DPI.Util;

namespace SOLRELIO.DA.HART
{
    /// <summary>
    /// Represents the modbus over hart command.
    /// </summary>
    /// <CreatedDate> 07-May-12</CreatedDate> 
    public class ModbusOverHartReadCommand : SOLRELIO.HART.HartCommand
    {
        public ModbusOverHartReadCommand (IDataSource dataSource, SOLRELIO.HART.HartCommandDefinition tag, SOLRELIO.HART.HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            _HartDataSource = dataSource as HartDataSource;
        }

        ///<summary>
        ///
        /// This method simulates modbus linking device behavior
        /// Given the custom command and name of the item in config file
        /// this method would return the config entry for that element.
        /// No communication to devices.
        /// 
        /// </summary>
        /// <Params>OperationContext, ItemCollection,out values, out diagInfo</Params>
        /// <return>Status Code</return>
        /// <CreatedDate>07-May-12</CreatedDate>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");           
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");
            
            // Code 0 is returned whether or not the known item was present.
            StatusCode result = new StatusCode(0);
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();

            // Only the item named "ModbusDataItemName" gets a result; any other requested names
            // are dropped, so the returned collections can be shorter than itemsToRead or empty.
            if (itemsToRead.Contains("ModbusDataItemName"))
            {
                VariableDefinition def = _Configuration.GetDataItemDefinition("ModbusDataItemName");
                ItemValueResult newResult = new ItemValueResult(new ItemIdentifier("ModbusDataItemName"));
                // The value returned is the configured definition's Value, not a device reading; no
                // channel traffic happens here.
                newResult.Value = def.Value;
                
                diagnosticInfo.Add(new DiagnosticInfo());
                values.Add(newResult);
            }
            
            return result;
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

            // Delegates to the collection overload, which here builds empty outputs, so result and
            // diagnosticInfo stay null.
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
        /// This method simulates modbus linking device behavior for write.
        /// No communication to devices.
        /// 
        /// </summary>
        /// <Params> OperationContext, ItemValue Collection, out result Collection, out newDiagnosticInfo Collection</Params>
        /// <return>Status Code</return>
        /// <CreatedDate>07-May-12</CreatedDate>
		public override StatusCode Write(OperationContext context, SOLRELIO.Data.ItemValueCollection itemsToWrite, out SOLRELIO.Data.ItemResultCollection resultCollection, out Common.DiagnosticInfoCollection diagnosticInfo)
		{
            // entry point validation	
            Guard.ArgumentNotNull(context, "context");
            // Empty input throws through the guard rather than returning Bad.
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");
        			
			StatusCode status = StatusCode.Good;
			resultCollection = new ItemResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();
            
		    // Always Good with empty result collections; nothing is written.
		    return status;
		}
    }
}
