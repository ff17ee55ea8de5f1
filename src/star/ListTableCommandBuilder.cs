/*
 * Wires up the table-listing subcommand. The constructor registers a database argument, user and
 * system flags and a format option, and ConfigureServices adds the database connection. Build runs
 * after parsing and derives a ListTableOptions and a ListTableFormat; BuildCommand then assembles
 * a ListTableCliCommand from services in the provider.
 */
using McMaster.Extensions.CommandLineUtils;
using Microsoft.Extensions.DependencyInjection;
using Starcounter.Database;
using Starcounter.Database.Binding;
using System;

namespace DotnetStar
{
    internal class ListTableCommandBuilder : ICommandBuilder
    {
        private readonly CommandArgument dbArgument;

        private readonly OptionFlags<ListTableOptions> optionFlags;
        private readonly CommandOption formatting;

        public ListTableCommandBuilder(CommandLineApplication listTable)
        {
            listTable.Description = "List database tables";
            this.dbArgument = listTable.AddDbArgument();

            optionFlags = new OptionFlags<ListTableOptions>(listTable)
                .Option("-u|--user", "Include user tables",
                    (o, t) => t.IncludeUserTables = o.HasValue())
                .Option("-s|--system", "Include system tables",
                    (o, t) => t.IncludeSystemTables = o.HasValue());

            this.formatting = listTable.FormatOption(
                (ListTableFormat.Name, "Name of the table"),
                (ListTableFormat.Base, "Name of the base table")
            );
        }

        public IServiceCollection ConfigureServices(IServiceCollection services)
        {
            return services.ConfigureDatabaseConnection(dbArgument, true);
        }

        public ICommand Build(IServiceProvider services)
        {
            ListTableOptions options = new ListTableOptions();

            // With no flag, the defaults hold and only user tables are listed. With any flag, each
            // flag is set to its own presence, so `-s` lists system tables only and `-u -s` lists
            // both.
            if (this.optionFlags.HasAnySet)
            {
                this.optionFlags.Apply(options);
            }

            ListTableFormat format = this.formatting.HasValue() ? new ListTableFormat(this.formatting.Values.ToFormattingChars()) : new ListTableFormat();
            return this.BuildCommand(options, format, services);
        }

        /// <summary>
        /// This method is virtual, so a derived builder can supply a different command or writer
        /// for the same options.
        /// </summary>
        protected virtual ICommand BuildCommand(ListTableOptions options, ListTableFormat format, IServiceProvider services)
        {
            var tableWriter = new TableWriter(format, services.GetRequiredService<IConsole>().Out);
            return new ListTableCliCommand(options, tableWriter, services.GetRequiredService<ITransactor>(), services.GetRequiredService<IMetadataLayerProxy>());
        }
    }

}
