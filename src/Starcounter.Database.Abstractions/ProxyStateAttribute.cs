using System;

namespace Starcounter.Database {
    /// <summary>
    /// Marks a field or property of a database class as state of the proxy object only, kept in
    /// memory and not stored in the database.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ProxyStateAttribute : Attribute {
    }
}
