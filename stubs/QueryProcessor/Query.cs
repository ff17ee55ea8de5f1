// Stand-in for the query processor: results, rows and the query caches.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Starcounter.Binding;
using Starcounter.Query.Execution;
using Starcounter.QueryProcessor;
using Starcounter.QueryProcessor.Interfaces;

namespace Starcounter.QueryProcessor.Interfaces
{
    public interface IObjectViewInternal
    {
        ITypeBinding TypeBinding { get; }
        ulong Identity { get; }
        bool AssertEquals(IObjectViewInternal other);
        BinaryImpl? GetBinary(int index);
        bool? GetBoolean(int index);
        byte? GetByte(int index);
        DateTime? GetDateTime(int index);
        decimal? GetDecimal(int index);
        double? GetDouble(int index);
        short? GetInt16(int index);
        int? GetInt32(int index);
        long? GetInt64(int index);
        IObjectViewInternal GetObject(int index);
        sbyte? GetSByte(int index);
        float? GetSingle(int index);
        string GetString(int index);
        ushort? GetUInt16(int index);
        uint? GetUInt32(int index);
        ulong? GetUInt64(int index);
    }

    public interface IObjectProxyInternal : IObjectViewInternal
    {
        ulong ThisHandle { get; }
        void Bind(ulong dbRef, ulong oid, TypeBinding typeBinding);
    }

    public interface IObjectSurrogate
    {
        object RealObject { get; }
    }
}

namespace Starcounter.ObjectView
{
    public class ValueFormatter
    {
        public virtual string Format(object value)
        {
            switch (value)
            {
                case null: return "NULL";
                case IObjectViewInternal o: return o.Identity.ToString();
                case IFormattable f: return f.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }
}

namespace Starcounter.Query.Sql
{
    /// <summary>
    /// Parsed statements by query text, until the next schema generation.
    /// </summary>
    public class GlobalQueryCache
    {
        private readonly ConcurrentDictionary<string, SqlStatement> statements = new ConcurrentDictionary<string, SqlStatement>();

        internal SqlStatement GetOrAdd(string query, Func<string, SqlStatement> parse) => statements.GetOrAdd(query, parse);
    }

    public class GlobalQueryCacheHolder
    {
        public GlobalQueryCache Cache { get; private set; } = new GlobalQueryCache();

        public GlobalQueryCache InvalidateCache(ulong generation)
        {
            Cache = new GlobalQueryCache();
            return Cache;
        }
    }

    /// <summary>
    /// A scheduler's cache. The stand-in keeps parsed statements in the global cache only, so a
    /// scheduler has nothing of its own to drop.
    /// </summary>
    public class SqlEnumCache
    {
        public void InvalidateCache(GlobalQueryCache newGlobalCache)
        {
        }
    }
}

namespace Starcounter.Query.Execution
{
    /// <summary>
    /// A result row of several columns.
    /// </summary>
    public class RowImpl
    {
        private readonly string[] names;
        private readonly object[] values;

        internal RowImpl(string[] names, object[] values)
        {
            this.names = names;
            this.values = values;
        }

        public ITypeBinding TypeBinding => null;

        public ulong Identity => 0;

        public object GetValue(int index) => values[index];

        public object GetValue(string name) => values[Array.FindIndex(names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase))];

        private T? Get<T>(int index) where T : struct =>
            values[index] == null ? (T?)null : (T)Convert.ChangeType(values[index], typeof(T));

        public Database.Binary? GetBinary(int index) => (Database.Binary?)values[index];
        public bool? GetBoolean(int index) => Get<bool>(index);
        public byte? GetByte(int index) => Get<byte>(index);
        public DateTime? GetDateTime(int index) => Get<DateTime>(index);
        public decimal? GetDecimal(int index) => Get<decimal>(index);
        public double? GetDouble(int index) => Get<double>(index);
        public short? GetInt16(int index) => Get<short>(index);
        public int? GetInt32(int index) => Get<int>(index);
        public long? GetInt64(int index) => Get<long>(index);
        public object GetObject(int index) => values[index];
        public sbyte? GetSByte(int index) => Get<sbyte>(index);
        public float? GetSingle(int index) => Get<float>(index);
        public string GetString(int index) => (string)values[index];
        public ushort? GetUInt16(int index) => Get<ushort>(index);
        public uint? GetUInt32(int index) => Get<uint>(index);
        public ulong? GetUInt64(int index) => Get<ulong>(index);

        public string GetPropertyStringValue(int index, ObjectView.ValueFormatter formatter, out string displayName)
        {
            displayName = names[index];
            return (formatter ?? new ObjectView.ValueFormatter()).Format(values[index]);
        }
    }
}

namespace Starcounter.Query
{
    /// <summary>
    /// The items of a result: proxies (IObjectProxyInternal) for a projected object, values for
    /// a projected value, RowImpl for several columns.
    /// </summary>
    public class QueryResultRowsImpl<T>
    {
        private readonly Func<IEnumerable<object>> items;

        public IReadOnlyList<KeyValuePair<string, Type>> Columns { get; }

        internal TypeBinding TypeBinding { get; }

        internal DbTypeCode? ProjectionTypeCode { get; }

        internal PropertyBinding PropertyBinding { get; }

        internal QueryResultRowsImpl(Func<IEnumerable<object>> items, IReadOnlyList<KeyValuePair<string, Type>> columns,
            TypeBinding typeBinding, DbTypeCode? projectionTypeCode, PropertyBinding propertyBinding)
        {
            this.items = items;
            Columns = columns;
            TypeBinding = typeBinding;
            ProjectionTypeCode = projectionTypeCode;
            PropertyBinding = propertyBinding;
        }

        public SqlEnumeratorImpl<T> GetEnumerator() => new SqlEnumeratorImpl<T>(this, items);
    }

    public class SqlEnumeratorImpl<T> : IDisposable
    {
        private readonly QueryResultRowsImpl<T> result;
        private readonly Func<IEnumerable<object>> items;
        private IEnumerator<object> current;

        internal SqlEnumeratorImpl(QueryResultRowsImpl<T> result, Func<IEnumerable<object>> items)
        {
            this.result = result;
            this.items = items;
        }

        public ITypeBinding TypeBinding => result.TypeBinding;

        public bool IsBisonParserUsed => false;

        public DbTypeCode? ProjectionTypeCode => result.ProjectionTypeCode;

        public IPropertyBinding PropertyBinding => result.PropertyBinding;

        public object Current => current?.Current;

        public bool MoveNext()
        {
            current ??= items().GetEnumerator();
            return current.MoveNext();
        }

        public void Reset()
        {
            current?.Dispose();
            current = null;
        }

        public void Dispose() => Reset();
    }
}
