/*
 * Empty database class that places metadata records such as Configuration and TypeIdsMeta under
 * MotherOfAllLayouts.
 */
using Starcounter.Database;
using Starcounter.Metadata;

namespace Starcounter.Internal.Metadata {
    [Database]
    public abstract class MetaData : MotherOfAllLayouts {
    }
}
