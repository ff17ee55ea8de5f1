/*
 * Describes a proxy table as a name plus its columns.
 */
using System.Collections.Generic;

namespace Starcounter.Tooling {
    public interface IProxyTable {
        string Name { get; }
        IEnumerable<IProxyColumn> Columns { get; }
    }
}
