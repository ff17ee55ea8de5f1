using Starcounter.Database.Bluestar;

namespace Starcounter.Database.TestResources
{
    /// <summary>
    /// Central point for obtaining the native runtime context used by the test database.
    /// </summary>
    static class StarRuntimeContextExtensions
    {
        /// <summary>
        /// Creates a context from the native assets.
        /// </summary>
        public static StarContext ContextFromExecutingAssembly()
        {
            return StarContext.CreateFromNativeAssets();
        }
    }
}
