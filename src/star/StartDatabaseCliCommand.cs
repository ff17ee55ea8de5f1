/*
 * Starts a database by running a generic host whose hosted Service receives the database directory
 * and pump interval through ServiceOptions. Execute blocks in Run until the host shuts down, and
 * the console lifetime's status messages are suppressed.
 */
using Starcounter.Database.HostedService;
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace DotnetStar
{
    internal class StartDatabaseCliCommand
    {
        private readonly NativeDbToolInvocationOptions options;
        private readonly int interval;

        public StartDatabaseCliCommand(NativeDbToolInvocationOptions invocationOptions) : 
            this(invocationOptions, -1)
        { }

        /// <summary>
        /// The one-argument constructor passes -1 here; the value is forwarded unchanged to
        /// ServiceOptions.PumpInterval.
        /// </summary>
        public StartDatabaseCliCommand(NativeDbToolInvocationOptions invocationOptions, int pumpInterval)
        {
            // A null options object throws ArgumentNullException.
            this.options = invocationOptions ?? throw new ArgumentNullException(nameof(invocationOptions));
            interval = pumpInterval;
        }

        public void Execute()
        {
            Host.CreateDefaultBuilder()
                .ConfigureServices(services =>
                {
                    services.AddHostedService<Service>()
                        .Configure<ServiceOptions>(opt =>
                        {
                            opt.DatabasePath = options.DatabaseDirectory;
                            opt.PumpInterval = interval;
                        })
                        .Configure<ConsoleLifetimeOptions>(opts => opts.SuppressStatusMessages = true);
                })
               .Build()
               .Run();
        }
    }
}
