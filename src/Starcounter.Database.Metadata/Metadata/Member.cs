/*
 * Base for columns and properties: a named member of a Table with a data type.
 */
using System;
using Starcounter.Database;
using Starcounter.Internal.Metadata;

namespace Starcounter.Metadata {
    [Database]
    public abstract class Member : MotherOfAllLayouts {
        public abstract Table Table { get; set; }

        public abstract String Name { get; set; }

        public abstract DataType DataType { get; set; }

        /// <summary>
        /// The type view drops members with this set, listing only those declared on the table
        /// itself.
        /// </summary>
        public abstract Boolean Inherited { get; set; }
    }
}
