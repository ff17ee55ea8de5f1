// Stand-in for the managed engine API: where the native engine stand-in lies.
using System;
using System.IO;

namespace Starcounter.Database.Bluestar
{
    public class StarContext
    {
        public string EngineDirectory { get; }

        public string EngineExecutable => Path.Combine(EngineDirectory, "star-engine");

        private StarContext(string engineDirectory)
        {
            EngineDirectory = engineDirectory;
        }

        /// <summary>
        /// The native assets ship next to this assembly.
        /// </summary>
        public static StarContext CreateFromNativeAssets()
        {
            return new StarContext(Path.GetDirectoryName(typeof(StarContext).Assembly.Location) ?? AppContext.BaseDirectory);
        }
    }
}
