// Stand-in for the query processor: the type and property bindings through which it reads
// database objects, and the type definitions it resolves names against.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Starcounter.BluestarFFI;
using Starcounter.BluestarFFI.Metalayer;
using Starcounter.BluestarFFI.ScCore;
using Starcounter.Database;
using Starcounter.QueryProcessor;
using Starcounter.QueryProcessor.Interfaces;

namespace Starcounter.Binding
{
    public enum DbTypeCode
    {
        Boolean, Byte, DateTime, Decimal, Double, Int16, Int32, Int64, Object, SByte, Single, String, UInt16, UInt32, UInt64, Binary
    }

    public static class BindingHelper
    {
        public static DbTypeCode ConvertScTypeCodeToDbTypeCode(byte scTypeCode)
        {
            switch (scTypeCode)
            {
                case 1: return DbTypeCode.String;
                case 2: return DbTypeCode.Binary;
                case 3: return DbTypeCode.Int64;
                case 4: return DbTypeCode.UInt64;
                case 5: return DbTypeCode.Decimal;
                case 6: return DbTypeCode.Single;
                case 7: return DbTypeCode.Double;
                case 8: return DbTypeCode.Object;
                case 10: return DbTypeCode.Boolean;
                default: throw new ArgumentOutOfRangeException(nameof(scTypeCode), scTypeCode, "No such primitive type");
            }
        }

        public static byte ConvertDbTypeCodeToScTypeCode(DbTypeCode typeCode)
        {
            switch (typeCode)
            {
                case DbTypeCode.String: return 1;
                case DbTypeCode.Binary: return 2;
                case DbTypeCode.Int64: case DbTypeCode.Int32: case DbTypeCode.Int16: case DbTypeCode.SByte: return 3;
                case DbTypeCode.UInt64: case DbTypeCode.UInt32: case DbTypeCode.UInt16: case DbTypeCode.Byte: case DbTypeCode.DateTime: return 4;
                case DbTypeCode.Decimal: return 5;
                case DbTypeCode.Single: return 6;
                case DbTypeCode.Double: return 7;
                case DbTypeCode.Object: return 8;
                default: return 10;
            }
        }

        internal static Type ClrType(DbTypeCode typeCode)
        {
            switch (typeCode)
            {
                case DbTypeCode.Boolean: return typeof(bool);
                case DbTypeCode.Byte: return typeof(byte);
                case DbTypeCode.DateTime: return typeof(DateTime);
                case DbTypeCode.Decimal: return typeof(decimal);
                case DbTypeCode.Double: return typeof(double);
                case DbTypeCode.Int16: return typeof(short);
                case DbTypeCode.Int32: return typeof(int);
                case DbTypeCode.Int64: return typeof(long);
                case DbTypeCode.SByte: return typeof(sbyte);
                case DbTypeCode.Single: return typeof(float);
                case DbTypeCode.String: return typeof(string);
                case DbTypeCode.UInt16: return typeof(ushort);
                case DbTypeCode.UInt32: return typeof(uint);
                case DbTypeCode.UInt64: return typeof(ulong);
                case DbTypeCode.Binary: return typeof(Binary);
                default: return typeof(object);
            }
        }
    }

    public static class TypeExtensions
    {
        /// <summary>
        /// An enum type, or a nullable one, as its underlying integer type.
        /// </summary>
        public static Type UnwrapEnum(this Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (!underlying.IsEnum)
                return type;
            var integer = Enum.GetUnderlyingType(underlying);
            return underlying == type ? integer : typeof(Nullable<>).MakeGenericType(integer);
        }
    }

    public struct BinaryImpl
    {
        public Binary? Value { get; }

        public BinaryImpl(Binary? value)
        {
            Value = value;
        }
    }

    public class TypeLoader
    {
        private readonly Type type;

        public TypeLoader(Type type)
        {
            this.type = type ?? throw new ArgumentNullException(nameof(type));
        }

        public Type Load() => type;
    }

    public class ColumnDef
    {
        public string Name { get; }
        public byte Type { get; }
        public bool IsNullable { get; }
        public bool IsInherited { get; }

        public ColumnDef(string name, byte type, bool isNullable, bool isInherited)
        {
            Name = name;
            Type = type;
            IsNullable = isNullable;
            IsInherited = isInherited;
        }
    }

    public class PropertyDef
    {
        public string Name { get; }
        public DbTypeCode Type { get; }
        public bool IsNullable { get; }
        public string TargetTypeName { get; }
        public string ColumnName { get; set; }
        public int ColumnIndex { get; set; } = -1;

        public PropertyDef(string name, DbTypeCode type, bool isNullable, string targetTypeName)
        {
            Name = name;
            Type = type;
            IsNullable = isNullable;
            TargetTypeName = targetTypeName;
        }
    }

    public class TableDef
    {
        public string Name { get; }
        public string BaseName { get; }
        public ColumnDef[] ColumnDefs { get; }
        public ushort LayoutId { get; }
        public ushort[] allLayoutIds;

        public TableDef(string name, string baseName, ColumnDef[] columnDefs, ushort layoutId)
        {
            Name = name;
            BaseName = baseName;
            ColumnDefs = columnDefs;
            LayoutId = layoutId;
            allLayoutIds = new[] { layoutId };
        }

        /// <summary>
        /// A table definition from the engine's layout information; names come from tokens.
        /// </summary>
        public static TableDef ConstructTableDef(StarLayoutInfo info, bool inherited)
        {
            var context = StaticDependencies.Current.ThreadData.Context;
            string NameOf(ulong token)
            {
                Check(ScDbMetalayer.star_get_token_name(context, token, out var label));
                return Marshal.PtrToStringUni(label + 4, Marshal.ReadInt32(label));
            }
            string baseName = null;
            if (info.inherited_layout_handle != 0)
            {
                Check(ScCoreDb.stari_context_get_layout_info(context.kernel_context_handle, info.inherited_layout_handle, out var baseInfo));
                baseName = NameOf(baseInfo.token);
            }
            var size = Marshal.SizeOf<StarColumnDefinitionLimited>();
            var columns = Enumerable.Range(0, (int)info.column_count).Select(i =>
            {
                var c = Marshal.PtrToStructure<StarColumnDefinitionLimited>(info.column_definitions + i * size);
                return new ColumnDef(NameOf(c.token), c.type, c.is_nullable != 0, inherited);
            }).ToArray();
            return new TableDef(NameOf(info.token), baseName, columns, info.layout_handle);
        }

        internal static void Check(uint code)
        {
            if (code != 0)
                throw ErrorCodes.ErrorCode.ToException(code, Marshal.PtrToStringUni(ScDbMetalayer.star_metalayer_errbuf(StaticDependencies.Current.ThreadData.Context)));
        }
    }

    public class TypeDef
    {
        public string Name { get; }
        public string BaseName { get; }
        public PropertyDef[] PropertyDefs { get; }
        public TypeLoader TypeLoader { get; }
        public TableDef TableDef { get; }
        public DbTypeCode[] ColumnTypes { get; }
        public bool UseOnlyFullNamespaceSqlName { get; set; }

        public TypeDef(string name, string baseName, PropertyDef[] propertyDefs, TypeLoader typeLoader, TableDef tableDef, DbTypeCode[] columnTypes)
        {
            Name = name;
            BaseName = baseName;
            PropertyDefs = propertyDefs;
            TypeLoader = typeLoader;
            TableDef = tableDef;
            ColumnTypes = columnTypes;
        }

        internal string ShortName => Name.Substring(Name.LastIndexOf('.') + 1);
    }

    public interface ITypeBinding
    {
        string Name { get; }
        int PropertyCount { get; }
        IPropertyBinding GetPropertyBinding(int index);
    }

    public interface IPropertyBinding
    {
        string Name { get; }
        int Index { get; }
        DbTypeCode TypeCode { get; }
        ITypeBinding TypeBinding { get; }
    }

    public abstract class TypeBinding : ITypeBinding
    {
        private PropertyBinding[] properties = new PropertyBinding[0];

        public string Name { get; protected set; }
        public ushort LayoutId { get; protected set; }
        public TypeDef TypeDef { get; protected set; }
        public ushort[] CurrentAndBaseLayoutIds { get; private set; }
        public int PropertyCount => properties.Length;

        protected void SetCurrentAndBaseLayoutIds(ushort[] ids) => CurrentAndBaseLayoutIds = ids;

        protected void SetPropertyBindings(PropertyBinding[] bindings) => properties = bindings;

        public PropertyBinding GetPropertyBinding(int index) => properties[index];

        IPropertyBinding ITypeBinding.GetPropertyBinding(int index) => properties[index];

        public PropertyBinding GetPropertyBinding(string name) =>
            properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        protected abstract IObjectProxyInternal NewUninitializedInst();

        /// <summary>
        /// A proxy over the record, made through the binding's own factory.
        /// </summary>
        internal IObjectProxyInternal CreateProxy(ulong dbRef, ulong oid)
        {
            var proxy = NewUninitializedInst();
            proxy.Bind(dbRef, oid, this);
            return proxy;
        }
    }

    public abstract class PropertyBinding : IPropertyBinding
    {
        public string Name { get; private set; }
        public int Index { get; private set; }
        public int DataIndex { get; private set; }
        public abstract DbTypeCode TypeCode { get; }
        public abstract ITypeBinding TypeBinding { get; }

        public void SetName(string name) => Name = name;
        public void SetIndex(int index) => Index = index;
        public void SetDataIndex(int index) => DataIndex = index;

        protected abstract BinaryImpl DoGetBinary(object obj);
        protected abstract bool? DoGetBoolean(object obj);
        protected abstract byte? DoGetByte(object obj);
        protected abstract DateTime? DoGetDateTime(object obj);
        protected abstract decimal? DoGetDecimal(object obj);
        protected abstract double? DoGetDouble(object obj);
        protected abstract short? DoGetInt16(object obj);
        protected abstract int? DoGetInt32(object obj);
        protected abstract long? DoGetInt64(object obj);
        protected abstract IObjectViewInternal DoGetObject(object obj);
        protected abstract sbyte? DoGetSByte(object obj);
        protected abstract float? DoGetSingle(object obj);
        protected abstract string DoGetString(object obj);
        protected abstract ushort? DoGetUInt16(object obj);
        protected abstract uint? DoGetUInt32(object obj);
        protected abstract ulong? DoGetUInt64(object obj);

        public BinaryImpl? GetBinary(object obj) => DoGetBinary(obj);
        public bool? GetBoolean(object obj) => DoGetBoolean(obj);
        public byte? GetByte(object obj) => DoGetByte(obj);
        public DateTime? GetDateTime(object obj) => DoGetDateTime(obj);
        public decimal? GetDecimal(object obj) => DoGetDecimal(obj);
        public double? GetDouble(object obj) => DoGetDouble(obj);
        public short? GetInt16(object obj) => DoGetInt16(obj);
        public int? GetInt32(object obj) => DoGetInt32(obj);
        public long? GetInt64(object obj) => DoGetInt64(obj);
        public IObjectViewInternal GetObject(object obj) => DoGetObject(obj);
        public sbyte? GetSByte(object obj) => DoGetSByte(obj);
        public float? GetSingle(object obj) => DoGetSingle(obj);
        public string GetString(object obj) => DoGetString(obj);
        public ushort? GetUInt16(object obj) => DoGetUInt16(obj);
        public uint? GetUInt32(object obj) => DoGetUInt32(obj);
        public ulong? GetUInt64(object obj) => DoGetUInt64(obj);

        /// <summary>
        /// The value by the binding's type code: a database object comes back as its proxy,
        /// a binary as <see cref="Binary"/>, null as null.
        /// </summary>
        internal object GetValue(object obj)
        {
            switch (TypeCode)
            {
                case DbTypeCode.Binary: return DoGetBinary(obj).Value;
                case DbTypeCode.Boolean: return DoGetBoolean(obj);
                case DbTypeCode.Byte: return DoGetByte(obj);
                case DbTypeCode.DateTime: return DoGetDateTime(obj);
                case DbTypeCode.Decimal: return DoGetDecimal(obj);
                case DbTypeCode.Double: return DoGetDouble(obj);
                case DbTypeCode.Int16: return DoGetInt16(obj);
                case DbTypeCode.Int32: return DoGetInt32(obj);
                case DbTypeCode.Int64: return DoGetInt64(obj);
                case DbTypeCode.Object: return DoGetObject(obj);
                case DbTypeCode.SByte: return DoGetSByte(obj);
                case DbTypeCode.Single: return DoGetSingle(obj);
                case DbTypeCode.String: return DoGetString(obj);
                case DbTypeCode.UInt16: return DoGetUInt16(obj);
                case DbTypeCode.UInt32: return DoGetUInt32(obj);
                default: return DoGetUInt64(obj);
            }
        }
    }

    public static class Bindings
    {
        private static readonly ConcurrentDictionary<int, TypeBinding> byLayout = new ConcurrentDictionary<int, TypeBinding>();
        private static readonly ConcurrentDictionary<string, TypeBinding> byName = new ConcurrentDictionary<string, TypeBinding>();

        public static void RegisterTypeDefs(TypeDef[] typeDefs)
        {
            foreach (var typeDef in typeDefs)
            {
                var binding = StaticBindingBuilder.Current.CreateTypeBinding(typeDef, typeDef.TableDef.allLayoutIds ?? new[] { typeDef.TableDef.LayoutId });
                foreach (var layout in typeDef.TableDef.allLayoutIds ?? new[] { typeDef.TableDef.LayoutId })
                    byLayout[layout] = binding;
                byName[typeDef.Name] = binding;
            }
        }

        public static TypeBinding GetTypeBinding(int layoutId) => byLayout.TryGetValue(layoutId, out var b) ? b : null;

        public static TypeBinding GetTypeBinding(string name) => name != null && byName.TryGetValue(name, out var b) ? b : null;
    }
}
