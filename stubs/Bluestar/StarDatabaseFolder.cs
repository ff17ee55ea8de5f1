// Stand-in for the managed engine API: the files of a database in its folder. A database named
// N has N.cfg (collation and object numbers), N.data (the stored data), and while its engine
// runs N.ready (or N.standby) holding the engine's pid.
using System.IO;

namespace Starcounter.Database.Bluestar
{
    public class StarDatabaseFolder
    {
        public string FullPath { get; }

        public StarDatabaseFolder(string path)
        {
            FullPath = Path.GetFullPath(path);
        }

        public string DefaultDatabaseName => new DirectoryInfo(FullPath).Name;

        public string GetDatabaseConfigFilePath(string name) => Path.Combine(FullPath, name + ".cfg");

        public string GetDataFilePath(string name) => Path.Combine(FullPath, name + ".data");

        public string GetInstanceFilePath(string name, string kind) => Path.Combine(FullPath, name + "." + kind);

        public bool Exists(string name) => File.Exists(GetDatabaseConfigFilePath(name));

        public bool DeleteStore(string name)
        {
            var existed = Exists(name);
            foreach (var kind in new[] { "cfg", "data", "data.tmp", "ready", "standby" })
                File.Delete(GetInstanceFilePath(name, kind));
            return existed;
        }
    }

    public class FullPathResolver
    {
        private readonly string baseDirectory;

        public FullPathResolver(string baseDirectory = null)
        {
            this.baseDirectory = baseDirectory ?? Directory.GetCurrentDirectory();
        }

        public string Resolve(string path, string relativeTo = null)
        {
            return Path.GetFullPath(path, relativeTo ?? baseDirectory);
        }
    }

    public class NamedDatabase
    {
        public string Name { get; }

        public string ResolvedFrom { get; }

        public StarDatabaseFolder DatabaseFolder { get; }

        public string Id => Path.Combine(DatabaseFolder.FullPath, Name);

        public bool Exists => DatabaseFolder.Exists(Name);

        private NamedDatabase(string resolvedFrom, StarDatabaseFolder folder)
        {
            ResolvedFrom = resolvedFrom;
            DatabaseFolder = folder;
            Name = folder.DefaultDatabaseName;
        }

        public static NamedDatabase FromDirectoryPath(FullPathResolver resolver, string directory)
        {
            return new NamedDatabase(directory, new StarDatabaseFolder(resolver.Resolve(directory)));
        }
    }
}
