/*
 * Raw column that also records a data type name, which the type view reports as ReferenceTypeName.
 */
using Starcounter.Database;

namespace Starcounter.Internal.Metadata
{
    [Database]
    public abstract class ReferenceRawColumn : RawColumn
    {
        public abstract string DataTypeName { get; set; }
    }
}
