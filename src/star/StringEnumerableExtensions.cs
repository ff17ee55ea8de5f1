/*
 * Flattens strings into one sequence of their letters, dropping digits, punctuation and
 * whitespace; {"a1","b-c"} gives a, b, c.
 */
using System.Collections.Generic;
using System.Linq;

namespace DotnetStar
{
  static class StringEnumerableExtensions
  {
    public static IEnumerable<char> ToFormattingChars(this IEnumerable<string> values)
    {
      return values
        .SelectMany(s => s.ToCharArray())
        .Where(c => char.IsLetter(c));
    }
  }
}
