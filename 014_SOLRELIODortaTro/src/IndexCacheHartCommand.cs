/*
 * Handles writes to index items by storing each name and value in the HART data source's index
 * cache. Where HartDataSource has a public property with the same name, it also assigns that
 * property through reflection. Both Write overloads report Good for every item they process.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.HART;
using SOLRELIO.Network;
using DPI.Util;
using System.Reflection;

namespace  SOLRELIO.DortaTro 
{    
    public class IndexCacheHartCommand : HartCommand
    {
        public IndexCacheHartCommand()
            : base()
        {
            
        }

        public IndexCacheHartCommand(
            IDataSource dataSource, 
            HartCommandDefinition tag, 
            HartConfiguration config,
            IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            
        }

        /// <summary>
        /// Checks the context and requires a non-empty item list, then handles each item in turn.
        /// Results and diagnostics get one Good entry per item, in the same order as itemsToWrite.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");
            StatusCode result = StatusCode.Good;
            results = new ItemResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();
            foreach (ItemValue t in itemsToWrite)
            {
                _HartDataSource.SetIndexItemValue(t.Name, t.Value);
                // Use Reflection in order to set value for DDItems
                PropertyInfo prop = typeof(HartDataSource).GetProperty(t.Name);
                // GetProperty matches the public property name exactly. When no property matches,
                // only the cache holds the value; a value of the wrong type for the property makes
                // SetValue throw.
                if (prop != null)
                {
                    prop.SetValue(_HartDataSource, t.Value, null);
                }
                results.Add(new ItemResult(new Item(t.Name), StatusCode.GoodCode));
                diagnosticInfo.Add(new DiagnosticInfo(StatusCode.GoodCode));
            }
            return result;
        }

        /// <summary>
        /// Single-item form of the same steps, without the argument checks done by the collection
        /// overload.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode result1 = StatusCode.Good;
            _HartDataSource.SetIndexItemValue(itemToWrite.Name, itemToWrite.Value);
            result = new ItemResult(new Item(itemToWrite.Name), StatusCode.GoodCode);
            diagnosticInfo = new DiagnosticInfo(StatusCode.GoodCode);
            // Use Reflection in order to set value for DDItems
            PropertyInfo prop = typeof(HartDataSource).GetProperty(itemToWrite.Name);
            if (prop != null)
            {
                prop.SetValue(_HartDataSource, itemToWrite.Value, null);
            }

            return result1;
        }

    }
}
