namespace Starcounter.Database {
    /// <summary>
    /// Transaction flags for execute methods.
    /// </summary>
    /// <remarks>
    /// Not to be confused with transaction options.
    /// </remarks>
    public enum TransactionFlags : uint {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

		/// <summary>
		/// Transaction is long running.
		/// </summary>
		/// <remarks>
		/// Long running transactions are useful for read only and scenarios
		/// where removing the transaction conflict detection overhead is important.
		/// </remarks>
		LongRunning = 1 << 2,

		/// <summary>
		/// Read only.
		/// </summary>
		/// <remarks>
		/// Using read only transactions removes all the overhead managing
		/// transactions and are useful for handing large numbers of parallel
		/// read operations.
		/// </remarks>
		ReadOnly = 1 << 3,

		/// <summary>
		/// Implicit.
		/// </summary>
		/// <remarks>
		/// Use implicit transaction, i.e. run in implicit transaction scope.
		/// </remarks>
		Implicit = ReadOnly | (1 << 4),

		/// <summary>
		/// Manual commit of transaction.
		/// </summary>
		/// <remarks>
		/// The transaction is not committed automatically at the end
		/// of the transaction method evaluation.
		/// </remarks>
		ManualCommit = 1 << 16,

		/// <summary>
		/// Transaction commit should not flush pages to disc.
		/// </summary>
		/// <remarks>
		/// This enables a much faster commit process, especially with
		/// many updates or new objects in the transaction. It is primarily useful
		/// for batch-process where series of small transactions with database entities
		/// are performed, where you would only do a flush to disc at the end of the entire
		/// batch operation. If the program exits or crashes within this batch
		/// one would need to restart the batch. A partial batch with NoFlush can only be 
		/// trusted to be fully commited if all operations succeeded and at the same time
		/// a database flush-to-disk was completed.
		/// </remarks>
		NoFlush = 1 << 17,

		/// <summary>
		/// Commit returns without waiting for the commit to finish.
		/// </summary>
		NoWait = 1 << 18
	} // end of enum TransactionFlags
} // end of namespace Starcounter.Database
