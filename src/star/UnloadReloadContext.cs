using McMaster.Extensions.CommandLineUtils;
using System;

namespace DotnetStar
{
  /// <summary>
  /// Holds the database path, dump file path and console for a dump or reload run; none of the
  /// three may be null.
  /// </summary>
  internal class UnloadReloadContext
  {
    /// <summary>
    /// The name of the commandline parameter for naming the database.
    /// Example: star --database databasename1
    /// </summary>
    public const string DumpDatabaseArgument = "--database";

    /// <summary>
    /// The name of the commandline parameter for naming the dump file.
    /// Example: star --file dumpfile1
    /// </summary>
    public const string DumpFileArgument = "--file";

    public IConsole Console { get; }

    public string DatabasePath { get; }

    public string FilePath { get; }

    public UnloadReloadContext(string databasePath, string filePathName, IConsole console)
    {
      this.DatabasePath = databasePath ?? throw new ArgumentNullException(nameof(databasePath));
      this.FilePath = filePathName ?? throw new ArgumentNullException(nameof(filePathName));
      this.Console = console ?? throw new ArgumentNullException(nameof(console));
    }
  }
}
