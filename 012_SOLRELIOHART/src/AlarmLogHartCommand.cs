/*
 * Reads alarm-log items by sending one device request per alarm group and decoding bits of the
 * reply into item values. The constructor builds the reply parameter layout from the command's
 * reply tags and copies the extended reply and request tags into private collections. Read buckets
 * the requested items by the numeric Value of their extended-reply tag, rewrites the one request
 * parameter with each group number before calling ExecuteCommand, then takes each item's value
 * from the response parameter named by the tag's Group. Both Write overloads return Bad without
 * contacting the device.
 */
using System;
using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using DPI.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Represents the alarm log hart command.
    /// </summary>
    /// <CreatedDate> 07-May-12</CreatedDate>
    public class AlarmLogHartCommand : HartCommand
    {
        /// <summary>
        /// Copies of the extended reply tags, holding name, length and type but no value.
        /// </summary>
        private HartParameterCollection _extendedReplyParameter;
        /// <summary>
        /// Copies of the extended request tags; unlike the reply copies, these also carry each
        /// tag's configured Value.
        /// </summary>
        private HartParameterCollection _extendedRequestParameter;

        /// <summary>
        /// Bit index whose meaning Read inverts: for this bit a cleared bit reads true, while for
        /// every other Bool bit a set bit reads true.
        /// </summary>
        private int ACKNOWLEDGE_INDEX = 1;

        public AlarmLogHartCommand()
        { }
        public AlarmLogHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            // The response layout is fixed here from the reply tags, so every ExecuteCommand in
            // Read unpacks into the same parameters without rebuilding them.
            _Response.Parameters = GetReadParameterCollection();

            _extendedReplyParameter = new HartParameterCollection();
            _extendedRequestParameter = new HartParameterCollection();
            foreach (HartParameterTag param in _Tag.ExtendedReply)
            { 
                HartParameter extParam = new HartParameter(param.Name, param.Length, param.DataType);
                _extendedReplyParameter.Add(extParam);
            }
            foreach (HartParameterTag param in _Tag.ExtendedRequest)
            {
                HartParameter tempParam = new HartParameter(param.Name, param.Length, param.DataType);
                tempParam.Value = param.Value;
                _extendedRequestParameter.Add(tempParam);
            }
        }

        ///<summary>
        ///
        /// Read method collecting data for items passed
        /// 
        /// </summary>
        /// <Params> OperationContext, itemCollection, out itemValueResults, out diagnosticInfoCollection</Params>
        /// <return>Status Code</return>
        /// <CreatedDate>07-May-12</CreatedDate>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
			Guard.ArgumentNotNull(context, "OperationContext");
			Guard.CollectionNotNullOrEmpty(itemsToRead, "ItemCollection");
			
			StatusCode status = StatusCode.Bad;
			// firstFailure and groupFailed together keep the status of the first group whose
			// command was not good, so a later good group cannot hide it.
			StatusCode firstFailure = StatusCode.Bad;
			bool groupFailed = false;
			values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();

            // Maps alarm group number to the extended-reply tags requested from that group, so
            // each group costs one device exchange however many items it serves.
            Dictionary<int, HartParameterTagCollection> group = new Dictionary<int, HartParameterTagCollection>();
            
            foreach (Item item in itemsToRead)
            {
                // A result and a diagnostic slot are added for every requested item, matched or
                // not, so both outputs follow input order; unmatched items keep an unset value.
                values.Add(new ItemValueResult(new ItemIdentifier(item.Name)));// Prepare result
                diagnosticInfo.Add(new DiagnosticInfo());

                // Only names found among the extended reply tags are read; any other item is
                // skipped.
                HartParameterTag extTag = _Tag.ExtendedReply.Find(item.Name); // For reply parameters
                if (extTag != null)
                {
                    // The tag's Value holds the alarm group number; for example, two tags with
                    // Value 3 land in the one bucket keyed 3.
                    int alarmGroup = Convert.ToInt32(extTag.Value);
                    if (!group.ContainsKey(alarmGroup)) 
                    {
                        group[alarmGroup] = new HartParameterTagCollection();
                    }
                    group[alarmGroup].Add(extTag);
                }
            }

            // Each pass is one request/response exchange on the shared _Request and _Response, so
            // each pass overwrites the previous group's request and reply.
            foreach (KeyValuePair<int, HartParameterTagCollection> kvp in group)
            {
                // Request
                // /************************************************************
                // **             Parameter Name                    Byte No    **
                // /************************************************************
                // ** AlarmGroup           (0-65535)                [n]        ** 
                // ** 
                // /************************** Request Format ******************/
                HartParameterTag tRequest = _Tag.Request[0];
                // The request list is rebuilt each pass so that it holds only the group number,
                // with name, length and type taken from the first request tag.
                _Request.Parameters = new HartParameterCollection();
                _Request.Parameters.Add(new HartParameter(tRequest.Name, tRequest.Length, tRequest.DataType, kvp.Key));

                // Command
                status = ExecuteCommand();
                if (!groupFailed && !StatusCode.IsGood(status))
                {
                    firstFailure = status;
                    groupFailed = true;
                }

                // A bad group leaves its items unset and the first bad group's status is returned;
                // status stays Bad when no item matched a tag.
                if (StatusCode.IsGood(status))
                {
                    foreach (HartParameterTag item in kvp.Value)
                    {
                        // The tag's Group names the response parameter that holds the packed bits
                        // for this item; several tags can share one parameter.
                        HartParameter tempParam = _Response.Parameters.Find(item.Group);

                        int extTmp = Convert.ToInt32(tempParam.Value);
                        if (item.DataType == "Bool")
                        {
                            // Worked example: a reply value of 0x12345 is cut to 0x2345 by the
                            // 65535 mask; with Index 2 the test mask 1<<2 = 4 leaves 4, which is
                            // non-zero, so an ordinary Bool item reads true.
                            extTmp = 65535 & extTmp;
                            extTmp = extTmp & (1 << item.Index);

                            if (item.Index == ACKNOWLEDGE_INDEX)
                            {
                                // For the acknowledge bit a clear bit means true; with Index 1 and
                                // a masked value of 2, extTmp is 2 and the item reads false.
                                values[item.Name].Value = ((extTmp == 0) ? true : false);
                            }
                            else 
                            {
                                values[item.Name].Value = ((extTmp == 0) ? false : true);
                            }
                        }
                        else
                        {
                            // Non-Bool items get the whole reply parameter as an int, without the
                            // 16-bit mask.
                            values[item.Name].Value = extTmp;
                        }  
                    }
                }
            }
            // If any group failed, its first failure is returned in place of the last group's
            // status.
            return groupFailed ? firstFailure : status;
        }

        ///<summary>
        ///
        /// Write is not supported by this command.
        /// 
        /// </summary>
        /// <Params> OperationContext, ItemValue Collection, out result Collection, out newDiagnosticInfo Collection</Params>
        /// <return>Status Code</return>
        /// <CreatedDate>07-May-12</CreatedDate>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out SOLRELIO.Data.ItemResultCollection results, out Common.DiagnosticInfoCollection diagnosticInfo)
        {
            results = new ItemResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();
            return StatusCode.Bad;
        }

        ///<summary>
        ///
        /// Write is not supported by this command.
        /// 
        /// </summary>
        /// <Params> OperationContext, ItemValue, out result, out newDiagnosticInfo</Params>
        /// <return>Status Code</return>
        /// <CreatedDate>07-May-12</CreatedDate>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Unlike the collection overload, this form hands back null outputs instead of empty
            // collections.
            result = null;
            diagnosticInfo = null;
            return StatusCode.Bad;
        }
    }
}
