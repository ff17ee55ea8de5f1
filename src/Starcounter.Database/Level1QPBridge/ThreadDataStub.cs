using Starcounter.BluestarFFI;
using Starcounter.Database.Data;

namespace Starcounter.Database.Level1QPBridge
{
    /// <summary>
    /// In Level1 Sql Exec, it is not obvious that starcounter.qp depends on starcounter databasedata
    /// rather than that we control the state from the starcounter databasedata - so we provide a stub
    /// to satisfy the Level2 API.
    /// </summary>
    class ThreadDataStub : Starcounter.QueryProcessor.IThreadData
    {
        /// <summary>
        /// The ambient context if there is one, otherwise the database context of
        /// Transaction.Current.
        /// </summary>
        public static Context CurrentContext => AmbientContext.Current ?? Transaction.Current.DatabaseContext;
        /// <summary>
        /// Fails if there is neither an ambient context nor a current transaction.
        /// </summary>
        public ulong ContextHandle => CurrentContext.Handle;
        public MetalayerContext Context => new MetalayerContext() { kernel_context_handle = ContextHandle };

        public int inTransactionScope_ => Transaction.Current != null ? 1 : 0;

        public ulong ObjectVerify => Transaction.CurrentContextHandle;

        /// <summary>
        /// Returns 4035 when the handle does not match the current transaction's context, and 0
        /// when it does.
        /// </summary>
        public uint CheckAndAttachKernelContext(ulong verify)
        {
            if (verify != ObjectVerify)
                return 4035;
            return 0;
        }
    }
}
