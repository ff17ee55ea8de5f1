namespace Starcounter.Database.Abstractions {
	/// <summary>
	/// Query processor with support for different query language(s).
	/// </summary>
	public interface IQueryProcessor {
		/// <summary>
		/// Name of the query processor.
		/// </summary>
		string Name { get; }
		/// <summary>
		/// Perform a normalized Sql query.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="query"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		/// <remarks>
		/// The overhead of parsing the SQL query string should be minimal.
		/// </remarks>
		ISqlResult<T> Sql<T>(string query, params object[] args);

		/// <summary>
		/// Perform an unnormalized query.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="query"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		/// <remarks>
		/// The overhead of parsing the SQL query string will not be kept to a minimum.
		/// </remarks>
		ISqlResult<T> SlowSql<T>(string query, params object[] args);

	} // end of interface IQueryProcessor
} // end of namespace Starcounter.Database.Abstractions
