/*
 * Declares the schema and metadata operations on the database: finding type ids, getting create,
 * delete and property handles, reading reference values, resolving set specifiers for tables and
 * rows, and creating tables and indexes by name. Metalayer implements it by passing each call to
 * native metalayer functions that run under the current transaction.
 */
using System.Security;
using Starcounter.BluestarFFI;
using Starcounter.Internal.Metadata;
using Starcounter.Database;
using Starcounter.Metadata;

namespace Starcounter.Tooling {
    public interface IMetalayer {
        MetalayerContext Context { get; }

        ushort GetObjectTypeId(ulong oid, ulong dbReference);
        ushort GetTableTypeId(string fullTypeName);
        ulong? GetReferenceValue(ulong dbId, ulong dbRef, ulong crudHandle);
        ulong GetCreateHandle(string typeName);
        ulong GetDeleteHandle(string typeName);
        void UpdateReferenceColumnsTypes();
        ulong GetPropertyHandle(string tableName, string columnName);
        SetSpecifier GetSetSpecifierForTable(IDatabaseContext dbContext, RawView table);
        string GetSetSpecifierTypeIdForRow(IDbProxy row);
        string GetSetSpecifierTypeIdForRow(ulong oid);
        /// <summary>
        /// In the shown implementation only a value of 1 makes the index unique.
        /// </summary>
        void CreateIndexesByName(string indexName, string tableName, StarIndexedColumn[] columns, int unique);
        ushort GetTypeId(string fullTypeName);
        void CreateTableByName(string name, string baseTableName, StarColumnDefinitionNames[] columnDefinitions, out ushort layoutId);
    }
}
