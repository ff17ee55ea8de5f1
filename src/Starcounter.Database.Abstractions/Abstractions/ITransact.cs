using System;
using System.Threading.Tasks;

namespace Starcounter.Database.Abstractions {
    /// <summary>
    /// Support for simple transactions.
    /// </summary>
    /// <remarks>
    /// Transaction providing is very simple and should only be used for
    /// simple data manipulations that rarely conflicts with others.
    /// </remarks>
    public interface ITransact {
        /// <summary>
        /// Perform a transaction.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="options"></param>
        void Transact(Action<IDatabaseContext> action, TransactOptions options = null);

        /// <summary>
        /// Perform a transaction with result.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="function"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        T Transact<T>(Func<IDatabaseContext, T> function, TransactOptions options = null);

        /// <summary>
        /// Asynchronous transaction.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        Task TransactAsync(Action<IDatabaseContext> action, TransactOptions options = null);

        /// <summary>
        /// Asynchronous transaction with result.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="function"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        Task<T> TransactAsync<T>(Func<IDatabaseContext, T> function, TransactOptions options = null);

        /// <summary>
        /// Asynchronous transaction with async function.
        /// </summary>
        /// <param name="function"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        Task TransactAsync(Func<IDatabaseContext, Task> function, TransactOptions options = null);

        /// <summary>
        /// Asynchronous transaction with result and async function.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="function"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        Task<T> TransactAsync<T>(Func<IDatabaseContext, Task<T>> function, TransactOptions options = null);

        /// <summary>
        /// Perform a transaction.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        /// <remarks>
        /// This method will return true if transact is successful or false if the transaction was aborted
        /// due to a conflict with another transaction.
        /// </remarks>
        bool TryTransact(Action<IDatabaseContext> action, TransactOptions options = null);
    }
}
