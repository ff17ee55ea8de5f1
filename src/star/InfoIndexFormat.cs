/*
 * Format letters for index column output: 'c' for the column name and 'b' for the table name. The
 * default shows both, in that order.
 */
using System.Collections.Generic;

namespace DotnetStar
{
    internal class InfoIndexFormat : Formatting
    {
        public const char ColumnName = 'c';
        public const char TableName = 'b';

        public InfoIndexFormat() : this(Defaults)
        {
        }

        public InfoIndexFormat(IEnumerable<char> formatters) : base(formatters)
        {
        }

        /// <summary>
        /// Each read returns a new array.
        /// </summary>
        internal static IEnumerable<char> Defaults
        {
            get { return new char[] { ColumnName, TableName }; }
        }
    }
}
