using System;
using Starcounter.Database.Bluestar;
using Starcounter.Database.Hosting.Abstractions;

namespace Starcounter.Database.Hosting
{
  /// <summary>
  /// Gets a database environment.
  /// </summary>
  internal class RuntimeDatabaseEnvironmentProvider
  {
    /// <summary>
    /// Database info.
    /// </summary>
    private readonly IDatabaseInfo info;
    /// <summary>
    /// Instance info.
    /// </summary>
    private readonly IInstanceConnection connection;

    /// <summary>
    /// Read storage info used for the environment.
    /// </summary>
    public Func<NamedDatabase, DataStoreInfo> StorageInfoReader { get; set; }

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="databaseInfo">Provisioning info.</param>
    /// <param name="instanceConnection">Instance info.</param>
    public RuntimeDatabaseEnvironmentProvider(IDatabaseInfo databaseInfo,
      IInstanceConnection instanceConnection)
    {
      this.info = databaseInfo ?? throw new ArgumentNullException(nameof(databaseInfo));
      this.connection = instanceConnection ?? throw new ArgumentNullException(nameof(instanceConnection));

      // Replaceable, so the environment can be built without reading the configuration file, for
      // example in tests.
      this.StorageInfoReader = db => 
        DataStoreInfo.FromStoreConfiguration(db.DatabaseFolder.GetDatabaseConfigFilePath(db.Name));
    }

    /// <summary>
    /// Gets the database environment.
    /// </summary>
    /// <returns>The environment.</returns>
    public IDatabaseEnvironment GetEnvironment()
    {
      var db = info.Database;
      var storeInfo = StorageInfoReader(db);
      // Collation comes from the stored database configuration, not from creation options, so an
      // existing database keeps its own.
      var collation = DbCollation.FromFileName(storeInfo.Collation);

      return new Environment
      {
        DataDirectory = db.DatabaseFolder.FullPath,
        ContextCount = connection.ContextCount,
        Collation = collation.Name,
        FirstObjectId = storeInfo.FirstObjectNo,
        LastObjectId = storeInfo.LastObjectNo
      };
    }

    /// <summary>
    /// Implementation of <see cref="IDatabaseEnvironment"/> based on "runtime only" data rather than configuration.
    /// </summary>
    private class Environment : IDatabaseEnvironment
    {
      /// <inheritdoc cref="IDatabaseEnvironment.DataDirectory"/>
      public string DataDirectory { get; set; }
      /// <inheritdoc cref="IDatabaseEnvironment.ContextCount"/>
      public uint ContextCount { get; set; }
      /// <inheritdoc cref="IDatabaseEnvironment.Collation"/>
      public string Collation { get; set; }
      /// <inheritdoc cref="IDatabaseEnvironment.FirstObjectId"/>
      public ulong FirstObjectId { get; set; }
      /// <inheritdoc cref="IDatabaseEnvironment.LastObjectId"/>
      public ulong LastObjectId { get; set; }
    }
  }
}
