/*
 * Builds the "star" command-line interface on McMaster's CommandLineUtils, parses the given
 * arguments and returns the exit code of the command they select. Each subcommand declares its
 * arguments in a configuration callback. Its execute callback then turns the parsed values into an
 * options or context object and runs a command object. The list and info leaf commands instead
 * pass one shared service collection to a builder, and the service provider built from it is added
 * to the OrderedDisposal that Main's using statement disposes. The root and the command groups
 * print help and return 1 when no subcommand is given, and an unknown command name is reported
 * with its nearest matches.
 */
using McMaster.Extensions.CommandLineUtils;
using Microsoft.Extensions.DependencyInjection;
using Starcounter.Database.Bluestar;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DotnetStar
{
    static class Program
    {
        /// <summary>
        /// Returns what app.Execute returns for the chosen command, or 1 when an unrecognized
        /// command name was given.
        /// </summary>
        static int Main(string[] args)
        {
            // Collects the service providers that BuildCommand creates. The using declaration
            // disposes it as Main ends, which is after the selected command has finished
            // executing.
            using var resources = new OrderedDisposal();

            // The same console is passed to the commands and used for error output in the catch
            // block below.
            var console = PhysicalConsole.Singleton;  // McMaster's CommandLineUtils
            // The list and info builders share this collection. Only one leaf command executes per
            // run, so the collection is configured and built at most once per process.
            var services = new ServiceCollection ().AddSingleton<IConsole>(_ => PhysicalConsole.Singleton);

            // UnrecognizedArgumentHandling.Throw makes unknown arguments fail parsing, and an unknown command
            // name reaches the UnrecognizedCommandParsingException handler below.
            var app = new CommandLineApplication()
            {
                UnrecognizedArgumentHandling = UnrecognizedArgumentHandling.Throw,
                Name = "star",
                Description = "Starcounter command-line interface",
            };

            // Because inherited is true, the help option also works on every subcommand, including
            // nested ones such as "list table".
            app.HelpOption(inherited: true);
            app.Command("new",
                newCmd =>
                {
                    newCmd.Description = "Create a new database";
                    // As a required argument, a missing path makes parsing fail before the execute
                    // callback runs.
                    var nameArg = newCmd.Argument("path", "Directory to store it in").IsRequired();
                    // The command's Execute result becomes the process exit code.
                    newCmd.OnExecute(() =>
                    {
                        var dbOptions = new NativeDbToolInvocationOptions(nameArg.Value);
                        var cmd = new NewDatabaseCliCommand(dbOptions, console);
                        return cmd.Execute();
                    });
                }
            );
            app.Command("start",
                startCmd =>
                {
                    startCmd.Description = "Start a database";
                    var dbArg = startCmd.AddDbArgument();
                    // Uses the action overload, so any result of Execute is ignored and a normal
                    // return yields exit code 0.
                    startCmd.OnExecute(() =>
                    {
                        var dbOptions = new NativeDbToolInvocationOptions(dbArg.Value);
                        var cmd = new StartDatabaseCliCommand(dbOptions);
                        cmd.Execute();
                    });
                }
            );
            app.Command("clean",
                cleanCmd =>
                {
                    cleanCmd.Description = "Clean a database from deleted tables and columns";
                    var dbArg = cleanCmd.AddDbArgument();
                    cleanCmd.OnExecute(() =>
                    {
                        var dbOptions = new NativeDbToolInvocationOptions(dbArg.Value);
                        var cmd = new CleanDatabaseCliCommand(dbOptions, console);
                        return cmd.Execute();
                    });
                }
            );
            app.Command("sql",
                sqlCmd =>
                {
                    sqlCmd.Description = "Execute SQL statements";
                    var dbArg = sqlCmd.AddDbArgument();
                    sqlCmd.OnExecute(() =>
                    {
                    // Unlike the other database commands, this one uses NamedDatabaseOptions. It
                    // also passes Main's raw args on so the factory can relaunch the program with
                    // the same command line.
                    var dbOptions = new NamedDatabaseOptions(dbArg.Value);
                    var sqlValidator = new SqlValidator();
                    var cmd = SqlCliCommandFactory.CreateSqlCommand(args, dbOptions, console, sqlValidator);
                    return cmd.Execute();
                    });
                }
            );
            app.Command("unload",
                unloadCmd =>
                {
                    unloadCmd.Description = "Unload Starcounter database to an SQLite dump";
                    // For unload, the database directory must already exist, while the dump file
                    // only needs a legal path because it is the output.
                    var dbArg = unloadCmd.AddDbArgument()
                        .Accepts(v => v.ExistingDirectory());
                    var fileArg = unloadCmd.Argument("file", "SQLite dump destination file path name")
                        .IsRequired()
                        .Accepts(x => x.LegalFilePath());

                    unloadCmd.OnExecute(() =>
                    {
                        var context = new UnloadReloadContext(dbArg.Value, fileArg.Value, console);
                        var cmd = new DumpUnloadCliCommand(context);
                        return cmd.Execute();
                    });
                }
            );
            app.Command("reload",
                reloadCmd =>
                {
                    reloadCmd.Description = "Reload Starcounter database from an SQLite dump";
                    // For reload, the checks are the reverse of unload: the database only needs a
                    // legal path, while the dump source file must already exist.
                    var dbArg = reloadCmd.AddDbArgument()
                        .Accepts(x => x.LegalFilePath());
                    var fileArg = reloadCmd.Argument("file", "SQLite dump source file path name")
                        .IsRequired()
                        .Accepts(x => x.ExistingFile());

                    reloadCmd.OnExecute(() =>
                    {
                        var context = new UnloadReloadContext(dbArg.Value, fileArg.Value, console);
                        var cmd = new DumpReloadCliCommand(context);
                        return cmd.Execute();
                    });
                }
            );
            app.Command("list",
                list =>
                {
                    list.Description = "List various objects, such as tables";
                    list.Command("table",
                        listTable =>
                        {
                            // The builder gets the subcommand during configuration, before
                            // parsing. The command itself is built only after parsing, inside the
                            // execute callback.
                            var builder = new ListTableCommandBuilder(listTable);
                            listTable.OnExecute(() =>
                            {
                                var cmd = BuildCommand(builder, services);
                                return cmd.Execute();
                            });
                        }
                    );
                    list.Command("index",
                        listIndex =>
                        {
                            var builder = new ListIndexCommandBuilder(listIndex);
                            listIndex.OnExecute(() =>
                            {
                                var cmd = BuildCommand(builder, services);
                                return cmd.Execute();
                            });
                        }
                    );
                    // Running "list" without "table" or "index" prints the group's help and fails
                    // with exit code 1.
                    list.OnExecute(() =>
                    {
                        list.ShowHelp();
                        return 1;
                    }
                );
                }
            );
            app.Command("info",
                info =>
                {
                    info.Description = "Display info about various objects, such as tables";
                    info.Command("table",
                        infoTable =>
                        {
                            var builder = new InfoTableCommandBuilder(infoTable);
                            infoTable.OnExecute(() =>
                            {
                                var cmd = BuildCommand(builder, services);
                                return cmd.Execute();
                            });
                        }
                    );
                    info.Command("index",
                        infoIndex =>
                        {
                            var builder = new InfoIndexCommandBuilder(infoIndex);
                            infoIndex.OnExecute(() =>
                            {
                                var cmd = BuildCommand(builder, services);
                                return cmd.Execute();
                            });
                        }
                    );
                    // Behaves like the bare "list" group: without a subcommand, it prints help and
                    // returns 1.
                    info.OnExecute(() =>
                    {
                        info.ShowHelp();
                        return 1;
                    }
                );
                }
            );
            // Registers the builder's services into the shared collection and builds a provider
            // from it. It hands that provider to resources for disposal at the end of Main, then
            // asks the builder for the command resolved from that provider.
            ICommand BuildCommand(ICommandBuilder builder, IServiceCollection services)
            {
                var provider = builder.ConfigureServices(services).BuildServiceProvider();
                resources.Add(provider);
                return builder.Build(provider);
            }
            app.Command("failover-standby",
                standbyCmd =>
                {
                    standbyCmd.Description = "Start a database in standby mode";
                    var dbArg = standbyCmd.AddDbArgument();
                    // The interval is optional, and the range check rejects negative numbers. When
                    // no interval is given, ParsedValue is 0, which the description defines as no
                    // automatic pumping.
                    var interval = standbyCmd.Argument<int>("interval", "Transaction log pumping interval in seconds. If zero or no interval is specified then no automatic pumping is performed")
                        .Accepts(v => v.Range(0, int.MaxValue));
                    standbyCmd.OnExecute(() =>
                    {
                        var dbOptions = new NativeDbToolInvocationOptions(dbArg.Value);
                        // The same start command as "start", here given the interval as a second
                        // argument.
                        var cmd = new StartDatabaseCliCommand(dbOptions, interval.ParsedValue);
                        cmd.Execute();
                    });
                });
            app.Command("failover-pump",
                pumpCmd =>
                {
                    pumpCmd.Description = "Order standby instance of the database to pump the transaction log";
                    var dbArg = pumpCmd.AddDbArgument();
                    // The cancellation token is discarded, and the task returned by Pump is what
                    // the command awaits.
                    pumpCmd.OnExecuteAsync(_ => Starcounter.Database.HostedService.Service.Pump(dbArg.Value));
                });
            app.Command("failover-activate",
                activateCmd =>
                {
                    activateCmd.Description = "Switch standby instance of the database into active mode";
                    var dbArg = activateCmd.AddDbArgument();
                    activateCmd.OnExecuteAsync(_ => Starcounter.Database.HostedService.Service.Activate(dbArg.Value));
                });

            // Running "star" with no command prints the top-level help and returns 1.
            app.OnExecute(() =>
            {
                app.ShowHelp();
                return 1;
            });

            // Only UnrecognizedCommandParsingException is caught here. Every other exception,
            // including other parse failures, propagates out of Main.
            try
            {
                return app.Execute(args);
            }
            catch (UnrecognizedCommandParsingException e)
            {
                console.Error.WriteLine(e.Message);

                // NearestMatches holds the known command names closest to the mistyped one, for
                // example "start" for "strat".
                if (e.NearestMatches.Any())
                {
                    console.Error.WriteLine();
                    console.Error.WriteLine("Most similar commands are");
                    foreach (var match in e.NearestMatches)
                    {
                        console.Error.WriteLine("  " + match);
                    }
                }

                // Exit code 1 signals the parse failure, the same value the help-only paths
                // return.
                return 1;
            }
        }
    }

    enum SqlExecutionKind
    {
        Dml,
        Ddl
    }
}
