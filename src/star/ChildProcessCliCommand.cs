/*
 * Opens a database through the Starcounter host, then launches a child process and forwards
 * console input lines to its standard input. Each line read from the console goes to the child
 * followed by a newline. When the validator reports a terminating query, that child is left to
 * finish and a new one is started for the following input. End of console input closes the child's
 * input stream and ends the loop, and a non-zero child exit code ends the whole program with that
 * code.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

using McMaster.Extensions.CommandLineUtils;
using Microsoft.Extensions.DependencyInjection;
using Starcounter.Database.Hosting.Abstractions;

namespace DotnetStar
{
    internal class ChildProcessCliCommand : ICommand
    {
        private readonly NamedDatabaseOptions options;
        private readonly IConsole console;
        private readonly ProcessStartInfo startInfo;
        private readonly ISqlValidator validator;

        public ChildProcessCliCommand(NamedDatabaseOptions namedDatabaseOptions, IConsole cliConsole, ProcessStartInfo processStartInfo, ISqlValidator sqlValidator)
        {
            this.options = namedDatabaseOptions ?? throw new ArgumentNullException(nameof(namedDatabaseOptions));
            this.console = cliConsole ?? throw new ArgumentNullException(nameof(cliConsole));
            this.startInfo = processStartInfo ?? throw new ArgumentNullException(nameof(processStartInfo));
            this.validator = sqlValidator ?? throw new ArgumentNullException(nameof(sqlValidator));
        }

        public int Execute()
        {
            IServiceCollection services = new ServiceCollection();
            // The connection string starts the database only if it is not already running and
            // stops it only if this process started it, with one context.
            string connectionString = "Database=" + this.options.DatabaseDirectory + ";ContextCount=1;OpenMode=Open;StartMode=StartIfNotRunning;StopMode=IfWeStarted";

            using ServiceProvider provider = services.AddStarcounter(connectionString).BuildServiceProvider();
            this.console.WriteLine("Connecting to " + this.options.DatabaseDirectory + " ...");
            this.console.WriteLine();
            // Resolving the engine opens the connection before any child is started; the returned
            // instance is not used.
            provider.GetRequiredService<IDatabaseEngine>();

            bool loop;
            do
            {
                using Process p = new Process();
                p.StartInfo = this.startInfo;

                TaskCompletionSource<int> tcs = new TaskCompletionSource<int>();
                // Reset on every pass so that only a terminating query starts another child.
                loop = false;
                p.EnableRaisingEvents = true;
                // A non-zero exit code ends the whole process from inside this handler; otherwise
                // the completion source is resolved so the loop can wait for the handler to
                // finish.
                p.Exited += (_, __) =>
                {
                    if (p.ExitCode != 0)
                    {
                        console.Error.WriteLine($"Application unexpectedly terminated with exit code {p.ExitCode}.");
                        Environment.Exit(p.ExitCode);
                    }

                    tcs.SetResult(p.ExitCode);
                };

                p.Start();

                while (this.TryReadLine(out string sql))
                {
                    p.StandardInput.Write(sql);
                    p.StandardInput.Write(Environment.NewLine);
                    // Checked after the write, so the terminating query itself reaches the child
                    // before the loop breaks.
                    if (this.validator.IsTerminatingQuery(sql))
                    {
                        loop = true;
                        break;
                    }
                }
                // Standard input is closed only when console input has ended; after a terminating
                // query it stays open, and WaitForExit then blocks until the child exits by
                // itself.
                if (!loop)
                {
                    p.StandardInput.Close();
                }
                p.WaitForExit();
                // Waits for the Exited handler to run, so the next child starts only after it has
                // finished.
                tcs.Task.Wait();
            } while (loop);

            return 0;
        }

        private bool TryReadLine(out string sql)
        {
            sql = this.console.In.ReadLine();
            return sql != null;
        }
    }
}
