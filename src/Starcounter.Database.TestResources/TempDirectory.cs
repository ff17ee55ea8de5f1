using System;
using System.IO;
using System.Threading;

namespace Starcounter.Database.TestResources
{
    class TempDirectory : IDisposable
    {
        public readonly string FullPath;
        public readonly string Name;
        bool _deleteOnDispose;

        /// <summary>
        /// With no parent the folder goes under the system temp path, named by a random file name.
        /// </summary>
        public TempDirectory(string parentPath = null)
        {
            Name = Path.GetRandomFileName();
            FullPath = Path.Combine(parentPath ?? Path.GetTempPath(), Name);

            if (File.Exists(FullPath))
                throw new IOException(FullPath);

            // Only a folder this instance created is deleted on dispose; an existing one is left
            // alone.
            if (!Directory.Exists(FullPath))
            {
                _deleteOnDispose = true;
                Directory.CreateDirectory(FullPath);
            }
        }

        public void Dispose()
        {
            if (_deleteOnDispose)
            {
                // Cleared first so a second Dispose does nothing.
                _deleteOnDispose = false;

                // Windows is slow with deleting files, triggering the
                // "directory not empty" exception. Retry a limited number of times.
                for (var retriesLeft = 10; retriesLeft > 0; retriesLeft--)
                {
                    // Stops retrying once a previous attempt has removed the folder. After ten
                    // failed attempts the folder is left in place without an exception.
                    if (!Directory.Exists(FullPath))
                        break;

                    // Some files might be read only, making Directory.Delete throw an IOException
                    try { Directory.Delete(FullPath, true); }
                    catch (IOException) { Thread.Sleep(1000); }
                }
            }
        }
    }
}
