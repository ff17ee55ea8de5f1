// Stand-in for the managed engine API: creating, describing and cleaning a database's store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Starcounter.Database.Bluestar
{
    public class DatabaseCreationOptions
    {
        public static DatabaseCreationOptions Default => new DatabaseCreationOptions();

        public string Collation { get; set; } = "en-GB-CI-AS";

        public ulong FirstObjectNo { get; set; } = 1;

        public ulong LastObjectNo { get; set; } = ulong.MaxValue >> 16;
    }

    public class CreateCommand
    {
        private const uint DatabaseExistsError = 10001;

        public CreateCommand(StarContext context)
        {
        }

        /// <summary>
        /// Writes the configuration file and an empty data file; an existing database is an error.
        /// </summary>
        public void Execute(StarDatabaseFolder folder, string name, DatabaseCreationOptions options)
        {
            if (folder.Exists(name))
                throw new DatabaseException(DatabaseExistsError, ErrorCodes.ErrorCode.ToMessage(DatabaseExistsError, $"Database {name} in {folder.FullPath}"), null);
            Directory.CreateDirectory(folder.FullPath);
            File.WriteAllText(folder.GetDataFilePath(name), string.Empty);
            File.WriteAllLines(folder.GetDatabaseConfigFilePath(name), new[]
            {
                "Collation=" + options.Collation,
                "FirstObjectNo=" + options.FirstObjectNo,
                "LastObjectNo=" + options.LastObjectNo
            });
        }
    }

    public class DataStoreInfo
    {
        public string Collation { get; private set; }

        public ulong FirstObjectNo { get; private set; }

        public ulong LastObjectNo { get; private set; }

        public static DataStoreInfo FromStoreConfiguration(string configFilePath)
        {
            var values = File.ReadAllLines(configFilePath)
                .Select(l => l.Split('=', 2))
                .Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim());
            return new DataStoreInfo
            {
                Collation = values.GetValueOrDefault("Collation"),
                FirstObjectNo = ulong.Parse(values.GetValueOrDefault("FirstObjectNo", "1")),
                LastObjectNo = ulong.Parse(values.GetValueOrDefault("LastObjectNo", ulong.MaxValue.ToString()))
            };
        }
    }

    public class DbCollation
    {
        public string Name { get; }

        private DbCollation(string name)
        {
            Name = name;
        }

        public static DbCollation FromFileName(string fileName)
        {
            return new DbCollation(Path.GetFileNameWithoutExtension(fileName ?? throw new ArgumentNullException(nameof(fileName))));
        }
    }

    public class CleanCommand
    {
        public CleanCommand(StarContext context)
        {
        }

        /// <summary>
        /// Purges the dropped tables and columns of the database this process is connected to.
        /// </summary>
        public void Execute(StarDatabaseFolder folder, string name, Guid instance)
        {
            if (!InstanceConnection.IsConnectedTo(folder.GetDataFilePath(name)))
                throw new InvalidOperationException($"Database {name} in {folder.FullPath} is not connected");
            Native.Check(Native.star_clean_store());
        }
    }

    public class OrderedDisposal : IDisposable
    {
        private readonly List<IDisposable> items = new List<IDisposable>();

        public void Add(IDisposable item) => items.Add(item);

        public void Dispose()
        {
            for (var i = items.Count - 1; i >= 0; i--)
                items[i].Dispose();
            items.Clear();
        }
    }
}
