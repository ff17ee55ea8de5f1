using System;
using Dependency = Starcounter.QueryProcessor.Db;

namespace Starcounter.Database.Level1QPBridge {
    public class Db {
        /// <summary>
        /// Replaces each IDbProxy parameter with a proxy the query engine can read. The original
        /// array is returned when there is nothing to replace, and null stays null.
        /// </summary>
        static object[] PrepareQueryParameters(object[] values) {
            if (values == null) {
                return values;
            }

            var needsTransform = false;
            foreach (var val in values) {
                if (val is IDbProxy) {
                    needsTransform = true;
                    break;
                }
            }

            if (!needsTransform) {
                return values;
            }

            // A new array is filled so the caller's array is never changed.
            var prepared = new object[values.Length];

            for (var i = 0; i < values.Length; i++) {
                var dbProxy = values[i] as IDbProxy;
                if (dbProxy != null) {
                    prepared[i] = BindingBuilder.CreateObjectProxyInternal(dbProxy);
                } else {
                    prepared[i] = values[i];
                }
            }

            return prepared;
        }

        /// <summary>
        /// The result is assigned inside the scope, but enumerating it may happen after the scope
        /// has ended.
        /// </summary>
        private static ISqlResult<T> Sql<T>(bool slowSQL, string query, params object[] values) {
            ISqlResult<T> result = null;
            var preparedValues = PrepareQueryParameters(values);

            AmbientContext.Scope(() => {
                result = new SqlResult<T>(Dependency.FullQueryProcess<T>(query, slowSQL, null, preparedValues));
            });

            return result;
        }

        /// <summary>
        /// Executes a SQL query with given parameter values.
        /// Returns an enumerable of generic objects.
        /// </summary>
        /// <exception cref="System.FormatException">On an invalid SQL query.</exception>
        /// <exception cref="System.InvalidCastException">Invalid type for the T generic parameter. Must be derived from Starcounter.Database.()</exception>
        /// <param name="query">The SQL query to execute.</param>
        /// <param name="values">An optional list of values for parameters in the query.</param>
        /// <returns>An <code>IEnumerable&lt;Starcounter.Database.()&gt;</code></returns>
        public static ISqlResult<T> Sql<T>(string query, params object[] values) {
            return Sql<T>(false, query, values);
        }

        /// <summary>
        /// Executes a SQL query with given parameter values.
        /// Returns an enumerable of generic objects.
        /// </summary>
        /// <exception cref="System.FormatException">On an invalid SQL query.</exception>
        /// <exception cref="System.InvalidCastException">Invalid type for the T generic parameter. Must be derived from Starcounter.Database.()</exception>
        /// <param name="query">The SQL query to execute.</param>
        /// <param name="values">An optional list of values for parameters in the query.</param>
        /// <returns>An <code>IEnumerable&lt;Starcounter.Database.()&gt;</code></returns>
        public static ISqlResult<T> SlowSql<T>(string query, params object[] values) {
            return Sql<T>(true, query, values);
        }
    }
}
