/*
 * Property metadata carrying a reference to a RawColumn.
 */
using Starcounter.Database;
using Starcounter.Internal.Metadata;

namespace Starcounter.Metadata {
    [Database]
    public abstract class MappedProperty : Property {
        public abstract RawColumn Column { get; set; }
    }
}
