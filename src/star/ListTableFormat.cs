/*
 * Defines the table-listing column codes and shows the name, then the base table, when no codes
 * are given.
 */
using System.Collections.Generic;

namespace DotnetStar
{
    internal class ListTableFormat : Formatting
    {
        public const char Name = 't';
        public const char Base = 'b';

        public ListTableFormat() : this(new[] { Name, Base })
        {
        }

        public ListTableFormat(IEnumerable<char> formatters) : base(formatters)
        {
        }
    }
}
