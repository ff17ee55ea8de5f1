/*
 * Wraps QueryResultRowsImpl as an enumerable SQL result, turning its enumerator into an
 * SqlEnumerator and its key/value column pairs into SqlResultColumn objects. With no impl, both
 * GetEnumerator and Columns return null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Starcounter.Query;

namespace Starcounter.Database.Level1QPBridge
{
    class SqlResult<T> : ISqlResult<T>, IEnumerable<T>, IEnumerable
    {
        public SqlResult(QueryResultRowsImpl<T> impl)
        {
            impl_ = impl;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return impl_ == null ? null : new SqlEnumerator<T>(impl_.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IReadOnlyList<ISqlResultColumn> Columns =>
            impl_?.Columns.Select(c => new SqlResultColumn(c.Key, c.Value)).ToList();

        QueryResultRowsImpl<T> impl_;
    }
}
