/*
 * Describes one proxy table column by name, type name and nullability.
 */
namespace Starcounter.Tooling {
    public interface IProxyColumn {
        string Name { get; }
        string DataTypeName { get; }
        bool Nullable { get; }
    }
}
