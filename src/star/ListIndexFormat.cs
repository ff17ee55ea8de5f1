/*
 * Defines the single-character column codes for index listings and uses all three, in the order
 * name, table, uniqueness, when no codes are given.
 */
using System.Collections.Generic;

namespace DotnetStar
{
	internal class ListIndexFormat : Formatting
	{
		internal static IEnumerable<char> Defaults => new[] { Name, TableName, Uniqueness };

		public const char Name = 'i';
		public const char TableName = 't';
		public const char Uniqueness = 'u';

		public ListIndexFormat() : this(Defaults)
		{
		}

		public ListIndexFormat(IEnumerable<char> formatters) : base(formatters)
		{
		}
	}
}
