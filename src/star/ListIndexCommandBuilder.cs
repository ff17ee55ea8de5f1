/*
 * Wires up the index-listing subcommand. The constructor registers a database argument, an
 * optional table argument, three inclusion flags and a format option on the command-line
 * application. ConfigureServices adds the database connection. Build runs after parsing: it turns
 * the parsed values into a ListIndexOptions and a ListIndexFormat, and BuildCommand assembles a
 * ListIndexCliCommand from the console, transactor and metadata proxy in the service provider,
 * writing through an IndexWriter to console output.
 */
using McMaster.Extensions.CommandLineUtils;
using Microsoft.Extensions.DependencyInjection;
using Starcounter.Database;
using Starcounter.Database.Binding;
using System;
using System.Collections.Generic;

namespace DotnetStar
{
    internal class ListIndexCommandBuilder : ICommandBuilder
    {
        private readonly CommandArgument dbArgument;
        private readonly CommandArgument tableName;
        private readonly OptionFlags<ListIndexOptions> inclusionOptions;
        private readonly CommandOption formatting;

        public ListIndexCommandBuilder(CommandLineApplication indexCommand)
        {
            indexCommand.Description = "List database indexes";
            this.dbArgument = indexCommand.AddDbArgument();
            // This argument is single-valued and may be omitted, in which case TableName stays
            // null.
            this.tableName = indexCommand.Argument("table", "Table whose indexes are to be listed", false);

            // Each callback sets its property to whether that flag was given, so the flags only
            // make sense applied as a group (see Build).
            inclusionOptions = new OptionFlags<ListIndexOptions>(indexCommand)
                .Option("-u|--user", "Include user indexes", (o, t) => t.IncludeUserIndexes = o.HasValue())
                .Option("-s|--system", "Include system indexes", (o, t) => t.IncludeSystemIndexes = o.HasValue())
                .Option("-i|--inherited", "Include base table indexes (when listing indexes of table)", (o, t) => t.IncludeBaseTableIndexes = o.HasValue());

            formatting = indexCommand.FormatOption(
                    (ListIndexFormat.Name, "Name of the index"),
                    (ListIndexFormat.TableName, "Name of the table the index is defined on"),
                    (ListIndexFormat.Uniqueness, "If the index is unique")
                );
        }

        public IServiceCollection ConfigureServices(IServiceCollection services)
        {
            return services.ConfigureDatabaseConnection(dbArgument, true);
        }

        public ICommand Build(IServiceProvider services)
        {
            ListIndexOptions options = new ListIndexOptions { TableName = this.tableName.Value };

            // With no flag, the ListIndexOptions defaults stand: user and inherited indexes on,
            // system indexes off. Once any flag is given, every flag is applied, so `-s` alone
            // turns system on and turns user and inherited off.
            if (this.inclusionOptions.HasAnySet)
            {
                this.inclusionOptions.Apply(options);
            }

            // Without --format, the default columns are used in this order: name, table,
            // uniqueness.
            ListIndexFormat format = this.formatting.HasValue() ? new ListIndexFormat(this.formatting.Values.ToFormattingChars()) : new ListIndexFormat();
            return this.BuildCommand(options, format, services);
        }

        /// <summary>
        /// This method is virtual, so a derived builder can supply a different writer or command
        /// for the same parsed options and format.
        /// </summary>
        protected virtual ICommand BuildCommand(ListIndexOptions options, ListIndexFormat format, IServiceProvider services)
        {
            var indexWriter = new IndexWriter(format, services.GetRequiredService<IConsole>().Out);
            return new ListIndexCliCommand(options, indexWriter, services.GetRequiredService<ITransactor>(), services.GetRequiredService<IMetadataLayerProxy>());
        }
    }
}
