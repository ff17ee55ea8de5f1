namespace Starcounter.Database.Abstractions
{
    /// <summary>
    /// The database context with the query processor behind it.
    /// </summary>
    public interface IInternalDatabaseContext : IDatabaseContext
    {
        IQueryProcessor QueryProcessor { get; }
    }
}
