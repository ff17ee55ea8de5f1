/*
 * Declares the info index command line, with a database directory, an index name and the -f format
 * option, and builds an InfoIndexCliCommand from the parsed values. ConfigureServices registers
 * the database connection from the db argument. Build reads the parsed values and resolves the
 * console and transactor from the provider, so parsing and service setup must come first.
 */
using System;
using McMaster.Extensions.CommandLineUtils;
using Microsoft.Extensions.DependencyInjection;
using Starcounter.Database;

namespace DotnetStar
{
    internal class InfoIndexCommandBuilder : ICommandBuilder
    {
        private readonly CommandArgument dbArgument;
        private readonly CommandArgument indexName;
        private CommandOption formatting;

        public InfoIndexCommandBuilder(CommandLineApplication infoIndex)
        {
            infoIndex.Description = "Display information about a database index";
            this.dbArgument = infoIndex.AddDbArgument();
            this.indexName = infoIndex.Argument(
                "index",
                "The index to display info about",
                multipleValues: false
            ).IsRequired();

            formatting = infoIndex.FormatOption(new[]
            {
                (InfoIndexFormat.ColumnName, "Name of the column"),
                (InfoIndexFormat.TableName, "Name of the table that define the column")
            });
        }

        public IServiceCollection ConfigureServices(IServiceCollection services)
        {
            return services.ConfigureDatabaseConnection(this.dbArgument, true);
        }

        public ICommand Build(IServiceProvider services)
        {
            // Without -f the default letters apply, column name then table name; given values are
            // turned into letters by ToFormattingChars.
            InfoIndexFormat format = formatting.HasValue()
                ? new InfoIndexFormat(formatting.Values.ToFormattingChars())
                : new InfoIndexFormat();

            return this.BuildCommand(this.indexName.Value, format, services);
        }

        /// <summary>
        /// Being virtual, this can be overridden to supply a different command for the same parsed
        /// name, format and services.
        /// </summary>
        protected virtual ICommand BuildCommand(string indexName, InfoIndexFormat format, IServiceProvider services)
        {
            IConsole console = services.GetRequiredService<IConsole>();
            return new InfoIndexCliCommand(
                indexName,
                new IndexColumnWriter(format, console.Out),
                services.GetRequiredService<ITransactor>(),
                console
            );
        }
    }
}
