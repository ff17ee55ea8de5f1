// Stand-in for the managed engine API: starting the engine process, telling whether it is
// ready, and connecting this process to the database's data.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Starcounter.BluestarFFI.ScCore;
using Starcounter.Database.Bluestar.Abstractions;

namespace Starcounter.Database.Bluestar
{
    public class DbUuidGenerator
    {
        private static readonly ConcurrentDictionary<Guid, (StarDatabaseFolder Folder, string Name)> known = new();

        /// <summary>
        /// The same database id always gives the same uuid.
        /// </summary>
        public Guid Generate(StarContext context, string databaseId)
        {
            var uuid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(databaseId)));
            known[uuid] = (new StarDatabaseFolder(Path.GetDirectoryName(databaseId)), Path.GetFileName(databaseId));
            return uuid;
        }

        internal static (StarDatabaseFolder Folder, string Name) Lookup(Guid uuid)
        {
            return known.TryGetValue(uuid, out var db) ? db : throw new ArgumentException($"Unknown instance {uuid}", nameof(uuid));
        }
    }

    public class StartCommand
    {
        private readonly StarContext context;
        private readonly DbUuidGenerator generator;

        public StartCommand(StarContext starContext, DbUuidGenerator uuidGenerator)
        {
            context = starContext ?? throw new ArgumentNullException(nameof(starContext));
            generator = uuidGenerator ?? throw new ArgumentNullException(nameof(uuidGenerator));
        }

        /// <summary>
        /// Starts star-engine for the database and waits until it is ready, or in standby.
        /// </summary>
        public Process Execute(StarDatabaseFolder folder, string name, bool detached, out Guid startGuid, bool standby = false)
        {
            startGuid = generator.Generate(context, Path.Combine(folder.FullPath, name));
            var info = new ProcessStartInfo(context.EngineExecutable) { UseShellExecute = false };
            info.ArgumentList.Add(folder.FullPath);
            info.ArgumentList.Add(name);
            if (standby)
                info.ArgumentList.Add("--standby");
            var process = Process.Start(info);
            var availability = DatabaseInstanceAvailability.For(startGuid);
            while (!(standby ? availability.IsInStandby() : availability.IsInstanceReady()))
            {
                if (process.HasExited)
                    throw new InvalidOperationException($"star-engine exited with code {process.ExitCode}");
                Thread.Sleep(20);
            }
            return process;
        }
    }

    public class InstanceConnection : IDisposable
    {
        private static string connectedDataFile;

        private InstanceConnection()
        {
        }

        internal static bool IsConnectedTo(string dataFile) => connectedDataFile == dataFile;

        /// <summary>
        /// Loads the database's data into the engine of this process. Commits finish at once, so
        /// the commit handler is not called.
        /// </summary>
        public static IDisposable Connect(SystemInstanceInfo instance, Action<StarCommitResult> commitHandler, uint contextCount, string name, string databaseFolder)
        {
            var dataFile = new StarDatabaseFolder(databaseFolder).GetDataFilePath(name);
            Native.Check(Native.star_connect_store(dataFile));
            connectedDataFile = dataFile;
            return new InstanceConnection();
        }

        public void Dispose()
        {
            connectedDataFile = null;
            Native.star_disconnect_store();
        }
    }
}

namespace Starcounter.Database.Bluestar.Abstractions
{
    /// <summary>
    /// Requests to a standby engine: the request file is taken (removed) by star-engine.
    /// </summary>
    public static class StandbyRequests
    {
        public static async Task Send(StarDatabaseFolder folder, string name, string request, TimeSpan timeout)
        {
            var availability = new DatabaseInstanceAvailability(folder, name);
            if (!availability.IsInStandby())
                throw ErrorCodes.ErrorCode.ToException(4293, $"No standby engine runs for database {name} in {folder.FullPath}.");
            var file = folder.GetInstanceFilePath(name, request);
            File.WriteAllText(file, request);
            var waited = TimeSpan.Zero;
            while (File.Exists(file))
            {
                if (waited > timeout)
                    throw new TimeoutException($"The standby engine did not take the {request} request.");
                await Task.Delay(20).ConfigureAwait(false);
                waited += TimeSpan.FromMilliseconds(20);
            }
        }
    }

    public class SystemInstanceInfo
    {
        public Guid Uuid { get; }

        public string ResolvedFrom { get; }

        public SystemInstanceInfo(Guid uuid, string resolvedFrom)
        {
            Uuid = uuid;
            ResolvedFrom = resolvedFrom;
        }
    }

    /// <summary>
    /// Reads the marker that star-engine writes in the database folder, and checks that the pid
    /// in it is alive.
    /// </summary>
    public class DatabaseInstanceAvailability
    {
        private readonly StarDatabaseFolder folder;
        private readonly string name;

        internal DatabaseInstanceAvailability(StarDatabaseFolder folder, string name)
        {
            this.folder = folder;
            this.name = name;
        }

        public static DatabaseInstanceAvailability For(Guid uuid)
        {
            var (folder, name) = DbUuidGenerator.Lookup(uuid);
            return new DatabaseInstanceAvailability(folder, name);
        }

        public bool IsInstanceReady() => IsAlive("ready");

        public bool IsInStandby() => IsAlive("standby");

        public void WaitForInstance()
        {
            while (!IsInstanceReady())
                Thread.Sleep(50);
        }

        private bool IsAlive(string kind)
        {
            try
            {
                var pid = int.Parse(File.ReadAllText(folder.GetInstanceFilePath(name, kind)).Trim());
                var stat = "/proc/" + pid + "/stat";
                if (File.Exists("/proc/self/stat"))
                    return File.Exists(stat) && File.ReadAllText(stat).Split(')')[^1].Trim()[0] != 'Z';
                using var process = Process.GetProcessById(pid);
                return !process.HasExited;
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is ArgumentException || e is InvalidOperationException)
            {
                return false;
            }
        }
    }
}
