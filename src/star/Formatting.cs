/*
 * Base for output format specifications. It holds a sequence of format letters, rejects null and
 * enumerates the letters in the given order, reading the stored sequence on each enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DotnetStar
{
    internal abstract class Formatting : IEnumerable<char>
    {
        private readonly IEnumerable<char> values;

        public Formatting(IEnumerable<char> formatters)
        {
            this.values = formatters ?? throw new ArgumentNullException(nameof(formatters));
        }

        public IEnumerator<char> GetEnumerator()
        {
            return this.values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.values.GetEnumerator();
        }
    }
}
