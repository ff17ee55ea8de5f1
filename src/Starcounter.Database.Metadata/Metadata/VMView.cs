/*
 * Table metadata that points to the RawView held as its Mapper.
 */
using Starcounter.Database;

namespace Starcounter.Metadata {
    [Database]
    public abstract class VMView : Table {
        public abstract RawView Mapper { get; set; }
    }
}
