/*
 * Implements IMetalayer by calling native ScDbMetalayer and ScCoreDb functions. Every call builds
 * its context from the transaction handle at the moment of the call, so each one needs a
 * transaction attached through the accessor. Native results go through StaticMetalayer.Check or
 * Error.Check before any out value is returned. A table's set specifier is found by turning the
 * raw view into its oid and reference, asking native code for the matching set-specifier row id,
 * and loading that row through the database context.
 */
using Starcounter.BluestarFFI;
using Starcounter.BluestarFFI.ScCore;
using Starcounter.Database;
using Starcounter.Database.Data;
using Starcounter.Internal.Metadata;
using Starcounter.Metadata;

namespace Starcounter.Tooling {
    internal class Metalayer : IMetalayer {
        public Metalayer(ITransactionHandleAccessor transactionHandleAccessor) {
            TransactionHandleAccessor = transactionHandleAccessor;
        }

        private ITransactionHandleAccessor TransactionHandleAccessor { get; }

        /// <summary>
        /// Built anew on each access, so each native call uses whichever transaction is current at
        /// that point rather than one captured at construction.
        /// </summary>
        public MetalayerContext Context
            => new MetalayerContext(TransactionHandleAccessor.TransactionHandle);

        public SetSpecifier GetSetSpecifierForTable(IDatabaseContext dbContext, RawView table) {
            // The cast requires the RawView to also be an IDbProxy; otherwise it throws
            // InvalidCastException.
            var tableDbProxy = (IDbProxy)table;
            return GetSetSpecifierForTable(dbContext, tableDbProxy.GetOid(), tableDbProxy.DbGetReference());
        }

        public ulong GetPropertyHandle(string tableName, string columnName) {
            StaticMetalayer.Check(ScDbMetalayer.star_crud_GetPropertyHandle(Context, tableName, columnName, out var propertyHandle));
            return propertyHandle;
        }

        public ulong? GetReferenceValue(ulong dbId, ulong dbRef, ulong crudHandle) {
            // A reference column that holds no reference gives null here instead of an id.
            if (Error.CheckNull(ScDbMetalayer.star_crud_ReadRefId(Context, crudHandle, dbId, dbRef, out var referencedId))) {
                return null;
            }
            return referencedId;
        }

        public ulong GetCreateHandle(string typeName) {
            StaticMetalayer.Check(ScDbMetalayer.star_crud_GetCreateHandle(Context, typeName, out var handle));
            return handle;
        }

        public ushort GetTableTypeId(string fullTypeName) {
            StaticMetalayer.Check(ScDbMetalayer.star_crud_GetTypeId(Context, fullTypeName, out var typeId));
            return (ushort)typeId;
        }

        public ushort GetObjectTypeId(ulong oid, ulong dbReference) {
            StaticMetalayer.Check(ScDbMetalayer.star_crud_GetObjectTypeId(Context, oid, dbReference, out var typeId));
            return (ushort)typeId;
        }

        /// <summary>
        /// Makes the same native call as GetTableTypeId and returns the same narrowed id.
        /// </summary>
        public ushort GetTypeId(string fullTypeName) {
            StaticMetalayer.Check(ScDbMetalayer.star_crud_GetTypeId(Context, fullTypeName, out var typeId));
            return (ushort)typeId;
        }

        public string GetSetSpecifierTypeIdForRow(IDbProxy row) {
            // Works with the raw transaction handle instead of a MetalayerContext, and copies the
            // native string pointer into a managed string.
            Error.Check(ScCoreDb.star_context_get_setspec(TransactionHandleAccessor.TransactionHandle, row.GetOid(), row.DbGetReference(), out var setSpecStr));
            return DbType.BluestarPtrToStringUni(setSpecStr);
        }

        public string GetSetSpecifierTypeIdForRow(ulong oid) {
            // Looks up the row's reference from its oid first, because get_setspec needs both the
            // oid and the reference.
            Error.Check(ScCoreDb.star_context_lookup(TransactionHandleAccessor.TransactionHandle, oid, out var dbRef));
            Error.Check(ScCoreDb.star_context_get_setspec(TransactionHandleAccessor.TransactionHandle, oid, dbRef, out var setSpecStr));
            return DbType.BluestarPtrToStringUni(setSpecStr);
        }

        SetSpecifier GetSetSpecifierForTable(IDatabaseContext dbContext, ulong rawViewDbId, ulong rawViewDbRef) {
            // Only the returned set-specifier id is used; its reference is ignored and the row is
            // loaded by id.
            Error.Check(ScDbMetalayer.star_setspec_ref_by_table_ref(Context, rawViewDbId, rawViewDbRef, out var setSpecDbId, out var setSpecDbRef));
            return dbContext.Get<SetSpecifier>(setSpecDbId);
        }

        public ulong GetDeleteHandle(string typeName) {
            StaticMetalayer.Check(ScDbMetalayer.star_crud_GetDeleteHandle(Context, typeName, out var handle));
            return handle;
        }

        public void UpdateReferenceColumnsTypes() {
            StaticMetalayer.Check(ScDbMetalayer.star_update_reference_columns_types(Context));
        }

        public void CreateTableByName(string name, string baseTableName, StarColumnDefinitionNames[] columnDefinitions, out ushort layoutId) {
            StaticMetalayer.Check(ScDbMetalayer.star_create_table_by_names(Context, name, baseTableName, columnDefinitions, out layoutId));
        }

        public void CreateIndexesByName(string indexName, string tableName, StarIndexedColumn[] columns, int unique) {
            // The int flag becomes a bool: 1 gives a unique index, and any other value, such as 0
            // or 2, gives a non-unique one.
            StaticMetalayer.Check(ScDbMetalayer.star_create_index_by_names(Context, indexName, tableName, columns, unique == 1));
        }
    }
}
