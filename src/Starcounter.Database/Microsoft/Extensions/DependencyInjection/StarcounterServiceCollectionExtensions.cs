/*
 * Registers the Starcounter database stack in a dependency-injection container from a single
 * connection string. AddStarcounter parses the string, then adds the core, hosting and
 * runtime-dependent services. The database services are singletons, built the first time they are
 * resolved. They form a chain: provision options come from the connection string, the engine
 * creates, starts or waits for the instance, and the connection opens it. RuntimeContext then
 * binds types before the proxy factories, the transactor or the DDL executor become available.
 */
#nullable disable


using System;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Starcounter.BluestarFFI;
using Starcounter.BluestarFFI.ScCore;
using Starcounter.Database;
using Starcounter.Database.Abstractions;
using Starcounter.Database.Bluestar;
using Starcounter.Database.Bluestar.Abstractions;
using Starcounter.Database.Binding;
using Starcounter.Database.ChangeTracking;
using Starcounter.Database.Data;
using Starcounter.Database.Hosting;
using Starcounter.Database.Hosting.Abstractions;
using Starcounter.Database.Logging;
using Starcounter.Database.Level1QPBridge;
using Starcounter.ErrorCodes;
using Starcounter.QueryProcessor;

namespace Microsoft.Extensions.DependencyInjection
{
  public static class StarcounterServiceCollectionExtensions
  {
    /// <summary>
    /// Adds Starcounter to a <see cref="IServiceCollection"/>.
    /// </summary>
    /// <param name="services">The <see cref="IServiceCollection" /> to add the services to.</param>
    /// <param name="connectionString">The connection string.</param>
    /// <returns>The <paramref name="services"/> so that additional calls can be chained.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="services" /> is <see langword="null" />.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="connectionString" /> is <see langword="null" />, whitespace, or <see cref="string.Empty"/>.</exception>
    public static IServiceCollection AddStarcounter(this IServiceCollection services,
      string connectionString)
    {
      if (services is null)
        throw new ArgumentNullException(nameof(services));
      // This check is stricter than ConnectionString.Parse, which rejects only null or empty
      // input, so a whitespace-only string is also rejected here.
      if (string.IsNullOrWhiteSpace(connectionString))
        throw new ArgumentNullException(nameof(connectionString));

      ErrorCode.SetExceptionFactory(new DatabaseExceptionFactory());
      // The string is split into properties now, so malformed syntax throws during registration. A
      // missing Database, or an unparsable mode or count, fails only when the options or the
      // database info are first resolved.
      services.AddSingleton(ConnectionString.Parse(connectionString));

      AddStarcounterCoreServices(services);
      AddStarcounterHostingServices(services);
      AddStarcounterRuntimeDependentServices(services);

      return services;
    }

    private static IServiceCollection AddStarcounterCoreServices(this IServiceCollection services)
    {
      // Logging and diagnostic
      services.TryAddSingleton<ILoggerFactory, NopLogger.Factory>();

      // Database
      services.AddSingleton<DatabaseProvisionOptionsFactory>();
      // OpenMode decides here whether creation options are passed on. With ConnectIfExists they
      // are null, so a missing database throws instead of being created.
      services.AddSingleton<DatabaseProvisionOptions>(sp => sp.GetRequiredService<DatabaseProvisionOptionsFactory>().CreateOptions());
      services.Configure<DatabaseCreationOptions>(o =>
      {
        // This is used only when a database is created. Existing stores report their own collation
        // through the environment provider.
        o.Collation = "en-GB-CI-AS"; // If database does not exist
      });

      // Types / Proxies
      services.Configure<ProxyGenerationOptions>(o => o.DefaultModuleBuilder = ModuleBuilderFactory.CreateDefault());

      services.PostConfigure<TypeBindingOptions>(o =>
      {
        if (o.IsIndicatingDefault)
          o.Types = o.DefaultTypes; // Resolve to defaults
      });

      // Native
      services.AddSingleton(_ => StarContext.CreateFromNativeAssets());
      services.AddSingleton<DbUuidGenerator>();

      // Instances
      services.AddSingleton<IDatabaseInfo, DirectoryBasedDatabaseInfo>();
      services.AddSingleton<IDatabaseInstanceProvider, DatabaseByNameInstanceProvider>();
      services.AddSingleton<StartCommand>();
      // Its constructor starts the instance or waits for it. Dispose kills the process only if
      // this engine started it under StopMode IfWeStarted.
      services.AddSingleton<IDatabaseEngine, DatabaseEngine>();
      services.AddSingleton<IInstanceConnection, EngineBasedInstanceConnection>();
      return services;
    }

    private static IServiceCollection AddStarcounterHostingServices(this IServiceCollection services)
    {
      // Type binding
      services.AddSingleton<TypeBinderFacade>();

      services.AddSingleton<RuntimeDatabaseEnvironmentProvider>();
      services.AddSingleton<IDatabaseEnvironment>(sp => sp.GetRequiredService<RuntimeDatabaseEnvironmentProvider>().GetEnvironment());

      services.AddSingleton<IStaticCrudDependencies, CrudDependencies>();
      // Its constructor sets the static CRUD dependencies, fills the context pool, runs metadata
      // creation and binds types. This happens once, when the first dependent service is resolved.
      services.AddSingleton<RuntimeContext>();
      return services;
    }

    private static IServiceCollection AddStarcounterRuntimeDependentServices(this IServiceCollection services)
    {
      services.AddSingleton<IDatabaseEqualityComparer, DatabaseEqualityComparer>();

      services.AddSingleton<IDatabaseObjectContext, DbImpl>();
      services.AddSingleton<IQueryProcessor, Level1BridgeQueryProcessor>();
      services.AddSingleton<ISqlContext, SqlContextOverQueryProcessor>();
      services.AddSingleton<IChangeTracker, ChangeTracker>();
      services.AddSingleton<IInternalDatabaseContext, CompositeDatabase>();
      services.AddSingleton<ITransact, TransactImpl>();
      // Resolving the proxy factories triggers all RuntimeContext initialization first.
      services.AddSingleton<IProxyFactoryRepository>(sp => sp.GetRequiredService<RuntimeContext>().ProxyFactories);
      services.AddSingleton<ITransactor, RuntimeDependentTransactor>();
      services.AddSingleton<IDdlExecutor, SqlProcessorBasedDdlExecutor>();
      return services;
    }
  }
}
