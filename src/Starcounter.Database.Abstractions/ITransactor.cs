using Starcounter.Database.Abstractions;

namespace Starcounter.Database
{
    /// <summary>
    /// The service that runs code in database transactions.
    /// </summary>
    public interface ITransactor : ITransact
    {
    }
}
