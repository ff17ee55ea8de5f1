using System.Collections.Generic;

namespace Starcounter.Database.ChangeTracking
{
    /// <summary>
    /// The objects that the current transaction has inserted, updated or deleted.
    /// </summary>
    public interface IChangeTracker
    {
        IEnumerable<Change> Changes { get; }
    }

    public enum ChangeType
    {
        Insert = 1,
        Update = 2,
        Delete = 3
    }

    public struct Change
    {
        public ulong Oid;

        public ChangeType Type;
    }
}
