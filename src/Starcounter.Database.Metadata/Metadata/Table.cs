using Starcounter.Database;
using Starcounter.Internal.Metadata;
using System;

namespace Starcounter.Metadata {
    [Database]
    public abstract class Table : DataType {
        /// <summary>
        /// Base table, or null at the root; GetInheritedTables walks this chain upward.
        /// </summary>
        public abstract Table Inherits { get; set; }

        public abstract bool Updatable { get; set; }

        // "FullName" is the concatenated fully qualified name including the schema
        // e.g "MyObjectNoAssembly2.Person"
        public abstract String FullName { get; set; }

        /// <summary>
        /// Paired with UniqueIdentifier below, presumably in reversed form.
        /// </summary>
        public abstract String UniqueIdentifierReversed { get; set; }

        public abstract String UniqueIdentifier { get; set; }
    }
}
