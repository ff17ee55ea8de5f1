using Starcounter.Database.Bluestar;

namespace Starcounter.Database.Hosting
{
  /// <summary>
  /// Options derived from <see cref="Hosting.ConnectionString"/>.
  /// </summary>
  /// <remarks>This class is meant to facilitate "automatic" provisioning, repeatedly  connecting and creating the database when missing and not disallowed etc.</remarks>
  internal class DatabaseProvisionOptions
  {
    /// <summary>
    /// Creation options when provisioning a new database. Null if <see cref="Hosting.ConnectionString.OpenMode" /> equals
    /// <see cref="DatabaseOpenMode.ConnectIfExists"/>.
    /// </summary>
    public DatabaseCreationOptions CreationOptions { get; set; }
    /// <summary>
    /// Start mode.
    /// </summary>
    public DatabaseStartMode StartMode { get; set; }
    /// <summary>
    /// True iff the database should be automatically started at some point.
    /// </summary>
    public bool ShouldAutoStart => StartMode == DatabaseStartMode.StartExclusive
      || StartMode == DatabaseStartMode.StartIfNotRunning;
    /// <summary>
    /// Stop mode.
    /// </summary>
    public DatabaseStopMode StopMode { get; set; }
    /// <summary>
    /// Number of database contexts.
    /// </summary>
    public uint ContextCount { get; set; }
  }
}
