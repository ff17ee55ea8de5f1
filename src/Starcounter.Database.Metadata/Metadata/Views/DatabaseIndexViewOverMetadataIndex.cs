/*
 * Read-only IDatabaseIndexView wrapping an Index record and the IndexedColumn rows that
 * GetIndexView queries for it. Every property reads through to the stored metadata on each access,
 * so the view caches nothing beyond the two references it receives.
 */
using Starcounter.Internal.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Starcounter.Metadata.Views {

    // Views are read-only!

    internal class DatabaseIndexViewOverMetadataIndex : IDatabaseIndexView {

        readonly Index index;
        /// <summary>
        /// Kept as given, so each enumeration of Columns enumerates this sequence again.
        /// </summary>
        readonly IEnumerable<IndexedColumn> columns;

        public DatabaseIndexViewOverMetadataIndex(Index databaseIndex, IEnumerable<IndexedColumn> indexColumns) {
            index = databaseIndex ?? throw new ArgumentNullException(nameof(databaseIndex));
            columns = indexColumns ?? throw new ArgumentNullException(nameof(indexColumns));
        }

        public String Name {
            get {
                return index.Name;
            }
        }

        public String TableName {
            get {
                return index.Table.FullName;
            }
        }

        public Boolean IsUnique {
            get {
                // Index.Unique is an integer flag: 0 gives false, and any other value, such as 1,
                // gives true.
                return index.Unique != 0;
            }
        }

        public IEnumerable<IDatabaseIndexColumnView> Columns {
            get {
                // Wraps each IndexedColumn as it is enumerated; order follows the supplied
                // sequence, since Position is not used for sorting.
                return from c in columns select new ColumnView(c);
            }
        }

        /// <summary>
        /// Exposes only the name of the indexed column, read through the IndexedColumn's Column
        /// reference.
        /// </summary>
        class ColumnView : IDatabaseIndexColumnView {
            readonly IndexedColumn column;

            public ColumnView(IndexedColumn c) {
                column = c ?? throw new ArgumentNullException(nameof(c));
            }

            public String ColumnName {
                get {
                    return column.Column.Name;
                }
            }
        }
    }
}
