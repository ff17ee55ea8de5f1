/*
 * Extends the metadata proxy with schema changes: creating tables (returning a ushort id),
 * creating indexes and updating reference column types.
 */
using Starcounter.BluestarFFI;
using Starcounter.Database.Data;
using System.Collections.Generic;

namespace Starcounter.Database.Binding
{
    internal interface IMetadataDdl : IMetadataLayerProxy
    {
        ushort CreateTable(string name, string baseName, IEnumerable<StarColumnDefinitionNames> columns);
        void CreateIndex(string name, string type, IEnumerable<StarIndexedColumn> columns, bool unique);
        void UpdateReferenceColumnTypes();
    }
}
