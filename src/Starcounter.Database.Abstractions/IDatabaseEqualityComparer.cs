using System.Collections.Generic;

namespace Starcounter.Database
{
    /// <summary>
    /// Compares database objects by identity.
    /// </summary>
    public interface IDatabaseEqualityComparer : IEqualityComparer<object>
    {
    }
}
