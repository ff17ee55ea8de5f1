/*
 * Wraps the rows a SQL execution returned, each an array of column values.
 */
using System.Collections.Generic;

namespace DotnetStar
{
    internal class SqlExecutionResult
    {
        public IEnumerable<object[]> Data { get; }

        public SqlExecutionResult(IEnumerable<object[]> data)
        {
            Data = data;
        }
    }
}
