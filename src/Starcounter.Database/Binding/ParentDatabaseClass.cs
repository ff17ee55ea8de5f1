/*
 * Abstract class declaring one abstract long property, with only a protected parameterless
 * constructor.
 */
using Starcounter.Database.Abstractions;
using Starcounter.Database.Data;

namespace Starcounter.Database.Binding
{
    internal abstract class ParentDatabaseClass
    {
        public abstract long PropLong { get; set; }

        protected ParentDatabaseClass()
        {
        }
    }
}
