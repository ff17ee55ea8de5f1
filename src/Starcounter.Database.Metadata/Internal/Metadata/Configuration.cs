/*
 * Database-stored metadata record pairing a parameter name with a 64-bit integer value.
 */
using Starcounter.Database;

namespace Starcounter.Internal.Metadata
{
    [Database]
    public abstract class Configuration : MetaData
    {
        public abstract string ParameterName { get; set; }
        public abstract long Value { get; set; }
    }
}
