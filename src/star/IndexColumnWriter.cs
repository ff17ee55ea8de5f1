/*
 * Writes one line per index column. Each column view is paired with its table name and passed to
 * an ObjectFormatter keyed by InfoIndexFormat letters. The format and the letter-to-value map are
 * fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Starcounter.Metadata.Views;

namespace DotnetStar
{
    internal class IndexColumnWriter
    {
        private readonly TextWriter writer;
        private readonly InfoIndexFormat format;
        private readonly ObjectFormatter<(IDatabaseIndexColumnView column, string table)> formatter;

        public IndexColumnWriter(InfoIndexFormat formatting, TextWriter textWriter)
        {
            this.format = formatting ?? throw new ArgumentNullException(nameof(formatting));
            this.writer = textWriter ?? throw new ArgumentNullException(nameof(textWriter));
            // The 'c' letter maps to the column's name and 'b' to the table name given with it.
            var props = new Dictionary<char, Func<(IDatabaseIndexColumnView column, string table), string>>
            {
                { InfoIndexFormat.ColumnName, o => o.column.ColumnName },
                { InfoIndexFormat.TableName, o => o.table }
            };
            this.formatter = new ObjectFormatter<(IDatabaseIndexColumnView, string)>(props);
        }

        public void Write(IDatabaseIndexColumnView column, string tableName)
        {
            string output = this.formatter.Format(this.format, (column, tableName));
            this.writer.WriteLine(output);
        }
    }
}
