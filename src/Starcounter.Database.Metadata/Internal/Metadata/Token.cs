/*
 * Database record associating a 64-bit name token with an invariant name string.
 */
using System;
using Starcounter.Database;

namespace Starcounter.Internal.Metadata {
    [Database]
    public abstract class Token : MotherOfAllLayouts {
        public abstract UInt64 NameToken { get; set; }

        public abstract String InvariantName { get; set; }

    }
}
