/*
 * Creates a store with a create command in a database folder and, when disposed, deletes it again
 * unless deletion was turned off at creation. Deletion is retried on IOException with a sleep
 * between attempts, so a store whose files are still briefly in use can still be removed.
 */
using System;
using System.IO;
using System.Threading;
using Starcounter.Database.Bluestar;

namespace Starcounter.Database.TestResources
{
    /// <summary>
    /// Creates a temporary store and deletes all it's data when disposed.
    /// </summary>
    class TemporaryStore : IDisposable
    {
        readonly StarContext context;
        readonly StarDatabaseFolder databaseFolder;
        readonly string storeId;
        readonly bool deleteWhenDisposed;

        public static IDisposable Create(
            StarContext starContext,
            string databaseDirectory,
            string storeId,
            bool deleteOnDispose = true)
        {
            var starDatabaseFolder = new StarDatabaseFolder(databaseDirectory);
            var createCommand = new CreateCommand(starContext);
            createCommand.Execute(starDatabaseFolder, storeId, DatabaseCreationOptions.Default);

            return new TemporaryStore(starContext, starDatabaseFolder, storeId, deleteOnDispose);
        }

        private TemporaryStore(
            StarContext starContext, 
            StarDatabaseFolder starDatabaseFolder, 
            string id, 
            bool deleteOnDispose)
        {
            this.context = starContext;
            this.databaseFolder = starDatabaseFolder;
            this.storeId = id;
            this.deleteWhenDisposed = deleteOnDispose;
        }

        void IDisposable.Dispose()
        {
            // With deleteOnDispose set to false, disposing leaves the store and its data in place.
            if (deleteWhenDisposed)
            {
                DeleteStoreWithRetries(databaseFolder, storeId);
            }
        }

        /// <summary>
        /// The count is decremented before each attempt, so the default of 10 gives ten attempts.
        /// The first nine IOExceptions each sleep 100 ms and the tenth is rethrown. Other
        /// exceptions are not caught.
        /// </summary>
        private static bool DeleteStoreWithRetries(StarDatabaseFolder databaseFolder, string storeId, int retries = 10)
        {
            while (true)
            {
                retries--;
                try
                {
                    return databaseFolder.DeleteStore(storeId);
                }
                catch (IOException)
                {
                    if (retries == 0)
                        throw;

                    Thread.Sleep(100);
                }
            }
        }
    }
}
