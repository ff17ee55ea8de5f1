/*
 * Treats database proxy objects as equal when their oids match. Any argument that is not a proxy
 * makes Equals return false, even for the same reference, and GetHashCode throws for it.
 */
using Starcounter.Database.Abstractions;
using System;
using System.Collections.Generic;

namespace Starcounter.Database.Data
{
    internal class DatabaseEqualityComparer : IDatabaseEqualityComparer
    {
        bool IEqualityComparer<object>.Equals(object objA, object objB)
        {
            if (!(objA is IDbProxy lhs))
                return false;

            if (!(objB is IDbProxy rhs))
                return false;

            return lhs.GetOid() == rhs.GetOid();
        }

        public int GetHashCode(object obj)
        {
            if (obj is IDbProxy proxy)
                return proxy.GetOid().GetHashCode();

            throw new ArgumentOutOfRangeException(nameof(obj), "The passed object is not a database object");
        }
    }
}
