using Starcounter.Database.ChangeTracking;

namespace Starcounter.Database
{
    /// <summary>
    /// The database as a transaction's code sees it: objects, SQL and the changes made so far.
    /// </summary>
    public interface IDatabaseContext : IDatabaseObjectContext, ISqlContext
    {
        IChangeTracker ChangeTracker { get; }
    }
}
