using System;
using System.Collections.Generic;

namespace Starcounter.Database
{
    /// <summary>
    /// The rows of a query, with the columns it projects.
    /// </summary>
    public interface ISqlResult<T> : IEnumerable<T>
    {
        IReadOnlyList<ISqlResultColumn> Columns { get; }
    }

    public interface ISqlResultColumn
    {
        string Name { get; }

        Type Type { get; }
    }

    /// <summary>
    /// A row of a query that projects several columns.
    /// </summary>
    public interface ISqlResultRow
    {
        object GetValue(int index);
    }
}
