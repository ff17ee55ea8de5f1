using Starcounter.Database;
using Starcounter.Metadata;
using System;

namespace Starcounter.Internal.Metadata {
    [Database]
    public abstract class SetSpecifier : MotherOfAllLayouts {
        // Example: "Simplified.Ring1.Offer".
        public abstract String TypeId { get; set; }

        /// <summary>
        /// Resolved table for the type named by TypeId.
        /// </summary>
        public abstract RawView Type { get; set; }

        // Example: 3. This may be modified afterwards if the set is "with no
        // duplicates".

        public abstract UInt64 NumberOfChildren { get; set; }
    }
}
