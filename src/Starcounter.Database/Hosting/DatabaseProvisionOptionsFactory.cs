using System;
using Microsoft.Extensions.Options;
using Starcounter.Database.Bluestar;

namespace Starcounter.Database.Hosting
{
  /// <summary>
  /// Creates <see cref="DatabaseProvisionOptions"/> from the associated <see cref="Hosting.ConnectionString"/>.
  /// </summary>
  /// <remarks>Meant to be singleton hosted.</remarks>
  internal class DatabaseProvisionOptionsFactory
  {
    /// <summary>
    /// The parsed connection string containing all the provisioning configurations.
    /// </summary>
    private readonly ConnectionString connectionString;
    /// <summary>
    /// Creation configurations.
    /// </summary>
    private readonly DatabaseCreationOptions creationOptions;

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="databaseConnectionString">Parsed connection string</param>
    /// <param name="databaseCreationOptions">Database creation configurations.</param>
    /// <exception cref="ArgumentNullException">Any argument is null.</exception>
    public DatabaseProvisionOptionsFactory(ConnectionString databaseConnectionString, IOptions<DatabaseCreationOptions> databaseCreationOptions)
    {
      this.connectionString = databaseConnectionString ?? throw new ArgumentNullException(nameof(databaseConnectionString));
      this.creationOptions = databaseCreationOptions?.Value ?? throw new ArgumentNullException(nameof(databaseCreationOptions));
    }

    /// <summary>
    /// Creates a new instance of <see cref="DatabaseProvisionOptions"/> populated from the creation configurations and the <see cref="connectionString"/>.
    /// </summary>
    /// <returns>A new instance.</returns>
    public DatabaseProvisionOptions CreateOptions()
    {
      // Each call builds a new instance, and the connection-string properties are parsed again on
      // every call, so format errors surface here.
      return new DatabaseProvisionOptions
      {
        CreationOptions = connectionString.OpenMode == DatabaseOpenMode.CreateIfNotExists ? creationOptions : null,
        StartMode = connectionString.StartMode,
        StopMode = connectionString.StopMode,
        ContextCount = connectionString.ContextCount
      };
    }
  }
}
