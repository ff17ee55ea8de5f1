/*
 * Root database class of the metadata hierarchy, declaring only the constant ColumnCount of 3.
 */
using Starcounter.Database;

namespace Starcounter.Internal.Metadata {
    [Database]
    public abstract class MotherOfAllLayouts {
        public const int ColumnCount = 3;
    }
}
