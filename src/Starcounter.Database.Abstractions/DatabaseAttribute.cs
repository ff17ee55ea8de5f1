using System;

namespace Starcounter.Database {
    /// <summary>
    /// Marks database types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
    public sealed class DatabaseAttribute : Attribute {
    }
}
