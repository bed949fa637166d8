using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using DPI.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Reads one HART command: sends its request parameters with their configured values and
    /// answers each item with the reply parameter of the same name. The configuration names it for
    /// the plain read commands (identity, status, Modbus-over-HART value).
    /// </summary>
    public class ReadHartCommand : HartCommand
    {
        public ReadHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
        }

        /// <summary>
        /// One request for all items; every item gets the command's status, and a value only when
        /// the status is good and the reply has a parameter of its name.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();

            _Request.Parameters = GetWriteParameterCollection();
            _Response.Parameters = GetReadParameterCollection();
            StatusCode status = ExecuteCommand();

            foreach (Item item in itemsToRead)
            {
                ItemValueResult result = new ItemValueResult(new ItemIdentifier(item.Name));
                HartParameter parameter = _Response.Parameters.Find(item.Name);
                if (StatusCode.IsGood(status) && parameter != null)
                {
                    result.Value = parameter.Value;
                }
                result.StatusCode = status;
                values.Add(result);
                diagnosticInfo.Add(new DiagnosticInfo());
            }
            return status;
        }
    }
}
