/*
 * Runs a SQL string against a Starcounter database and turns the result into rows of objects, with
 * a row of column names first when the result has columns. ExecuteSql first runs the text as a
 * query inside a transaction; when that fails with an error whose message contains the
 * DDL-transaction code, the same text goes to the DDL executor and an empty result is returned.
 * ExecuteDmlSql falls back to the query processor's SlowSql when literals are rejected, then reads
 * every row through GetQueryResultRows, GetQueryResultRow and ConvertColumnValue. The protected
 * virtual steps let a subclass change how headers, rows and values are built.
 */
using System;
using System.Linq;
using System.Dynamic;
using System.Collections;
using System.Collections.Generic;
using Starcounter;
using Starcounter.Database;
using Starcounter.Database.Abstractions;
using Starcounter.Database.Level1QPBridge;
using Starcounter.Binding;
using Starcounter.QueryProcessor.Interfaces;

namespace DotnetStar
{
    internal class SqlExecutor : ISqlExecutor
    {
        /// <summary>
        /// Shared empty sequence, returned for DDL statements and for queries that yield no
        /// enumerator.
        /// </summary>
        static IEnumerable<object[]> emptyResult = Enumerable.Empty<object[]>();

        protected IQueryProcessor qp;
        protected IDdlExecutor ddl;
        protected ITransactor transactor;

        /// <summary>
        /// Throws ArgumentNullException if any of the three dependencies is null.
        /// </summary>
        public SqlExecutor(ITransactor transactor, IDdlExecutor ddlExecutor, IQueryProcessor queryProcessor)
        {
            this.transactor = transactor ?? throw new ArgumentNullException(nameof(transactor));
            this.ddl = ddlExecutor ?? throw new ArgumentNullException(nameof(ddlExecutor));
            this.qp = queryProcessor ?? throw new ArgumentNullException(nameof(queryProcessor));
        }

        public SqlExecutionResult ExecuteSql(string sql)
        {
            try
            {
                // ExecuteDmlSql returns a filled List, so every row is read before the transaction
                // ends.
                return new SqlExecutionResult(transactor.Transact(db => ExecuteDmlSql(db, sql)));
            }
            catch (Exception x) when (x.Message.Contains("ScErrCantExecuteDDLTransactLocked"))
            {
                // Only errors with this message code reach here; the statement then runs outside
                // the transaction, and the result has no header row.
                ddl.Execute(sql);
                return new SqlExecutionResult(emptyResult);
            }
        }

        public IEnumerable<object[]> ExecuteDmlSql(IDatabaseContext db, string sql)
        {
            ISqlResult<dynamic> result;
            SqlEnumerator<dynamic> enumerator;

            try
            {
                result = db.Sql<dynamic>(sql);
                enumerator = (SqlEnumerator<dynamic>)result.GetEnumerator();
            }
            catch (Exception x) when (x.Message.Contains("ScErrUnsupportLiteral (SCERR7029): Literals are not supported in the query."))
            {
                // Retry through the slow query path when the fast path rejects literals; any other
                // exception propagates unchanged.
                result = qp.SlowSql<dynamic>(sql);
                enumerator = (SqlEnumerator<dynamic>)result.GetEnumerator();
            }
        
            // A null enumerator gives an empty result, with no header even if columns exist.
            if (enumerator == null)
                return emptyResult;
            // Disposed on return, also when a result item is rejected while the rows are read.
            using var resultEnumerator = enumerator;
            
            IEnumerable<string> header = GetQueryResultHeader(result.Columns);
            IEnumerable<object[]> rows = GetQueryResultRows(db, enumerator, result.Columns);

            var output = new List<object[]>();

            // The header row is added only when there is at least one column, and its names are
            // stored as objects so it has the same shape as the data rows.
            if (header.Any())
                output.Add(header.OfType<object>().ToArray());
            
            output.AddRange(rows);
            
            return output;
        }
        
        /// <summary>
        /// Maps each property binding of the enumerator's type binding to its index, e.g. three
        /// properties give indexes 0, 1 and 2; returns null when there is no type binding.
        /// </summary>
        protected virtual Dictionary<IPropertyBinding, int> GetPropertyBindings(SqlEnumerator<object> enumerator)
        {
            ITypeBinding t = enumerator.TypeBinding;
            if (t == null) {
                return null;
            }
            
            var result = new Dictionary<IPropertyBinding, int>();
            
            for (int i = 0; i < t.PropertyCount; ++i) {
                IPropertyBinding p = t.GetPropertyBinding(i);
                
                result.Add(p, i);
            }
                        
            return result;
        }

        protected virtual IEnumerable<string> GetQueryResultHeader(IEnumerable<ISqlResultColumn> columns)
        {
            // A null column list gives an empty header rather than an exception.
            if (columns == null)
                return Enumerable.Empty<string>();
            return columns.Select(x => x.Name).ToList();
        }

        protected virtual IEnumerable<object[]> GetQueryResultRows(
            IDatabaseContext db,
            SqlEnumerator<dynamic> enumerator,
            IReadOnlyList<ISqlResultColumn> columns)
        {
            var rows = new List<object[]>();

            while (enumerator.MoveNext())
            {
                // A null item or an internal object proxy aborts the whole query; the caller's
                // using still disposes the enumerator.
                if (enumerator.Current == null || enumerator.Current is IObjectProxyInternal)
                    throw new Exception("Invalid SQL Query Result item.");
                
                object[] row;
                object val = enumerator.Current;
                
                // A result row yields one value per column; any other item is treated as a single
                // scalar and converted with the first column.
                if (val is ISqlResultRow sqlRow)
                {
                    row = GetQueryResultRow(db, sqlRow, columns);
                }
                else
                {
                    var v = ConvertColumnValue(db, columns.First(), val);
                    row = new object[] { v };
                }

                rows.Add(row);
            }

            return rows;
        }

        protected virtual dynamic[] GetQueryResultRow(IDatabaseContext db, ISqlResultRow obj, IReadOnlyList<ISqlResultColumn> columns)
        {
            var result = new List<dynamic>();

            // Values are read by position, so for columns Name and Id the row is [value 0, value
            // 1], each passed through ConvertColumnValue.
            for (int i = 0; i < columns.Count; ++i)
            {
                ISqlResultColumn c = columns[i];
                var v = obj.GetValue(i);                                
                v = ConvertColumnValue(db, c, v);
                result.Add(v);
            }

            return result.ToArray();
        }

        protected virtual dynamic ConvertColumnValue(IDatabaseContext db, ISqlResultColumn column, object value)
        {
            // Database object proxies are replaced by their object id; every other value is
            // returned unchanged.
            if (value is IDbProxy p)
                value = db.GetOid(p);
            return value;
        }
    }
}
