/*
 * Prints the columns of one named index inside a database transaction, one line per column through
 * IndexColumnWriter, each paired with the index's table name. An unknown index name writes an
 * error to the console's error stream and returns 1; otherwise the result is 0. The value returned
 * from the transaction is the command's exit code.
 */
using System;
using McMaster.Extensions.CommandLineUtils;
using Starcounter.Database;
using Starcounter.Metadata.Views;

namespace DotnetStar
{
    internal class InfoIndexCliCommand : ICommand
    {
        private readonly ITransactor transactor;
        private readonly string name;
        private readonly IndexColumnWriter writer;
        private readonly IConsole console;

        public InfoIndexCliCommand(string indexName, IndexColumnWriter columnWriter, ITransactor databaseTransactor, IConsole cliConsole)
        {
            this.name = indexName ?? throw new ArgumentNullException(nameof(indexName));
            this.writer = columnWriter ?? throw new ArgumentNullException(nameof(columnWriter));
            this.transactor = databaseTransactor ?? throw new ArgumentNullException(nameof(databaseTransactor));
            this.console = cliConsole ?? throw new ArgumentNullException(nameof(cliConsole));
        }

        public int Execute()
        {
            return this.transactor.Transact(db =>
            {
                IDatabaseIndexView view = null;
                try
                {
                    view = db.GetIndexView(this.name);
                }
                catch (NamedObjectNotFoundException)
                {
                    this.console.Error.WriteLine("Index \"" + this.name + "\" not found");
                    return 1;
                }

                // Columns are written in the order the view lists them.
                foreach (IDatabaseIndexColumnView column in view.Columns)
                {
                    this.writer.Write(column, view.TableName);
                }
                return 0;
            });
        }
    }
}
