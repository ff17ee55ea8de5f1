/*
 * Joins an Index to one of its Columns, with a position and an ascending flag; GetIndexView finds
 * rows by Index.
 */
using System;
using Starcounter.Database;
using Starcounter.Internal.Metadata;

namespace Starcounter.Metadata
{
    [Database]
    public abstract class IndexedColumn : MotherOfAllLayouts
    {
        public abstract Index Index { get; set; }
        public abstract Column Column { get; set; }
        public abstract UInt64 Position { get; set; }
        public abstract Boolean Ascending { get; set; }
    }
}
