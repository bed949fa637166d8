/*
 * Query result that also carries the OPC client group from the response.
 */
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    public class AMSAsyncQueryResult : AsyncQueryResult
    {
        public OPCClientGroup OPCClientGroup { get; set; }
    }
}
