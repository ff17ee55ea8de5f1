/*
 * Each read of Changes builds an iterator over the transaction context current at that moment.
 */
using Starcounter.Database.ChangeTracking;
using System.Collections.Generic;

namespace Starcounter.Database.Data
{
    internal class ChangeTracker : IChangeTracker
    {
        public IEnumerable<Change> Changes => new ChangeIterator(Transaction.CurrentContextHandle);
    }
}
