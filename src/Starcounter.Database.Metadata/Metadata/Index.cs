/*
 * Metadata record for a database index, holding its name, the RawView it covers, a uniqueness
 * value and an index handle.
 */
using Starcounter.Database;
using Starcounter.Internal.Metadata;
using System;

namespace Starcounter.Metadata {
    [Database]
    public abstract class Index : MotherOfAllLayouts {

        public abstract String Name {
            get;
            set;
        }

        public abstract RawView Table {
            get;
            set;
        }

        /// <summary>
        /// Stored as an integer; the index view treats any nonzero value as unique.
        /// </summary>
        public abstract UInt64 Unique {
            get;
            set;
        }

        public abstract UInt64 IndexHandle {
            get;
            set;
        }
    }
}
