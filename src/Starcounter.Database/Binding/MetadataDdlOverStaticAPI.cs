/*
 * Implements the metadata DDL by forwarding each call to StaticMetalayer or to the ScDbMetalayer
 * native functions. The table, index and reference-type calls build a MetalayerContext from
 * Transaction.CurrentContextHandle at call time, so they act on whichever context is current, and
 * each native status is passed through StaticMetalayer.Check.
 */
using Starcounter.BluestarFFI;
using Starcounter.Database.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Starcounter.Database.Binding
{
    internal class MetadataDdlOverStaticAPI : IMetadataDdl
    {
        public bool IsMetadataType(Type type)
        {
            return StaticMetalayer.IsMetalayerType(type);
        }

        public bool IsMetadataType(string typeName)
        {
            return StaticMetalayer.IsMetalayerType(typeName);
        }

        public ushort GetTypeId(Type type)
        {
            return StaticMetalayer.GetTypeId(type);
        }

        public void CreateIndex(string indexName, string definingType, IEnumerable<StarIndexedColumn> columns, bool unique)
        {
            // Column lists are terminator-ended: the last entry must have a null column_name, so
            // an index needs at least one real column plus the terminator; e.g. indexing on Name
            // needs [Name, null].
            StarIndexedColumn[] colArray = columns.ToArray();
            if (colArray.Length < 2)
                throw new ArgumentOutOfRangeException(nameof(columns), "There at least have to be 2 column items defined; one is the terminator");
            if (colArray.Last().column_name != null)
                throw new ArgumentException("The last column is the terminator; its name must be NULL", nameof(columns));

            StaticMetalayer.Check(ScDbMetalayer.star_create_index_by_names(GetContextFromTransaction(), indexName, definingType, colArray, unique));
        }

        public ushort CreateTable(string name, string baseName, IEnumerable<StarColumnDefinitionNames> columns)
        {
            StarColumnDefinitionNames[] colArray = columns.ToArray();
            // Unlike an index, a table may list no columns of its own: a lone terminator with a
            // null name is the minimum accepted.
            if (colArray.Length < 1)
                throw new ArgumentOutOfRangeException(nameof(columns), "There at least have to be 1 column item defined; the last is the terminator");
            if (colArray.Last().name != null)
                throw new ArgumentException("The last column is the terminator; its name must be NULL", nameof(columns));

            ushort id;
            // The native call reports the new table's id through the out parameter, which is then
            // returned to the caller.
            StaticMetalayer.Check(ScDbMetalayer.star_create_table_by_names(GetContextFromTransaction(), name, baseName, columns.ToArray(), out id));
            return id;
        }

        public void UpdateReferenceColumnTypes()
        {
            StaticMetalayer.Check(ScDbMetalayer.star_update_reference_columns_types(GetContextFromTransaction()));
        }

        private static MetalayerContext GetContextFromTransaction()
        {
            return new MetalayerContext(Transaction.CurrentContextHandle);
        }
    }
}
