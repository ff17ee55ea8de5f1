/*
 * Writes one line per table column. It pairs the column view with its declaring table name and
 * inherited flag and passes the three to an ObjectFormatter keyed by InfoTableFormat letters. The
 * format and the letter-to-value map are fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Starcounter.Metadata.Views;

namespace DotnetStar
{
    internal class TableColumnWriter
    {
        private readonly TextWriter writer;
        private readonly InfoTableFormat format;
        private readonly ObjectFormatter<(IDatabasePropertyView column, string table, bool inherited)> formatter;

        public TableColumnWriter(InfoTableFormat formatting, TextWriter textWriter)
        {
            this.format = formatting ?? throw new ArgumentNullException(nameof(formatting));
            this.writer = textWriter ?? throw new ArgumentNullException(nameof(textWriter));
            var props = new Dictionary<char, Func<(IDatabasePropertyView column, string table, bool inherited), string>>
            {
                { InfoTableFormat.ColumnName, o => o.column.Name },
                { InfoTableFormat.ColumnType, o => o.column.DataType },
                { InfoTableFormat.Nullability, o => o.column.IsNullable.ToString() },
                { InfoTableFormat.IsInherited, o => o.inherited.ToString() },
                { InfoTableFormat.TableName, o => o.table}
            };
            this.formatter = new ObjectFormatter<(IDatabasePropertyView, string, bool)>(props);
        }

        /// <summary>
        /// InfoTableCliCommand passes the name of the view the column was read from, and sets
        /// inherited when that view is not the requested table.
        /// </summary>
        public void Write(IDatabasePropertyView column, string declaringTable, bool inherited)
        {
            string output = this.formatter.Format(this.format, (column, declaringTable, inherited));
            this.writer.WriteLine(output);
        }
    }
}
