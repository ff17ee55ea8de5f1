/*
 * Writes one output line per index view, formatted by an ObjectFormatter keyed by ListIndexFormat
 * letters for index name, table name and uniqueness.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Starcounter.Metadata.Views;

namespace DotnetStar
{
    internal class IndexWriter
    {
        private readonly TextWriter writer;
        private readonly ListIndexFormat format;
        private readonly ObjectFormatter<IDatabaseIndexView> formatter;

        public IndexWriter(ListIndexFormat formatting, TextWriter textWriter)
        {
            this.format = formatting ?? throw new ArgumentNullException(nameof(formatting));
            this.writer = textWriter ?? throw new ArgumentNullException(nameof(textWriter));
            var props = new Dictionary<char, Func<IDatabaseIndexView, string>>
            {
                { ListIndexFormat.Name, v => v.Name },
                { ListIndexFormat.TableName, v => v.TableName },
                { ListIndexFormat.Uniqueness, v => v.IsUnique ? Boolean.TrueString : Boolean.FalseString }
            };
            this.formatter = new ObjectFormatter<IDatabaseIndexView>(props);
        }

        public void Write(IDatabaseIndexView view)
        {
            string output = this.formatter.Format(this.format, view);
            this.writer.WriteLine(output);
        }
    }
}
