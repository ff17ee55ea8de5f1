using System.Collections;
using System.Collections.Generic;
using Starcounter.Query;

namespace Starcounter.Database.Level1QPBridge
{
    /// <summary>
    /// A null inner result gives a null enumerator, not an empty one.
    /// </summary>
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

        QueryResultRowsImpl<T> impl_;
    }
}
