using System;
using Starcounter.Database.Bluestar;
using Starcounter.Database.Bluestar.Abstractions;
using Starcounter.Database.Hosting.Abstractions;

namespace Starcounter.Database.Hosting
{
  /// <summary>
  /// Database info based on <see cref="Environment.CurrentDirectory"/>.
  /// </summary>
  internal class DirectoryBasedDatabaseInfo : IDatabaseInfo
  {
    /// <inheritdoc cref="IDatabaseInfo.StarContext" />
    public StarContext StarContext { get; }

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="connectionString">Parsed original connection string</param>
    /// <exception cref="ArgumentNullException">Any argument is null.</exception>
    public DirectoryBasedDatabaseInfo( StarContext starContext, DbUuidGenerator uuidGenerator, ConnectionString connectionString)
    {
      if (connectionString is null)
        throw new ArgumentNullException(nameof(connectionString));

      StarContext = starContext ?? throw new ArgumentNullException(nameof(starContext));
      this.idGenerator = uuidGenerator ?? throw new ArgumentNullException(nameof(uuidGenerator));
      // The database name is resolved against the current directory when this object is
      // constructed. A later change of directory does not move it.
      this.Database = NamedDatabase.FromDirectoryPath(new FullPathResolver(Environment.CurrentDirectory), connectionString.Database);
    }

    /// <summary>
    /// Generator for fixed <see cref="SystemInstanceInfo.Uuid"/> for <see cref="Database.Id"/>.
    /// </summary>
    private readonly DbUuidGenerator idGenerator;

    /// <inheritdoc cref="IDatabaseInfo.Database" />
    public NamedDatabase Database { get; }

    /// <inheritdoc cref="IDatabaseInfo.GenerateInstanceInfo" />
    public SystemInstanceInfo GenerateInstanceInfo()
    {
      // The UUID is derived from the database id, so the same database always yields the same
      // instance UUID.
      return new SystemInstanceInfo(
        idGenerator.Generate(StarContext, Database.Id),
        Database.ResolvedFrom);
    }
  }
}
