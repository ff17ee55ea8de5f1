using System;
using Starcounter.ErrorCodes;

namespace Starcounter.Database
{
    /// <summary>Exception thrown when a transaction is conflicting with another transaction.</summary>
    public class ScErrTransactionConflictAbort : StarcounterException
    {
        /// <summary>Default constructor</summary>
        public ScErrTransactionConflictAbort()
            : base(8002)
        {
        }

        /// <summary>Constructor of custom message</summary>
        /// <param name="msg">The message</param>
        public ScErrTransactionConflictAbort(string msg)
            : base(msg, 8002)
        {
        }
    }
}
