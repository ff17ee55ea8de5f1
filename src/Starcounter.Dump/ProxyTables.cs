/*
 * Adapts the engine's schema and data to the dump. ProxyTableFactory turns a type view into a
 * ProxyTable of ProxyColumns, marking any property with a referenced type as a reference column.
 * CrudHelper is built per table with the columns of the table and its bases. It reads and writes
 * one object's values by column name, caches property handles from the metalayer, and picks the
 * native CRUD call from the column's data type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Starcounter.Database;
using Starcounter.Metadata;
using Starcounter.Metadata.Views;
using Starcounter.Tooling;
using DataType = Starcounter.Tooling.DataType;
using Crud = Starcounter.Database.Data.DbCrud;

namespace Starcounter.Dump
{
    /// <summary>
    /// A column as the dump stores it: the name of its primitive type (string, binary, long,
    /// ulong, decimal, float, double, bool) or "reference", with the referenced table.
    /// </summary>
    internal class ProxyColumn : IProxyColumn
    {
        public string Name { get; }
        public string DataTypeName { get; }
        public string ReferenceTypeName { get; }
        public bool Nullable { get; }

        public ProxyColumn(string name, string dataTypeName, string referenceTypeName, bool nullable)
        {
            Name = name;
            DataTypeName = dataTypeName;
            ReferenceTypeName = referenceTypeName;
            Nullable = nullable;
        }
    }

    /// <summary>
    /// A user table with the columns it declares itself.
    /// </summary>
    internal class ProxyTable : IProxyTable
    {
        public string Name { get; }
        public string BaseName { get; }
        public IEnumerable<IProxyColumn> Columns { get; }

        public ProxyTable(string name, string baseName, IEnumerable<IProxyColumn> columns)
        {
            Name = name;
            BaseName = baseName;
            // The columns are copied once, so a lazy query or lookup group passed in is not run
            // again on each enumeration.
            Columns = columns.ToList();
        }
    }

    internal class ProxyTableFactory : IProxyTableFactory<ProxyTable>
    {
        private readonly IMetalayer metalayer;

        public ProxyTableFactory(IMetalayer metalayer)
        {
            this.metalayer = metalayer ?? throw new ArgumentNullException(nameof(metalayer));
        }

        public ProxyTable CreateProxyTable(IDatabaseContext dbContext, string tableName) =>
            FromView(dbContext.GetTypeView(tableName));

        /// <summary>
        /// The type id is mapped to a table name through the context's id table, and the table is
        /// then built as by name.
        /// </summary>
        public ProxyTable CreateProxyTable(IDatabaseContext dbContext, ushort tableTypeId) =>
            CreateProxyTable(dbContext, dbContext.GetTypesByTypeId()[tableTypeId]);

        public ProxyTable CreateProxyTable(IDatabaseContext dbContext, RawView rawView) =>
            FromView(dbContext.GetTypeView(rawView));

        /// <summary>
        /// A property with a referenced type becomes a reference column whatever its own DataType,
        /// so readers and writers switch on a single name.
        /// </summary>
        private static ProxyTable FromView(IDatabaseTypeView view) =>
            new ProxyTable(view.Name, view.BaseName, view.Properties.Select(p => new ProxyColumn(
                p.Name, p.ReferenceTypeName != null ? DataType.Reference : p.DataType, p.ReferenceTypeName, p.IsNullable)));
    }

    /// <summary>
    /// Reads and writes the columns of one table by name, through the metalayer's property
    /// handles. Values are the dump's: long, ulong, bool, decimal, float, double, string,
    /// byte[] and, for references, the object id.
    /// </summary>
    internal class CrudHelper : ICrudHelper
    {
        private readonly IMetalayer metalayer;
        private readonly Dictionary<string, IProxyColumn> columns;
        /// <summary>
        /// Property handles by column name, filled on first use and shared by reads and writes.
        /// </summary>
        private readonly Dictionary<string, ulong> handles = new Dictionary<string, ulong>();

        public string TableName { get; }

        public CrudHelper(IMetalayer metalayer, string tableName, IEnumerable<IProxyColumn> tableColumns)
        {
            this.metalayer = metalayer ?? throw new ArgumentNullException(nameof(metalayer));
            TableName = tableName ?? throw new ArgumentNullException(nameof(tableName));
            columns = tableColumns.ToDictionary(c => c.Name);
        }

        /// <summary>
        /// Only membership in the given columns is checked; with the AllColumns list from Program,
        /// this includes inherited columns.
        /// </summary>
        public bool HasGetter(string columnName) => columns.ContainsKey(columnName);

        public bool HasSetter(string columnName) => columns.ContainsKey(columnName);

        /// <summary>
        /// The handle comes from the metalayer once per column of this table and is then served
        /// from the cache.
        /// </summary>
        public ulong GetGetter(string columnName)
        {
            if (!handles.TryGetValue(columnName, out var handle))
                handles[columnName] = handle = metalayer.GetPropertyHandle(TableName, columnName);
            return handle;
        }

        public ulong GetSetter(string columnName) => GetGetter(columnName);

        public object GetValue(ulong dbId, ulong dbRef, string columnName)
        {
            var h = GetGetter(columnName);
            switch (columns[columnName].DataTypeName)
            {
                case DataType.String: return Crud.GetString(dbId, dbRef, h);
                // The binary is copied into a byte array, which SQLite stores as a blob; a null
                // binary stays null.
                case DataType.Binary: return Crud.GetBinary(dbId, dbRef, h)?.ToArray();
                case DataType.Int64: return Crud.GetNullableLong(dbId, dbRef, h);
                case DataType.UInt64: return Crud.GetNullableULong(dbId, dbRef, h);
                case DataType.Decimal: return Crud.GetNullableDecimal(dbId, dbRef, h);
                case DataType.Float: return Crud.GetNullableFloat(dbId, dbRef, h);
                case DataType.Double: return Crud.GetNullableDouble(dbId, dbRef, h);
                case DataType.Reference: return metalayer.GetReferenceValue(dbId, dbRef, h);
                default: return Crud.GetNullableBool(dbId, dbRef, h);
            }
        }

        public void SetValue(ulong dbId, ulong dbRef, string columnName, object value)
        {
            var h = GetSetter(columnName);
            // Null, which comes from SQL NULL in the dump, resets the column to its default
            // through the native layer instead of going through a typed setter.
            if (value == null)
            {
                BluestarFFI.DbCrud.SetDefault(dbId, dbRef, h);
                return;
            }
            // The Convert calls accept what SQLite hands back: for example a bool stored as 1L, a
            // decimal stored as an invariant string, or a float read back as a double.
            switch (columns[columnName].DataTypeName)
            {
                case DataType.String: Crud.SetString(dbId, dbRef, h, (string)value); break;
                case DataType.Binary: Crud.SetBinary(dbId, dbRef, h, new Binary((byte[])value)); break;
                case DataType.Int64: Crud.SetLong(dbId, dbRef, h, Convert.ToInt64(value)); break;
                // The unchecked cast restores the bits that ToSqlite stored, so -1 comes back as
                // 18446744073709551615.
                case DataType.UInt64: Crud.SetULong(dbId, dbRef, h, unchecked((ulong)Convert.ToInt64(value))); break;
                case DataType.Decimal: Crud.SetDecimal(dbId, dbRef, h, Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture)); break;
                case DataType.Float: Crud.SetFloat(dbId, dbRef, h, Convert.ToSingle(value)); break;
                case DataType.Double: Crud.SetDouble(dbId, dbRef, h, Convert.ToDouble(value)); break;
                case DataType.Reference:
                    var oid = Convert.ToUInt64(value);
                    // The target object's reference is looked up by oid, so the target row must
                    // already exist; Reload creates every row before any value is set.
                    BluestarFFI.DbCrud.SetKernelRef(dbId, dbRef, h, oid, Database.Data.DbImpl.Statics.LookupReference(oid));
                    break;
                // ToSqlite stores a bool as 1 or 0, and any nonzero value reads back as true.
                default: Crud.SetBool(dbId, dbRef, h, Convert.ToInt64(value) != 0); break;
            }
        }
    }
}
