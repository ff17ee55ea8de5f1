/*
 * Database record carrying a type id string, an expected 16-bit layout and a 64-bit request kind.
 */
using System;
using Starcounter.Database;

namespace Starcounter.Internal.Metadata {
    [Database]
    public abstract class Vacuum : MotherOfAllLayouts {
        public abstract String TypeId { get; set; }
        public abstract UInt16 ExpectedLayout { get; set; }
        public abstract UInt64 RequestKind { get; set; }
    }
}
