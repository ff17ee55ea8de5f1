/*
 * Database record holding a single 64-bit Generation value.
 */
using System;
using Starcounter.Database;

namespace Starcounter.Internal.Metadata {
    [Database]
    public abstract class UserSchemaGeneration : MotherOfAllLayouts {
        public abstract UInt64 Generation { get; set; }
    }
}
