/*
 * Launches an instance process for a store in a database folder and ties the process's lifetime to
 * a disposable handle that ends it.
 */
using System;
using System.Diagnostics;
using Starcounter.Database.Bluestar;

namespace Starcounter.Database.TestResources
{
    /// <summary>
    /// Provides a store instance context and cleans up when disposed.
    /// </summary>
    class ScopedInstance : IDisposable
    {
        readonly Process process;

        public static IDisposable Start(
            StarContext starContext,
            string databaseDirectory,
            string storeId)
        {
            var databaseFolder = new StarDatabaseFolder(databaseDirectory);
            var startCommand = new StartCommand(starContext, new DbUuidGenerator());
            var p = startCommand.Execute(databaseFolder, storeId, false, out _); // Do not restore

            return new ScopedInstance(p);
        }

        private ScopedInstance(Process p)
        {
            process = p;
        }

        void IDisposable.Dispose()
        {
            // WaitForExit after Kill makes sure the process has fully ended before Dispose
            // returns, so the store it used can be deleted afterwards.
            process.Kill();
            process.WaitForExit();
            process.Dispose();
        }
    }
}
