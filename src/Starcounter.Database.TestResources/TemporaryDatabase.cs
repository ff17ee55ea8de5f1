using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Starcounter.Database.Binding;
using Starcounter.Database.Bluestar;

namespace Starcounter.Database.TestResources
{
    /// <summary>
    /// Maintains a complete database, disposing of it's resources when disposed.
    /// </summary>
    public class TemporaryDatabase : IDisposable
    {
        OrderedDisposal disposables;
        public IServiceProvider Services { get; }

        /// <summary>
        /// Provides a complete database, set and ready to go.
        /// </summary>
        /// <param name="contextCount">The number of connections supported by the instance.</param>
        /// <param name="serviceConfigurator">A function used for decorating the service collection before it's built.</param>
        public TemporaryDatabase(uint contextCount = 0, Action<IServiceCollection> serviceConfigurator = null)
        {
            // Collects resources in creation order so they can be released together on failure or
            // disposal.
            var objectsToDelete = new OrderedDisposal();
            var directory = new TempDirectory();
            objectsToDelete.Add(directory);
            // The store lives in a subfolder, so deleting the outer temp folder also removes
            // anything the store leaves behind.
            var dbDir = Path.Combine(directory.FullPath, "temp");
            Directory.CreateDirectory(dbDir);

            try
            {
                var temporaryStore = InstanceWithTemporaryStore.Start(
                    StarRuntimeContextExtensions.ContextFromExecutingAssembly(),
                    dbDir, 
                    "temp", 
                    out var environment);

                objectsToDelete.Add(temporaryStore);

                // A contextCount of 0 omits ContextCount, leaving the default; for example 4 gives
                // "Database=<dir>;ContextCount=4".
                var connectionString = "Database=" + dbDir;
                if (contextCount > 0)
                    connectionString += string.Format(";ContextCount={0}", contextCount);

                var services = new ServiceCollection()
                    .AddStarcounter(connectionString)
                    .Configure<TypeBindingOptions>(o => 
                    { 
                        // Runs when the options are resolved, not during construction, so
                        // overrides of ProvideDatabaseTypes are called on a fully built object.
                        var types = ProvideDatabaseTypes();
                        if (types != null)
                            o.Types = types.Where(t => TypeSponsor.IsDatabaseType(t));
                } );

                // Caller hook runs last, so it can replace any registration made above.
                serviceConfigurator?.Invoke(services);
                
                var provider = services.BuildServiceProvider();
                objectsToDelete.Add(provider);

                Services = provider;
                // Assigned only after everything succeeded; on failure every collected resource is
                // disposed and the exception rethrown.
                disposables = objectsToDelete;
            }
            catch
            {
                objectsToDelete.Dispose();
                throw;
            }
        }

        public void Dispose()
        {   
            // Set null on first call to mark as already disposed
            Interlocked.Exchange(ref disposables, null)?.Dispose();
        }

        /// <summary>
        /// The database types to bind when starting up.
        /// </summary>
        /// <returns>Type to generate code bindings for.</returns>
        protected virtual IEnumerable<Type> ProvideDatabaseTypes()
        {
            // Null means no type list is set for binding.
            return null;
        }
    }
}
