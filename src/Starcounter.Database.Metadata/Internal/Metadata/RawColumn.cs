/*
 * Column metadata extended with a 16-bit column index, stored as a database class.
 */
using System;
using Starcounter.Database;

namespace Starcounter.Internal.Metadata {
    [Database]
    public abstract class RawColumn : Starcounter.Metadata.Column {
        public abstract Int16 ColumnIndex { get; set; }
    }
}
