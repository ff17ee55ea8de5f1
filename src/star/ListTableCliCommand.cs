/*
 * Lists table types in a single transaction. It skips each type that the options exclude and
 * writes every remaining one as a line through the TableWriter. Whether a type counts as system is
 * decided by the metadata layer proxy from the type's name.
 */
using System;
using Starcounter.Database;
using Starcounter.Database.Binding;
using Starcounter.Metadata.Views;

namespace DotnetStar
{
    internal class ListTableCliCommand : ICommand
    {
        private readonly TableWriter writer;
        private readonly ListTableOptions options;
        private readonly ITransactor transactor;
        private readonly IMetadataLayerProxy metadataLayer;

        public ListTableCliCommand(ListTableOptions listTableOptions, TableWriter tableConsoleWriter, ITransactor databaseTransactor, IMetadataLayerProxy metadataLayerProxy)
        {
            options = listTableOptions ?? throw new ArgumentNullException(nameof(listTableOptions));
            writer = tableConsoleWriter ?? throw new ArgumentNullException(nameof(tableConsoleWriter));
            transactor = databaseTransactor ?? throw new ArgumentNullException(nameof(databaseTransactor));
            metadataLayer = metadataLayerProxy ?? throw new ArgumentNullException(nameof(metadataLayerProxy));
        }

        public int Execute()
        {
            transactor.Transact(db =>
            {
                // The checks below filter again by name, so a type returned here can still be
                // dropped by either flag.
                foreach (var type in db.GetTypeViews(options.IncludeSystemTables))
                {
                    var isSystemType = metadataLayer.IsMetadataType(type.Name);
                    if (isSystemType && !options.IncludeSystemTables) { continue; }
                    if (!isSystemType && !options.IncludeUserTables) { continue; }
                    writer.Write(type);
                }
            });
            
            // The command reports success once the transaction returns; an exception thrown from
            // the transaction propagates rather than becoming an exit code.
            return 0;
        }
    }
}
