/*
 * Adapts the query processor to the SQL context contract: each Sql call forwards the query and its
 * parameter values unchanged and returns the processor's result as is.
 */
using System;
using Starcounter.Database.Abstractions;

namespace Starcounter.Database
{
  internal class SqlContextOverQueryProcessor : ISqlContext
  {
    private readonly IQueryProcessor _queryProcessor;

    public SqlContextOverQueryProcessor(IQueryProcessor queryProcessor)
      => _queryProcessor = queryProcessor ?? throw new ArgumentNullException(nameof(queryProcessor));

    /// <inheritdoc cref="ISqlContext.Sql{T}(string, object[])"/>
    public ISqlResult<T> Sql<T>(string query, params object[] values)
    {
      return _queryProcessor.Sql<T>(query, values);
    }
  }
}
