/*
 * Writes each table type view as one line to a text writer; the ListTableFormat codes pick which
 * of the name and base name appear.
 */
using Starcounter.Metadata.Views;
using System;
using System.Collections.Generic;
using System.IO;

namespace DotnetStar
{
    internal class TableWriter
    {
        private readonly TextWriter writer;
        private readonly ListTableFormat format;
        private readonly ObjectFormatter<IDatabaseTypeView> formatter;

        public TableWriter(ListTableFormat formatting, TextWriter textWriter)
        {
            format = formatting ?? throw new ArgumentNullException(nameof(formatting));
            writer = textWriter ?? throw new ArgumentNullException(nameof(textWriter));

            var valueReaders = new Dictionary<char, Func<IDatabaseTypeView, string>>
            {
                { ListTableFormat.Name, o => o.Name },
                { ListTableFormat.Base, o => o.BaseName ?? "<none>" }
            };
            this.formatter = new ObjectFormatter<IDatabaseTypeView>(valueReaders);
        }

        public void Write(IDatabaseTypeView view)
        {
            var formatted = formatter.Format(format, view);
            writer.WriteLine(formatted);
        }
    }
}
