/*
 * Read-only IDatabaseTypeView over a RawView and its Column rows, as built by GetTypeView. A flag
 * fixed at construction decides whether system details show: when it is off, a MotherOfAllLayouts
 * base is hidden and columns whose names start with a double underscore are filtered out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Starcounter.Metadata;
using Starcounter.Internal.Metadata;

namespace Starcounter.Metadata.Views {

    // Views are read-only!

    internal class DatabaseTypeViewOverRawView : IDatabaseTypeView {

        readonly RawView raw;
        readonly IEnumerable<Column> columns;
        /// <summary>
        /// Assigned only in the constructor and read by BaseName and Properties.
        /// </summary>
        Boolean systemTraitsEnabled;

        public DatabaseTypeViewOverRawView(RawView rawView, IEnumerable<Column> rawColumns, Boolean withSystemTraits) {
            raw = rawView ?? throw new ArgumentNullException(nameof(rawView));
            columns = rawColumns ?? throw new ArgumentNullException(nameof(rawColumns));
            systemTraitsEnabled = withSystemTraits; 
        }

        public String Name {
            get {
                return raw.FullName;
            }
        }

        public String BaseName {
            get {
                // Null when the RawView inherits from nothing.
                var baseName = raw.Inherits?.FullName;
                // Hide inheritance of the trait 'MotherOfAllLayouts'
                if (!systemTraitsEnabled && baseName == typeof(MotherOfAllLayouts).FullName)
                    baseName = null;
                // Example: with system traits off, a base named
                // Starcounter.Internal.Metadata.MotherOfAllLayouts yields null; any other base
                // name is returned unchanged.
                return baseName;
            }
        }

        public IEnumerable<IDatabasePropertyView> Properties {
            get {
                // Inherited columns are dropped in every case; with traits off, "__id" and an
                // inherited "Name" are both excluded while the table's own "Name" is kept.
                return from c in columns where ((systemTraitsEnabled || !c.IsSystem()) && !c.Inherited) select new ColumnView(c);
            }
        }

        class ColumnView : IDatabasePropertyView {
            readonly Column column;

            public ColumnView(Column c) {
                column = c;
            }

            public String Name {
                get {
                    return column.Name;
                }
            }

            public String DataType {
                get {
                    return column.DataType.Name;
                }
            }

            public String ReferenceTypeName {
                get {
                    // Null unless the column is a ReferenceRawColumn.
                    return (column as ReferenceRawColumn)?.DataTypeName;
                }
            }

            public Boolean IsNullable {
                get {
                    return column.Nullable;
                }
            }

            public Byte? PrimitiveType {
                get {
                    // Null when the column's data type is not a DbPrimitiveType, for example a
                    // table type.
                    return (column.DataType as DbPrimitiveType)?.PrimitiveType;
                }
            }
        }
    }
}
