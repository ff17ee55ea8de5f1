/*
 * Carries the database directory as given, which must not be null, plus the resolver that turns it
 * into a full path; the resolver can be replaced.
 */
using Starcounter.Database.Bluestar;
using System;

namespace DotnetStar
{

    internal class NamedDatabaseOptions
    {
        public string DatabaseDirectory { get; }

        public FullPathResolver PathResolver { get; set; } = new FullPathResolver();

        public NamedDatabaseOptions(string databaseDirectory)
        {
            this.DatabaseDirectory = databaseDirectory ?? throw new ArgumentNullException(nameof(databaseDirectory));
        }
    }
}
