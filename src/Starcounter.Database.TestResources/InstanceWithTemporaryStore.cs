/*
 * Creates a store in a directory, starts an instance on it, and returns both as one disposable,
 * along with the environment variables that describe that store. Start rejects a null or empty
 * directory or store id before doing any work. If creating or starting fails, whatever was already
 * made is disposed and the exception is rethrown.
 */
using System;
using Starcounter.Database.Bluestar;

namespace Starcounter.Database.TestResources
{
    /// <summary>
    /// A temporary store with a running instance.
    /// </summary>
    class InstanceWithTemporaryStore : IDisposable
    {
        private IDisposable store;
        private IDisposable instance;

        public static IDisposable Start(
            StarContext context,
            string directory,
            string storeId,
            out InstanceEnvironment environment)
        {
            if (string.IsNullOrEmpty(directory))
                throw new ArgumentNullException(nameof(directory));
            if (string.IsNullOrEmpty(storeId))
                throw new ArgumentNullException(nameof(storeId));

            var _ = new StarDatabaseFolder(directory);
            IDisposable tempStore = null;
            IDisposable tempInstance = null;

            try
            {
                tempStore = TemporaryStore.Create(context, directory, storeId);
                tempInstance = ScopedInstance.Start(context, directory, storeId);
                environment = new InstanceEnvironment(storeId, directory);

                return new InstanceWithTemporaryStore(tempStore, tempInstance);
            }
            catch
            {
                tempStore?.Dispose();
                tempInstance?.Dispose();
                throw;
            }
        }

        private InstanceWithTemporaryStore(IDisposable tempStore, IDisposable tempInstance)
        {
            store = tempStore;
            instance = tempInstance;
        }

        public void Dispose()
        {
            // The running instance is stopped before its store is deleted, which is the reverse of
            // the order they were made in.
            instance.Dispose();
            store.Dispose();
        }
    }
}
