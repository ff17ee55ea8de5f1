/*
 * Turns an object into one line of text. For each format character, in order, it calls the reader
 * registered under that character and joins the results with single spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotnetStar
{
    internal class ObjectFormatter<TObjectType>
    {
        private readonly IDictionary<char, Func<TObjectType, string>> readers;

        private readonly ObjectStringRenderer renderer = new ObjectStringRenderer();

        public ObjectFormatter(IDictionary<char, Func<TObjectType, string>> valueReaders)
        {
            this.readers = valueReaders ?? throw new ArgumentNullException(nameof(valueReaders));
        }

        public string Format(Formatting format, TObjectType obj)
        {
            // A character with no registered reader throws KeyNotFoundException, and only when
            // Render enumerates the values.
            var values = format.Select(f => readers[f](obj));
            return this.renderer.Render(values);
        }

        private class ObjectStringRenderer
        {
            public string Render(IEnumerable<string> values)
            {
                // A null reader result throws here instead of leaving an empty column.
                return string.Join(" ", values.Select(v => v ?? throw new ArgumentNullException(nameof(values), "One of the values were null")));
            }
        }
    }
}
