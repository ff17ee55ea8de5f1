/*
 * Declares the info table command line: a database directory, a table name, the -u, -s and -i
 * inclusion flags and the -f format option. After parsing, it builds an InfoTableCliCommand from
 * them. ConfigureServices registers the database connection from the db argument. Build reads the
 * parsed values and resolves the console, transactor and metadata-layer proxy from the provider,
 * so parsing and service setup must both happen first.
 */
using System;
using McMaster.Extensions.CommandLineUtils;
using Microsoft.Extensions.DependencyInjection;
using Starcounter.Database;
using Starcounter.Database.Binding;

namespace DotnetStar
{
    internal class InfoTableCommandBuilder : ICommandBuilder
    {
        private readonly CommandArgument dbArgument;
        private readonly CommandArgument tableName;
        private OptionFlags<InfoTableOptions> inclusionFlags;
        private readonly CommandOption formatting;

        public InfoTableCommandBuilder(CommandLineApplication infoTable)
        {
            infoTable.Description = "Display information about a database table";
            this.dbArgument = infoTable.AddDbArgument();
            this.tableName = infoTable.Argument(
                "table",
                "The table to display info about",
                multipleValues: false
            ).IsRequired();

            // Each flag's callback sets its option property to whether that flag was given on the
            // command line.
            this.inclusionFlags = new OptionFlags<InfoTableOptions>(infoTable)
                .Option("-u|--user", "Include user columns", (o, t) => { t.IncludeUserColumns = o.HasValue(); })
                .Option("-s|--system", "Include system columns", (o, t) => { t.IncludeSystemColumns = o.HasValue(); })
                .Option("-i|--inherited", "Include inherited columns", (o, t) => { t.IncludeInheritedColumns = o.HasValue(); });

            formatting = infoTable.FormatOption(new []
            {
                (InfoTableFormat.ColumnName, "Name of column"),
                (InfoTableFormat.ColumnType, "Data type of the column"),
                (InfoTableFormat.Nullability, "If the column support NULL values"),
                (InfoTableFormat.IsInherited, "If the column is inherited"),
                (InfoTableFormat.TableName, "Name of the table that define the column")
            });
        }

        public IServiceCollection ConfigureServices(IServiceCollection services)
        {
            return services.ConfigureDatabaseConnection(this.dbArgument, true);
        }

        public ICommand Build(IServiceProvider services)
        {
            InfoTableOptions options = new InfoTableOptions();
            options.TableName = this.tableName.Value;

            // If none of -u, -s or -i is given, the InfoTableOptions defaults stay: user and
            // inherited columns are shown and system columns are not.
            if (this.inclusionFlags.HasAnySet)
            {
                this.inclusionFlags.Apply(options);
            }

            // Without -f the letters are column name, type, nullability and inherited; the
            // table-name letter 'b' appears only when asked for with -f.
            InfoTableFormat format = formatting.HasValue() 
                ? new InfoTableFormat(formatting.Values.ToFormattingChars())
                : new InfoTableFormat();
            return this.BuildCommand(options, format, services);
        }

        /// <summary>
        /// Being virtual, this can be overridden to supply a different command for the same
        /// options, format and services.
        /// </summary>
        protected virtual ICommand BuildCommand(InfoTableOptions options, InfoTableFormat format, IServiceProvider services)
        {
            IConsole console = services.GetRequiredService<IConsole>();
            return new InfoTableCliCommand(
                options,
                new TableColumnWriter(format, console.Out),
                services.GetRequiredService<ITransactor>(),
                services.GetRequiredService<IMetadataLayerProxy>(),
                console
            );
        }
    }
}
