/*
 * Data type identified by a one-byte primitive code, surfaced as
 * IDatabasePropertyView.PrimitiveType.
 */
using System;
using Starcounter.Database;

namespace Starcounter.Metadata
{
    [Database]
    public abstract class DbPrimitiveType : DataType
    {
        public abstract Byte PrimitiveType { get; set; }
    }
}
