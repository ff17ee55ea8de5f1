/*
 * Wraps a query result row so it can be read both through typed, index-based getters and as a
 * dynamic object. The typed getters forward to the wrapped RowImpl, while GetObject, GetValue and
 * GetValueByIndex unwrap object surrogates to the real database proxy. GetMetaObject hands the
 * dynamic binder a RowMetaObject, which turns a member read such as row.Name into
 * GetValue("Name"). The implicit conversion lets a RowImpl be used wherever a Row is expected,
 * creating a new wrapper on each conversion.
 */
using System;
using System.Dynamic;
using System.Linq.Expressions;
using Starcounter.Binding;
using Starcounter.Query.Execution;
using Starcounter.QueryProcessor.Interfaces;

namespace Starcounter.Database.Level1QPBridge
{
    /// <summary>
    /// Row
    /// </summary>
    public class Row : IDynamicMetaObjectProvider, ISqlResultRow
    {
        private RowImpl _impl;

        public Row(RowImpl impl)
        {
            this._impl = impl;
        }

        public static implicit operator Row(RowImpl r)
        {
            return new Row(r);
        }

        public ITypeBinding TypeBinding => _impl.TypeBinding;

        public ulong Identity => _impl.Identity;

        public Binary? GetBinary(int index) => _impl.GetBinary(index);

        public bool? GetBoolean(int index) => _impl.GetBoolean(index);

        public byte? GetByte(int index) => _impl.GetByte(index);

        public DateTime? GetDateTime(int index) => _impl.GetDateTime(index);


        public decimal? GetDecimal(int index) => _impl.GetDecimal(index);

        public double? GetDouble(int index) => _impl.GetDouble(index);

        public short? GetInt16(int index) => _impl.GetInt16(index);

        public int? GetInt32(int index) => _impl.GetInt32(index);


        public long? GetInt64(int index) => _impl.GetInt64(index);

        /// <summary>
        /// Null stays null and a surrogate yields its real object cast to IDbProxy; any other
        /// non-null value throws NotSupportedException, whereas GetValue returns such values as
        /// they are.
        /// </summary>
        public IDbProxy GetObject(int index)
        {
            var obj = _impl.GetObject(index);
            if (obj is null) return null;
            if (obj is IObjectSurrogate surrogate) return (IDbProxy)surrogate.RealObject;
            throw new NotSupportedException();
        }

        public sbyte? GetSByte(int index) => _impl.GetSByte(index);

        public float? GetSingle(int index) => _impl.GetSingle(index);

        public string GetString(int index) => _impl.GetString(index);

        public ushort? GetUInt16(int index) => _impl.GetUInt16(index);

        public uint? GetUInt32(int index) => _impl.GetUInt32(index);


        public ulong? GetUInt64(int index) => _impl.GetUInt64(index);

        /// <summary>
        /// Format value of given property index.
        /// </summary>
        public string GetPropertyStringValue(int index, Starcounter.ObjectView.ValueFormatter formatter, out string displayName)
        {
            return _impl.GetPropertyStringValue(index, formatter, out displayName);
        }

        public DynamicMetaObject GetMetaObject(Expression parameter)
        {
            return new RowMetaObject(parameter, this);
        }

        /// <summary>
        /// GetValue is used for dynamic access
        /// </summary>
        public object GetValue(string propertyName)
        {
            return this.UnwrapDynamicObjectSurrogate(_impl.GetValue(propertyName));
        }

        /// <summary>
        /// Explicit interface member, so ISqlResultRow callers reading by position go through the
        /// same surrogate unwrapping as GetValueByIndex.
        /// </summary>
        object ISqlResultRow.GetValue(int index) => GetValueByIndex(index);

        public object GetValueByIndex(int propertyIndex)
        {
            return this.UnwrapDynamicObjectSurrogate(_impl.GetValue(propertyIndex));
        }
        /// <summary>
        /// Virtual so a derived row can change the unwrapping; non-surrogate values pass through,
        /// and a surrogate whose real object is not an IDbProxy throws InvalidCastException from
        /// the cast.
        /// </summary>
        protected virtual object UnwrapDynamicObjectSurrogate(object value)
        {
            var surrogate = value as IObjectSurrogate;

            if (surrogate != null)
            {
                return (IDbProxy)surrogate.RealObject;
            }
            return value;
        }

    }
}
