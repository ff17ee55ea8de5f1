/*
 * Read-only description of one column: its name, data type name, primitive code, reference type
 * name and nullability.
 */
using System;
using Starcounter.Database;

namespace Starcounter.Metadata.Views {
    internal interface IDatabasePropertyView {
        String Name { get; }
        String DataType { get; }
        Byte? PrimitiveType { get; }
        String ReferenceTypeName { get; }
        Boolean IsNullable { get; }
    }
}
