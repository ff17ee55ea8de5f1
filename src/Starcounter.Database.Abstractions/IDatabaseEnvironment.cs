namespace Starcounter.Database
{
	/// <summary>
    /// Information about the database environment.
    /// </summary>
    /// <remarks>
    /// Database environment information typically are shared by many database contexts.
    /// </remarks>
    public interface IDatabaseEnvironment {
        /// <summary>
        /// Directory where data files for database are placed.
        /// </summary>
        string DataDirectory { get; }

        /// <summary>
        /// Number of database contexts.
        /// </summary>
        uint ContextCount { get; }

        /// <summary>
        /// Collation used for database.
        /// </summary>
        string Collation { get; }

	    /// <summary>
	    /// Lowest assigned object id for database.
	    /// </summary>
	    ulong FirstObjectId { get; }

	    /// <summary>
	    /// Highest assigned object id for database.
	    /// </summary>
	    ulong LastObjectId { get; }
    }
}
