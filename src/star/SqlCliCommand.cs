/*
 * Runs an interactive SQL loop against one database. Execute builds its own service provider with
 * a validator, an executor and Starcounter access for the options' directory. It then reads
 * statements until input ends or a terminating query is seen. Each result goes to ResultProcessor,
 * which by default prints the rows with columns separated by " | ". An exception from execution or
 * printing is written to the error stream and the loop continues. The provider is disposed when
 * the loop ends, and Execute returns 0.
 */
using McMaster.Extensions.CommandLineUtils;
using Microsoft.Extensions.DependencyInjection;
using Starcounter.Database.Binding;
using System;
using System.Linq;

namespace DotnetStar
{
    internal class SqlCliCommand : ICommand
    {
        /// <summary>
        /// Execute ignores the returned int, so a processor's return value does not affect the exit
        /// code.
        /// </summary>
        internal delegate int SqlResultProcessor(SqlExecutionResult result);

        private readonly NamedDatabaseOptions options;
        private IConsole console;

        /// <summary>
        /// Settable so the default printing can be replaced; the constructor sets it to
        /// ProcessResult.
        /// </summary>
        public SqlResultProcessor ResultProcessor { get; set; }

        public SqlCliCommand(NamedDatabaseOptions namedDatabaseOptions, IConsole cliConsole)
        {
            options = namedDatabaseOptions ?? throw new ArgumentNullException(nameof(namedDatabaseOptions));
            console = cliConsole ?? throw new ArgumentNullException(nameof(cliConsole));

            ResultProcessor = ProcessResult;
        }

        public int Execute()
        {
            var services = new ServiceCollection()
                .AddTransient<ISqlValidator, SqlValidator>()
                .AddTransient<ISqlExecutor, SqlExecutor>()
                .AddStarcounter(
                    $"Database={options.DatabaseDirectory};ContextCount=1;OpenMode=Open;StartMode=StartIfNotRunning;StopMode=IfWeStarted")
                .Configure<ProxyGenerationOptions>(o => o.UseDynamicProxies());

            using (var provider = services.BuildServiceProvider())
            {
                var sqlExecutor = provider.GetRequiredService<ISqlExecutor>();
                var sqlValidator = provider.GetRequiredService<ISqlValidator>();

                // TryPromptForSql returns false only when input has ended, which ends the session
                // with exit code 0.
                while (TryPromptForSql(out string sql))
                {
                    try
                    {
                        SqlExecutionResult result = sqlExecutor.ExecuteSql(sql);

                        ResultProcessor.Invoke(result);
                    }
                    catch (Exception ex)
                    {
                        // The full exception is printed, and the loop keeps reading, so one
                        // failing statement does not end the session.
                        this.console.Error.WriteLine(ex);
                    }

                    // This check runs even after a failed statement, so a terminating statement
                    // ends the loop whether or not it executed. The validator comes from this
                    // provider, not from the one given to the factory.
                    if (sqlValidator.IsTerminatingQuery(sql))
                    {
                        break;
                    }
                }
            }

            return 0;
        }

        private int ProcessResult(SqlExecutionResult result)
        {
            if (!result.Data.Any())
            {
                this.console.WriteLine("Query executed successfully, but did not produce any result.");
            }
            else
            {
                // Each row prints on one line; for example, the row {1, "a"} prints as "1 | a".
                foreach (object[] row in result.Data)
                {
                    this.console.WriteLine(string.Join(" | ", row));
                }
            }

            this.console.WriteLine();
            return 0;
        }

        private bool TryPromptForSql(out string sql)
        {
            // With output redirected, no prompt is written and exactly one line is read. An empty
            // line is therefore returned as a statement rather than skipped.
            if(console.IsOutputRedirected)
            {
                sql = console.In.ReadLine();
            }
            else
            {
                // Read here, as the prompt gives null for an empty line too; an empty line prompts
                // again, and only end of input gives null.
                do
                {
                    console.Write("sql> ");
                    sql = console.In.ReadLine();
                } while (sql == string.Empty);
            }

            // Only end of input gives null here, and that stops the loop in Execute.
            return sql != null;
        }        
    }
}
