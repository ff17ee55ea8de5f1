/*
 * Read-only description of a database type: its full name, its base type name and its own
 * properties.
 */
using System;
using System.Collections.Generic;
using Starcounter.Database;

namespace Starcounter.Metadata.Views {
    // Views are read-only!

    internal interface IDatabaseTypeView {
        String Name { get; }
        String BaseName { get; }
        IEnumerable<IDatabasePropertyView> Properties { get; }
    }
}
