/*
 * Runs caller code inside a new database transaction on a context chosen by Context.RunOnAny or
 * RunOnAnyAsync, and commits when the code finishes. The synchronous and synchronous-delegate
 * async forms create, run and commit within one context call. The Task-returning forms keep the
 * transaction open after the context call returns: they await the caller's task, then commit, and
 * dispose the transaction in finally.
 */
using Starcounter.Database.Abstractions;
using System;
using System.Threading.Tasks;

namespace Starcounter.Database.Data
{
    internal class TransactImpl : ITransact
    {
        public void Transact(Action<IDatabaseContext> action, TransactOptions options = null)
        {
            // If action throws, Commit is skipped and the transaction is still disposed by the
            // using block.
            Context.RunOnAny(() =>
            {
                using (var tx = Transaction.Create(options: options))
                {
                    tx.Run(action);
                    tx.Commit();
                }
            });
        }

        public T Transact<T>(Func<IDatabaseContext, T> function, TransactOptions options = null)
        {
            // The closure assigns the result on the context; it stays default(T) if the
            // transaction fails before Run returns.
            var result = default(T);
            Context.RunOnAny(() =>
            {
                using (var tx = Transaction.Create(options: options))
                {
                    result = tx.Run(function);
                    tx.Commit();
                }
            });
            return result;
        }

        public bool TryTransact(Action<IDatabaseContext> action, TransactOptions options = null)
        {
            try
            {
                Transact(action, options);
                return true;
            }
            catch (TransactionConflictAbortException)
            {
                return false;
            }
        }

        public async Task TransactAsync(Action<IDatabaseContext> action, TransactOptions options = null)
        {
            TaskCompletionSource<uint> commit = null;
            await Context.RunOnAnyAsync(() =>
            {
                using (var tx = Transaction.Create(options: options))
                {
                    tx.Run(db =>
                    {
                        action(db);
                        // The commit is started inside Run and hands back a completion source;
                        // finishing it is awaited later, outside the context.
                        commit = tx.CommitImpl();
                    });
                }
            }).ConfigureAwait(false);
            // The transaction has already been disposed here; only the pending commit is still
            // awaited.
            await Transaction.FinishCommitAsync(commit).ConfigureAwait(false);
        }

        public async Task<T> TransactAsync<T>(Func<IDatabaseContext, T> function, TransactOptions options = null)
        {
            var result = default(T);
            TaskCompletionSource<uint> commit = null;
            await Context.RunOnAnyAsync(() =>
            {
                using (var tx = Transaction.Create(options: options))
                {
                    result = tx.Run(db =>
                    {
                        var value = function(db);
                        commit = tx.CommitImpl();
                        return value;
                    });
                }
            }).ConfigureAwait(false);
            await Transaction.FinishCommitAsync(commit).ConfigureAwait(false);
            return result;
        }

        public async Task TransactAsync(Func<IDatabaseContext, Task> function, TransactOptions options = null)
        {
            // Declared outside try so that finally can dispose a transaction created within the
            // context callback.
            Transaction t = null;
            try
            {
                Task task = null;
                await Context.RunOnAnyAsync(() =>
                {
                    t = Transaction.Create(options: options);
                    t.Run(db =>
                    {
                        task = function(db);
                    });
                }).ConfigureAwait(false);
                // The caller's task runs to completion after the context call has returned; the
                // commit happens only once it succeeds.
                await task.ConfigureAwait(false);
                await t.CommitAsync().ConfigureAwait(false);
            }
            finally
            {
                // Runs on success and on failure alike; t is null only when Transaction.Create did
                // not complete.
                if (t != null) await t.DisposeAsync().ConfigureAwait(false);
            }
        }

        public async Task<T> TransactAsync<T>(Func<IDatabaseContext, Task<T>> function, TransactOptions options = null)
        {
            Transaction t = null;
            try
            {
                Task<T> userTask = null;
                await Context.RunOnAnyAsync(() =>
                {
                    t = Transaction.Create(options: options);
                    t.Run(db =>
                    {
                        userTask = function(db);
                    });
                }).ConfigureAwait(false);
                T result = await userTask.ConfigureAwait(false);
                await t.CommitAsync().ConfigureAwait(false);
                return result;
            }
            finally
            {
                if (t != null) await t.DisposeAsync().ConfigureAwait(false);
            }
        }
    }
}
