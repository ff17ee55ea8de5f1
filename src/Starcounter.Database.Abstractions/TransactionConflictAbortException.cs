using Starcounter.ErrorCodes;
using System;

namespace Starcounter.Database {
    /// <summary>
    /// A transaction with lock-wait-for-write marking has been aborted as a result of a transaction
    /// conflict.
    /// </summary>
    public class TransactionConflictAbortException : DatabaseException {
        /// <summary>
        /// Special constructor to set the 'Inner' property at initialization time.
        /// Each exception constructor must call this constructor, since the re-throwing of the
        /// exception will lose track of the 'Inner' exception information, otherwise.
        /// </summary>
        internal TransactionConflictAbortException(uint errorCode, string message, Exception innerException) :
            base(errorCode, message, innerException) {
        }
    }
}
