/*
 * A plain list of IParameter items with no added members.
 */
using System.Collections.Generic;

namespace SOLRELIO.Core
{
    public class ResponseParameterCollection : List<IParameter>
    {

        public ResponseParameterCollection()
            : base()
        {

        }
    }
}
