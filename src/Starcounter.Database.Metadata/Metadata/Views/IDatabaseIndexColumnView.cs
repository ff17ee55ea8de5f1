/*
 * Read-only view of one column within an index, exposing only its name.
 */
using System;
using Starcounter.Database;

namespace Starcounter.Metadata.Views {
    internal interface IDatabaseIndexColumnView {
        String ColumnName { get; }

    }
}
