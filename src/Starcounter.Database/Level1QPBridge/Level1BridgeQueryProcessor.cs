/*
 * Implements IQueryProcessor by passing each query and its arguments straight to Db.Sql or
 * Db.SlowSql.
 */
using Starcounter.Database.Abstractions;

namespace Starcounter.Database.Level1QPBridge
{
    /// <summary>
    /// Level1 query processor bridge.
    /// </summary>
    public class Level1BridgeQueryProcessor : IQueryProcessor
    {
        public string Name => "Level1Bridge";

        public ISqlResult<T> Sql<T>(string query, params object[] args)
        {
            return Db.Sql<T>(query, args);
        }

        /// <summary>
        /// Untyped form, routed through SlowSql with object as the row type.
        /// </summary>
        public ISqlResult<object> SlowSQL(string query, params object[] values)
        {
            return SlowSql<object>(query, values);
        }

        public ISqlResult<T> SlowSql<T>(string query, params object[] values)
        {
            return Db.SlowSql<T>(query, values);
        }
    }
}
