/*
 * Adds the native context used to run database tools; unless replaced, each instance creates its
 * own from native assets.
 */
using Starcounter.Database.Bluestar;

namespace DotnetStar
{
    internal class NativeDbToolInvocationOptions : NamedDatabaseOptions
    {
        public StarContext Context { get; set; } = StarContext.CreateFromNativeAssets();

        public NativeDbToolInvocationOptions(string databaseDirectory) : base(databaseDirectory) { }
    }
}
