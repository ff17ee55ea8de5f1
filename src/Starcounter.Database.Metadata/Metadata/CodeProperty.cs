/*
 * Property metadata with an added 64-bit Polymorphic value, stored as a database class.
 */
using System;
using Starcounter.Database;

namespace Starcounter.Metadata {
    [Database]
    public abstract class CodeProperty : Property {
        public abstract UInt64 Polymorphic { get; set; }
    }
}
