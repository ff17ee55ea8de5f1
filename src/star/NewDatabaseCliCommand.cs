/*
 * Creates a database in a directory. The configured path is resolved to a full path, the folder is
 * created if missing, and the native create command builds the folder's default-named database
 * with default options.
 */
using McMaster.Extensions.CommandLineUtils;
using Starcounter.Database;
using Starcounter.Database.Bluestar;
using System;
using System.IO;

namespace DotnetStar
{

    internal class NewDatabaseCliCommand
    {
        private readonly NativeDbToolInvocationOptions options;
        private readonly IConsole console;

        public NewDatabaseCliCommand(NativeDbToolInvocationOptions invocationOptions, IConsole cliConsole)
        {
            options = invocationOptions ?? throw new ArgumentNullException(nameof(invocationOptions));
            console = cliConsole ?? throw new ArgumentNullException(nameof(cliConsole));
        }

        public int Execute()
        {
            string databaseDirectory = options.PathResolver.Resolve(options.DatabaseDirectory);
            var databaseFolder = new StarDatabaseFolder(databaseDirectory);

            if (!Directory.Exists(databaseFolder.FullPath))
            {
                Directory.CreateDirectory(databaseFolder.FullPath);
            }

            try
            {
                string databaseName = databaseFolder.DefaultDatabaseName;
                // A DatabaseException becomes the process exit code through its Code. The folder
                // created above is left in place, and any other exception propagates.
                new CreateCommand(options.Context).Execute(databaseFolder, databaseName, DatabaseCreationOptions.Default);
                console.WriteLine($"Created database {databaseName} in {databaseDirectory}");
            }
            catch (DatabaseException e)
            {
                return (int)e.Code;
            }

            return 0;
        }
    }
}
