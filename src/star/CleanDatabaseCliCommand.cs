/*
 * Cleans a Starcounter database folder. It resolves the folder path and opens the database through
 * a service provider built from a connection string. It then reads the instance UUID and passes
 * the folder, its default database name and the UUID to CleanCommand. An exception from the clean
 * step is printed and gives exit code 1, and success prints a message and gives 0.
 */
using System;
using System.Data.Common;

using McMaster.Extensions.CommandLineUtils;
using Microsoft.Extensions.DependencyInjection;
using Starcounter.Database;
using Starcounter.Database.Bluestar;
using Starcounter.Database.Hosting;
using Starcounter.Database.Hosting.Abstractions;

namespace DotnetStar
{
    internal class CleanDatabaseCliCommand
    {
        private readonly NativeDbToolInvocationOptions options;
        private readonly IConsole console;

        public CleanDatabaseCliCommand(NativeDbToolInvocationOptions invocationOptions, IConsole cliConsole)
        {
            this.options = invocationOptions ?? throw new ArgumentNullException(nameof(invocationOptions));
            this.console = cliConsole ?? throw new ArgumentNullException(nameof(cliConsole));
        }

        public int Execute()
        {
            // The resolved path is used for the folder object, while the connection string below
            // uses DatabaseDirectory as given.
            StarDatabaseFolder folder = new StarDatabaseFolder(this.options.PathResolver.Resolve(this.options.DatabaseDirectory, null));
            string databaseName = folder.DefaultDatabaseName;
            DbConnectionStringBuilder stringBuilder = new DbConnectionStringBuilder();
            stringBuilder.Add("Database", this.options.DatabaseDirectory);
            stringBuilder.Add("ContextCount", 1);
            stringBuilder.Add("OpenMode", DatabaseOpenMode.Open);
            stringBuilder.Add("StartMode", DatabaseStartMode.StartIfNotRunning);
            stringBuilder.Add("StopMode", DatabaseStopMode.IfWeStarted);

            IServiceCollection s = new ServiceCollection();
            s.AddTransient<ISqlExecutor, SqlExecutor>();
            using ServiceProvider provider = s.AddStarcounter(stringBuilder.ConnectionString).BuildServiceProvider();
            // Resolving the transactor opens the database before the UUID is read; the instance
            // itself is not used.
            provider.GetRequiredService<ITransactor>();
            CleanCommand clean = new CleanCommand(options.Context);
            // This lookup sits outside the try block, so an exception here reaches the caller
            // instead of giving exit code 1.
            Guid uuid = provider.GetRequiredService<IDatabaseInfo>().GenerateInstanceInfo().Uuid;
            try
            {
                clean.Execute(folder, databaseName, uuid);
            }
            catch (Exception ex)
            {
                console.WriteLine(ex.ToString());
                return 1;
            }

            console.WriteLine("Database has been successfully cleaned.");
            return 0;
        }
    }
}
