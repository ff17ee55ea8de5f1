/*
 * Prints the columns of one named table inside a database transaction, one line per column through
 * TableColumnWriter. The system-column flag goes to the type-view lookup, and the user-column flag
 * filters in Write. When inherited columns are requested, base types are followed through BaseName
 * until none is left, and each one's columns are written. An unknown table name writes an error
 * and returns 1; otherwise the result is 0.
 */
using System;
using McMaster.Extensions.CommandLineUtils;
using Starcounter.Database;
using Starcounter.Database.Binding;
using Starcounter.Metadata.Views;

namespace DotnetStar
{
    internal class InfoTableCliCommand : ICommand
    {
        private readonly ITransactor transactor;
        private readonly IMetadataLayerProxy metadataLayer;
        private readonly InfoTableOptions options;
        private readonly TableColumnWriter writer;
        private readonly IConsole console;

        public InfoTableCliCommand(InfoTableOptions infoTableOptions, TableColumnWriter columnWriter, ITransactor databaseTransactor, IMetadataLayerProxy metadataLayerProxy, IConsole cliConsole)
        {
            this.options = infoTableOptions ?? throw new ArgumentNullException(nameof(infoTableOptions));
            this.writer = columnWriter ?? throw new ArgumentNullException(nameof(columnWriter));
            this.transactor = databaseTransactor ?? throw new ArgumentNullException(nameof(databaseTransactor));
            this.metadataLayer = metadataLayerProxy ?? throw new ArgumentNullException(nameof(metadataLayerProxy));
            this.console = cliConsole ?? throw new ArgumentNullException(nameof(cliConsole));
        }

        public int Execute()
        {
            return this.transactor.Transact(db =>
            {
                IDatabaseTypeView view = null;
                try
                {
                    // The system column flag is passed to the lookup; the user column flag is
                    // read in Write.
                    view = db.GetTypeView(this.options.TableName, this.options.IncludeSystemColumns);
                }
                catch (NamedObjectNotFoundException)
                {
                    this.console.Error.WriteLine("Table \"" + this.options.TableName + "\" not found");
                    return 1;
                }
                this.Write(view);

                // For table C with base B, whose base is A, the output lists C's columns, then
                // B's, then A's.
                if (this.options.IncludeInheritedColumns)
                {
                    while (view.BaseName != null)
                    {
                        // Base-type lookups are outside the try block, so a not-found error here
                        // is not turned into exit code 1.
                        view = db.GetTypeView(view.BaseName, this.options.IncludeSystemColumns);
                        this.Write(view);
                    }
                }

                return 0;
            });
        }

        void Write(IDatabaseTypeView view)
        {
            foreach (IDatabasePropertyView pv in view.Properties)
            {
                // System columns are the ones named with a leading "__".
                if (!this.options.IncludeUserColumns && !pv.Name.StartsWith("__"))
                    continue;
                // The inherited flag is true whenever the view's name differs from the requested
                // name, which holds for the base types written by the walk in Execute.
                this.writer.Write(pv, view.Name, !view.Name.Equals(this.options.TableName));
            }
        }
    }
}
