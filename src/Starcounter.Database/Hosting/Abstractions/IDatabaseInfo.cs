/*
 * Describes a database by its StarContext and NamedDatabase, and can generate a
 * SystemInstanceInfo.
 */
using Starcounter.Database.Bluestar;
using Starcounter.Database.Bluestar.Abstractions;
namespace Starcounter.Database.Hosting.Abstractions
{
    interface IDatabaseInfo
    {
        StarContext StarContext { get; }
        NamedDatabase Database { get; }
        SystemInstanceInfo GenerateInstanceInfo();
    }

}
