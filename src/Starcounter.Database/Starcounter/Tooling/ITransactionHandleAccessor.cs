/*
 * Reports whether a transaction is attached, and its handle.
 */
namespace Starcounter.Tooling {
    public interface ITransactionHandleAccessor {
        bool IsInTransaction { get; }

        ulong TransactionHandle { get; }
    }
}
