/*
 * Keeps one database engine process running for the lifetime of the host. StartAsync opens the
 * database folder and refuses to start when an instance is already ready or in standby. It then
 * launches the engine, in standby when PumpInterval is 0 or more, and with a positive interval
 * also starts a loop that asks the engine to pump the transaction log. StopAsync cancels that
 * loop, waits for it, and kills the engine process through Dispose. The static Pump and Activate
 * send the same requests to a standby engine from outside the service.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Starcounter.Database.Bluestar;
using Starcounter.Database.Bluestar.Abstractions;
using Starcounter.ErrorCodes;

namespace Starcounter.Database.HostedService
{
    /// <summary>
    /// Runs the engine of a database while the host runs: started when the host starts and
    /// stopped when it stops. In standby the database is not ready for clients until activated.
    /// </summary>
    public class Service : IHostedService, IDisposable
    {
        /// <summary>
        /// Error codes passed to ErrorCode.ToException: one when the database folder does not
        /// exist, one when an engine for it is already running.
        /// </summary>
        private const uint DatabaseNotFoundError = 10002;
        private const uint AlreadyRunningError = 10031;
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        private readonly ServiceOptions options;
        /// <summary>
        /// Cancelled by StopAsync to end the pump loop; pumping stays a completed task unless
        /// StartAsync starts the loop, so StopAsync can always await it.
        /// </summary>
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();
        private Process engine;
        private Task pumping = Task.CompletedTask;

        public Service(IOptions<ServiceOptions> serviceOptions)
        {
            options = serviceOptions?.Value ?? throw new ArgumentNullException(nameof(serviceOptions));
            if (string.IsNullOrEmpty(options.DatabasePath))
                throw new ArgumentException("No database path is set", nameof(serviceOptions));
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            var context = StarContext.CreateFromNativeAssets();
            var generator = new DbUuidGenerator();
            var db = Open(options.DatabasePath);
            // Availability is keyed by an id generated from the context and the database id; a
            // database that is ready or in standby counts as running and is refused.
            var availability = DatabaseInstanceAvailability.For(generator.Generate(context, db.Id));
            if (availability.IsInstanceReady() || availability.IsInStandby())
                throw ErrorCode.ToException(AlreadyRunningError, $"Database {db.ResolvedFrom} is already running");
            // For example -1 starts normally, 0 starts standby with no pump loop, and 5 starts
            // standby and pumps every five seconds.
            var standby = options.PumpInterval >= 0;
            engine = new StartCommand(context, generator).Execute(db.DatabaseFolder, db.Name, false, out _, standby);
            if (standby && options.PumpInterval > 0)
                pumping = PumpPeriodically(db, availability, TimeSpan.FromSeconds(options.PumpInterval), stopping.Token);
            return Task.CompletedTask;
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            stopping.Cancel();
            await pumping.ConfigureAwait(false);
            Dispose();
        }

        public void Dispose()
        {
            // Exchange clears the field in one step, so when StopAsync and the host's disposal
            // both call this, the process is killed and disposed only once.
            var process = Interlocked.Exchange(ref engine, null);
            if (process != null)
            {
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
        }

        /// <summary>
        /// Asks the standby engine of the database to pump the transaction log, and completes
        /// when the request has been taken.
        /// </summary>
        public static Task Pump(string databasePath) => Send(databasePath, "pump");

        /// <summary>
        /// Switches the standby engine of the database into active mode.
        /// </summary>
        public static Task Activate(string databasePath) => Send(databasePath, "activate");

        private static Task Send(string databasePath, string request)
        {
            var db = Open(databasePath);
            return StandbyRequests.Send(db.DatabaseFolder, db.Name, request, RequestTimeout);
        }

        private static NamedDatabase Open(string databasePath)
        {
            var db = NamedDatabase.FromDirectoryPath(new FullPathResolver(), databasePath);
            if (!db.Exists)
                throw ErrorCode.ToException(DatabaseNotFoundError, $"Database {databasePath} not found");
            return db;
        }

        private static async Task PumpPeriodically(NamedDatabase db, DatabaseInstanceAvailability availability, TimeSpan interval, CancellationToken stop)
        {
            try
            {
                // The loop ends by itself once the database leaves standby, for example after
                // Activate; the check after the delay keeps a pump from following an activation
                // that came during the wait.
                while (availability.IsInStandby())
                {
                    await Task.Delay(interval, stop).ConfigureAwait(false);
                    if (availability.IsInStandby())
                        await StandbyRequests.Send(db.DatabaseFolder, db.Name, "pump", RequestTimeout).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
