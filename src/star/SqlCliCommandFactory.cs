/*
 * Chooses how the sql command runs. When STAR_REPL_MODE is unset or empty, it prepares to relaunch
 * the current program with the same arguments, that variable set to 1 and standard input
 * redirected, and returns a ChildProcessCliCommand for that process. In the relaunched process the
 * variable is set, so a SqlCliCommand runs the loop in-process.
 */
using McMaster.Extensions.CommandLineUtils;
using System.Diagnostics;
using System.IO;
using System;
using System.Reflection;

namespace DotnetStar
{
    internal static class SqlCliCommandFactory
    {
        public static ICommand CreateSqlCommand(string[] args, NamedDatabaseOptions options, IConsole console, ISqlValidator sqlValidator)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("STAR_REPL_MODE")))
            {
                var startInfo = new ProcessStartInfo();

                var process = Process.GetCurrentProcess().MainModule;

                // When the host executable is dotnet, the assembly path must come first. For
                // example, "dotnet star.dll sql db" becomes FileName dotnet with Arguments
                // "<star.dll path> sql db". A native executable instead gets only the arguments.
                if (Path.GetFileNameWithoutExtension(process.FileName).Equals("dotnet", StringComparison.OrdinalIgnoreCase))
                {
                    startInfo.Arguments = ArgumentEscaper.EscapeAndConcatenate(new[] { Assembly.GetExecutingAssembly().Location });
                }

                startInfo.RedirectStandardInput = true;
                startInfo.FileName = process.FileName;
                // When the host is not dotnet, Arguments is still null here, and appending to it
                // yields the escaped args with a leading space.
                startInfo.Arguments += $" {ArgumentEscaper.EscapeAndConcatenate(args)}";
                // The child sees this variable at the check above and runs SqlCliCommand instead
                // of relaunching again.
                startInfo.Environment.Add("STAR_REPL_MODE", "1");

                return new ChildProcessCliCommand(options, console, startInfo, sqlValidator);
            }

            return new SqlCliCommand(options, console);
        }
    }
}
