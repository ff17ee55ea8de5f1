/*
 * Base database class for named data types, extended by primitive types and by tables.
 */
using Starcounter.Database;
using Starcounter.Internal.Metadata;
using System;

namespace Starcounter.Metadata {
    [Database]
    public abstract class DataType : MotherOfAllLayouts {
        public abstract String Name { get; set; }
    }
}
