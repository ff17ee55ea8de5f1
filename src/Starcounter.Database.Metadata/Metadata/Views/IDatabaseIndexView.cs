/*
 * Read-only description of an index: its name, the owning table's full name, its uniqueness and
 * its columns.
 */
using System;
using System.Collections.Generic;
using Starcounter.Database;

namespace Starcounter.Metadata.Views {
    internal interface IDatabaseIndexView {
        String Name { get; }
        String TableName { get; }
        Boolean IsUnique { get; }
        IEnumerable<IDatabaseIndexColumnView> Columns { get; }
    }
}
