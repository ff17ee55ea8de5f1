namespace Starcounter.Database.Abstractions {
    /// <summary>
    /// Provides access to context from a database object.
    /// </summary>
    public interface IDatabaseContextAware {
        /// <summary>
        /// DbProxy.GetContext reads this property to reach the context behind a proxy object.
        /// </summary>
        IDatabaseContext Context { get; }
    }
}
