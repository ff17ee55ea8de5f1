/*
 * Format letters for table column output: 'c' for name, 't' for data type, 'n' for nullability,
 * 'i' for inherited and 'b' for declaring table. The default set leaves out the table name.
 */
using System.Collections.Generic;

namespace DotnetStar
{
    internal class InfoTableFormat : Formatting
    {
        public const char ColumnName = 'c';
        public const char ColumnType = 't';
        public const char Nullability = 'n';
        public const char IsInherited = 'i';
        public const char TableName = 'b';

        public InfoTableFormat() : this(Defaults)
        {
        }

        public InfoTableFormat(IEnumerable<char> formatters) : base(formatters)
        {
        }

        /// <summary>
        /// A single static array that is not readonly; every default-constructed format wraps this
        /// same instance.
        /// </summary>
        internal static IEnumerable<char> Defaults = new char[]
        {
            ColumnName,
            ColumnType,
            Nullability,
            IsInherited
        };
    }
}
