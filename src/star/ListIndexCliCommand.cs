/*
 * Lists indexes inside a database transaction, one line per index through IndexWriter. Candidates
 * come either from one table, optionally with its base tables' indexes, or from the whole
 * database. Each candidate is kept or skipped by whether the metadata layer marks its table as a
 * metadata type, checked against the options for system and user indexes. The exit code is always
 * 0.
 */
using System;
using System.Collections.Generic;
using Starcounter.Database;
using Starcounter.Database.Binding;
using Starcounter.Metadata.Views;

namespace DotnetStar
{
    internal class ListIndexCliCommand : ICommand
    {
        private readonly IndexWriter writer;
        private readonly ListIndexOptions options;
        private readonly ITransactor transactor;
        private readonly IMetadataLayerProxy metadataLayer;

        public ListIndexCliCommand(ListIndexOptions listIndexOptions, IndexWriter indexWriter, ITransactor databaseTransactor, IMetadataLayerProxy metadataLayerProxy)
        {
            this.options = listIndexOptions ?? throw new ArgumentNullException(nameof(listIndexOptions));
            this.writer = indexWriter ?? throw new ArgumentNullException(nameof(indexWriter));
            this.transactor = databaseTransactor ?? throw new ArgumentNullException(nameof(databaseTransactor));
            this.metadataLayer = metadataLayerProxy ?? throw new ArgumentNullException(nameof(metadataLayerProxy));
        }

        public int Execute()
        {
            this.transactor.Transact(db =>
            {
                foreach (IDatabaseIndexView view in this.GetCandidateViews(db))
                {
                    // Indexes on metadata tables count as system indexes and all others as user
                    // indexes; with IncludeSystemIndexes false, an index whose table is a metadata
                    // type is skipped.
                    bool isMetadataType = this.metadataLayer.IsMetadataType(view.TableName);
                    if (isMetadataType && !options.IncludeSystemIndexes) continue;
                    if (!isMetadataType && !options.IncludeUserIndexes) continue;

                    this.writer.Write(view);
                }
            });
            return 0;
        }

        protected IEnumerable<IDatabaseIndexView> GetCandidateViews(IDatabaseContext db)
        {
            // A null table name selects every index in the database, and IncludeBaseTableIndexes
            // is then not used.
            if (this.options.TableName != null)
            {
                return db.GetIndexViewsByTable(this.options.TableName, this.options.IncludeBaseTableIndexes);
            }
            return db.GetIndexViews();
        }
    }
}
