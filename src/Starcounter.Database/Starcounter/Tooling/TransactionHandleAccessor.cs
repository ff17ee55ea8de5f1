/*
 * Reads the current transaction handle, and reports whether a transaction is attached by trying
 * that read.
 */
namespace Starcounter.Tooling {
    internal class TransactionHandleAccessor : ITransactionHandleAccessor {
        public bool IsInTransaction {
            get {
                try {
                    // If the read throws ScErrNoTransactionAttached, the result is false; any
                    // other exception still propagates.
                    _ = TransactionHandle;
                    return true;
                } catch (Starcounter.Database.ScErrNoTransactionAttached) {
                    return false;
                }
            }
        }

        public ulong TransactionHandle => Database.Data.Transaction.CurrentContextHandle;
    }
}
