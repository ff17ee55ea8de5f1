using Starcounter.Database.Bluestar.Abstractions;

namespace Starcounter.Database.Hosting.Abstractions
{
    /// <summary>
    /// Provides the engine instance of the configured database, creating the database when the
    /// options allow it.
    /// </summary>
    interface IDatabaseInstanceProvider
    {
        SystemInstanceInfo ProvideInstance();
    }
}
