using System;
using Starcounter.Database;

namespace Starcounter.Metadata {
    /// <summary>
    /// Raw view over a range in the raw database, specified with a name and a set of storage columns.
    /// </summary>
    [Database]
    public abstract class RawView : Table {
        /// <summary>
        /// Layout handle of the raw range, the same width as Vacuum.ExpectedLayout.
        /// </summary>
        public abstract UInt16 LayoutHandle {
            get;
            set;
        }
    }
}
