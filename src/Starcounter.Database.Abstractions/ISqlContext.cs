namespace Starcounter.Database {
    /// <summary>
    /// Narrower than IQueryProcessor: it offers only the normalized Sql query, with no SlowSql or
    /// processor name.
    /// </summary>
    public interface ISqlContext {
        /// <summary>
        /// Perform a normalized Sql query.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        /// <remarks>
        /// The overhead of parsing the SQL query string should be minimal.
        /// </remarks>
        ISqlResult<T> Sql<T>(string query, params object[] values);
    }
}
