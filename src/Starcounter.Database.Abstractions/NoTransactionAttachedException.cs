using Starcounter.ErrorCodes;
using System;

namespace Starcounter.Database {
    /// <summary>
    /// An operation that requires a transaction was performed with no transaction attached.
    /// </summary>
    public class NoTransactionAttachedException : DatabaseException {
        /// <summary>
        /// Special constructor to set the 'Inner' property at initialization time.
        /// Each exception constructor must call this constructor, since the re-throwing of the
        /// exception will lose track of the 'Inner' exception information, otherwise.
        /// </summary>
        internal NoTransactionAttachedException(uint errorCode, string message, Exception innerException) :
            base(errorCode, message, innerException) {
        }
    }
}
