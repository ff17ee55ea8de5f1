/*
 * Builds a proxy table in a database context from a table name, a table type id or a metadata raw
 * view.
 */
using Starcounter.Database;
using Metadata = Starcounter.Metadata;

namespace Starcounter.Tooling {
    public interface IProxyTableFactory<out TProxyTable>
        where TProxyTable : IProxyTable
    {
        TProxyTable CreateProxyTable(IDatabaseContext dbContext, string tableName);
        TProxyTable CreateProxyTable(IDatabaseContext dbContext, ushort tableTypeId);
        TProxyTable CreateProxyTable(IDatabaseContext dbContext, Metadata.RawView rawView);
    }
}
