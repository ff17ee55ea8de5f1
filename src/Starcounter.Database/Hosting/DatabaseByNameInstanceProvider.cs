using System;
using Starcounter.Database.Bluestar;
using Starcounter.Database.Bluestar.Abstractions;
using Starcounter.Database.Hosting.Abstractions;
using Starcounter.ErrorCodes;

namespace Starcounter.Database.Hosting
{
  /// <summary>
  /// Treats <see cref="Hosting.ConnectionString.Database"/> as an entirely local database by name ("bankdata" for example).
  /// </summary>
  internal class DatabaseByNameInstanceProvider : IDatabaseInstanceProvider
  {
    /// <summary>
    /// Error code raised when the named database does not exist.
    /// </summary>
    private const uint DatabaseNameNotFoundError = 10002;

    /// <summary>
    /// Provisioning info.
    /// </summary>
    private readonly IDatabaseInfo info;

    /// <summary>
    /// Provisioning options.
    /// </summary>
    private readonly DatabaseProvisionOptions options;

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="databaseInfo">Provisioning/directory info.</param>
    /// <param name="provisionOptions">Provisioning options.</param>
    public DatabaseByNameInstanceProvider(
      IDatabaseInfo databaseInfo,
      DatabaseProvisionOptions provisionOptions)
    {
      this.info = databaseInfo ?? throw new ArgumentNullException(nameof(databaseInfo));
      this.options = provisionOptions ?? throw new ArgumentNullException(nameof(provisionOptions));
    }

    /// <inheritdoc cref="IDatabaseInstanceProvider.ProvideInstance" />
    public SystemInstanceInfo ProvideInstance()
    {
      var db = info.Database;
      // Creation is attempted only when the database is missing and OpenMode allowed creation;
      // CreationOptions is null for ConnectIfExists.
      if (!db.Exists && !(options.CreationOptions is null))
      {
        CreateDatabase();
      }

      // Checked again after creation, so a creation that leaves no database still throws rather
      // than returning instance info.
      if (!db.Exists)
        throw ErrorCode.ToException(DatabaseNameNotFoundError, $"Database {db.ResolvedFrom} not found");

      return info.GenerateInstanceInfo();
    }

    /// <summary>
    /// Invokes the command get the database created.
    /// </summary>
    protected virtual void CreateDatabase()
    {
      // The folder is created first, so the create command always receives an existing directory.
      var dir = info.Database.DatabaseFolder;
      if (!System.IO.Directory.Exists(dir.FullPath))
        System.IO.Directory.CreateDirectory(dir.FullPath);

      var cmd = new CreateCommand(info.StarContext);
      cmd.Execute(dir, info.Database.Name, options.CreationOptions);
    }
  }
}
