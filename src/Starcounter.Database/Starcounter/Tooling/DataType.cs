using System;

namespace Starcounter.Tooling {
    /// <summary>
    /// Names of the data types used when reading from and writing to database rows,
    /// columns and parameters. All other data types not specified as being part of
    /// this class should be stored using the Binary data type.
    /// </summary>
    public static class DataType {

        public const string UInt64 = "ulong";

        public const string Decimal = "decimal";

        public const string Double = "double";

        public const string Float = "float";

        public const string Int64 = "long";

        public const string String = "string";

        public const string Binary = "binary";

        /// <summary>
        /// UInt32, Int32, Boolean and DateTime have no storage name of their own and share the
        /// 64-bit name, so a change to UInt64 or Int64 moves them as well.
        /// </summary>
        public static string UInt32 => UInt64;

        public static string Int32 => Int64;

        public static string Boolean => UInt64;

        public static string DateTime => UInt64;

        public const string Reference = "reference";

        /// <summary>
        /// Given a 64-bit integer from the database, this must be cast to a
        /// DateTime .NET type.
        /// </summary>
        /// <param name="value">Value from the database.</param>
        /// <returns>.NET DateTime type.</returns>
        public static DateTime ToDateTime(ulong value) => new DateTime((long)value);

        /// <summary>
        /// Given a .NET DateTime, convert it to an unsigned 64-bit value.
        /// </summary>
        /// <param name="value">DateTime value.</param>
        /// <returns>Value to store in the database.</returns>
        public static ulong FromDateTime(DateTime value) => (ulong)value.Ticks;

        /// <summary>
        /// Storage type codes returned by GetDbType; a renumbering changes the code handed out for
        /// every type that maps to it.
        /// </summary>
        private const byte StringTypeCode = 1;
        private const byte BinaryTypeCode = 2;
        private const byte SignedIntegerTypeCode = 3;
        private const byte UnsignedIntegerTypeCode = 4;
        private const byte DecimalTypeCode = 5;
        private const byte FloatTypeCode = 6;
        private const byte DoubleTypeCode = 7;
        private const byte ObjectTypeCode = 8;

        /// <summary>
        /// Return the DB type based on a CLR type name.
        /// </summary>
        public static byte GetDbType(string clrType)
        {
            // Matching is exact and case-sensitive on short language names, so "Int32" or
            // "System.String" falls through to the object code.
            switch (clrType)
            {
                // Bool, char and DateTime are stored as unsigned integers, which matches the
                // UInt64 alias used for Boolean and DateTime above.
                case "bool":
                case "byte":
                case "char":
                case "DateTime":
                case "uint":
                case UInt64:
                case "ushort": return UnsignedIntegerTypeCode;

                case "sbyte":
                case "short":
                case "int":
                case Int64: return SignedIntegerTypeCode;

                case Float: return FloatTypeCode;
                case Double: return DoubleTypeCode;
                case Decimal: return DecimalTypeCode;
                case String:
                    return StringTypeCode;
                case Binary:
                    return BinaryTypeCode;

                // Any name not listed, including null, is treated as a reference to another
                // object.
                default:
                    return ObjectTypeCode;
            }
        }
    }
}
