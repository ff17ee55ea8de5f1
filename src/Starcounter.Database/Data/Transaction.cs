#nullable enable
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using ScApiUInt64 = System.UInt64;
using ScApiUInt32 = System.UInt32;
using Starcounter.BluestarFFI.ScCore;
using Starcounter.ErrorCodes;
using ScApiCtx = System.UInt64;
using ScApiTransaction = System.UInt64;

namespace Starcounter.Database.Data
{
    /// <summary>
    /// A Starcounter System.Transactions.Transaction, distinct from a <see cref="IDatabaseContext"/>.
    /// <para>
    /// Modifications of database data can only happen while a <see cref="Transaction"/> exists and is <see cref="Run(Action{IDatabaseContext})"/>.
    /// </para>
    /// </summary>
    public class Transaction : SynchronizationContext, IAsyncDisposable, IDisposable
    {
        private static long _nextPendingCommitCookie;
        private static readonly ConcurrentDictionary<long, TaskCompletionSource<UInt32>> _pendingCommits = new();

        /// <summary>
        /// The <see cref="System.UInt64"/> handle to the system resource.
        /// </summary>
        internal ScApiUInt64 Handle { get; private set; }

        internal readonly Context DatabaseContext;

        public static Transaction? Current => SynchronizationContext.Current as Transaction;

        internal static ScApiCtx CurrentContextHandle
        {
            get
            {
                // Throws when no context is active or when its handle is 0.
                var handle = Context.Current?.Handle ?? 0;
                if (handle == 0)
                    throw ErrorCode.ToException(4003u);
                return handle;
            }
        }

        internal ScApiUInt64 DatabaseContextHandle => DatabaseContext.Handle;

        public readonly TransactionFlags Flags;

        public bool IsValid => Handle != 0;

        internal bool IsWriteTransaction()
        {
            var status = ScCoreDb.star_transaction_is_dirty(Handle, out int dirty);
            // If the dirty state cannot be read, the transaction counts as a write, so its commit
            // goes through the pending-cookie path.
            if (status != 0)
                dirty = 1;
            return dirty != 0;
        }

        /// <summary>
        /// Create a new <see cref="Transaction" />.
        /// </summary>
        /// <param name="options">Options to use when creating the transaction.</param>
        /// <returns>The newly created <see cref="Transaction"/>.</returns>
        public static Transaction Create(TransactOptions? options = null)
        {
            Transaction? transaction = null;
            Context.RunOnAny(() =>
            {
                transaction = new Transaction(Context.Current, options);
            });
            return transaction!;
        }

        public static async Task<Transaction> CreateAsync(TransactOptions? options = null)
        {
            Transaction? transaction = null;
            await Context.RunOnAnyAsync(() =>
            {
                transaction = new Transaction(Context.Current, options);
            }).ConfigureAwait(false);
            return transaction!;
        }

        internal static void CompleteAsyncCommit(long cookie, UInt32 result_code)
        {
            // TryRemove ensures each pending task gets exactly one result. A repeated or unknown
            // cookie throws.
            if (_pendingCommits.TryRemove(cookie, out var tcs))
            {
                tcs.SetResult(result_code);
            }
            else
            {
                throw new InvalidOperationException($"{nameof(CompleteAsyncCommit)} cookie {cookie} not found");
            }
        }

        /// <summary>
        /// Creates a transaction in the given context, cloning the transaction named in the options when there is one.
        /// </summary>
        /// <param name="ctx">The context the transaction belongs to.</param>
        /// <param name="options">The options.</param>
        private Transaction(Context ctx, TransactOptions? options)
        {
            DatabaseContext = ctx;
            var handle = (ScApiTransaction)0;
            if (options != null)
            {
                Flags = options.Flags;
                if (options.CloneFrom != 0)
                {
                    DatabaseError.Check(
                        ScCoreDb.star_clone_transaction(
                            options.CloneFrom,
                            out handle));
                }
            }
            // A new transaction is created when there are no options, when CloneFrom is 0, or when
            // cloning yielded a 0 handle. Only the low 16 bits of Flags are passed.
            if (handle == 0)
            {
                DatabaseError.Check(
                    ScCoreDb.star_create_transaction(
                        (ScApiUInt32)Flags & 0xffffU,
                        out handle));
            }
            Handle = handle;
        }

        /// <summary>
        /// Restarting the transaction is a lightweight operation that allows the transaction to see modifications
        /// done after the transaction existed. Restart cannot be used to see modifications done to the transaction
        /// itself that have not been committed. This lightweight form is restricted to read-only transactions.
        /// </summary>
        public void Restart()
        {
            // Current is read from SynchronizationContext.Current, so Restart only works inside a
            // Run on this transaction.
            if (Current != this)
                throw new InvalidOperationException(
                    "Cross-context operation not valid: Transaction access from a context other than the context it was created on.");
            if ((Flags & TransactionFlags.ReadOnly) == 0)
                throw new NotSupportedException("Only a read-only transaction can be restarted.");
            // The old handle is freed and replaced, so the context must be pointed at the new
            // handle before further reads.
            ResetTransactionHandle();
            ScCoreDb.star_context_set_transaction(
                Context.Current!.Handle,
                Handle);
        }

        internal void ResetTransactionHandle()
        {
            // Dispose(false) frees the handle on the calling thread instead of through
            // DatabaseContext.Run.
            Dispose(false);
            DatabaseError.Check(
                ScCoreDb.star_create_transaction(
                    (ScApiUInt32)this.Flags & 0xffffU,
                    out var handle));
            this.Handle = handle;
        }

        /// <summary>
        /// Make <see cref="Current"/> the currently active transaction while the action runs.
        /// </summary>
        /// <param name="action">An action to be performed</param>
        /// <returns>An action that runs <paramref name="action"/> with this transaction active.</returns>
        /// <remarks>If this is the currently active transaction no call is made to the database.</remarks>
        private Action RunInTransaction(Action action) => () =>
        {
            // A nested Run on the same transaction skips both the switch and the restore, so the
            // outer run keeps control of the state.
            if (DatabaseContext._activeTransaction == this)
            {
                // Already active, no action needed.
                action();
                return;
            }
            // The outer transaction and synchronization context are saved, so a nested run of a
            // different transaction restores them on exit.
            var previousTransaction = DatabaseContext._activeTransaction;
            var previousSynchronizationContext = SynchronizationContext.Current;
            try
            {
                SynchronizationContext.SetSynchronizationContext(this);
                DatabaseContext._activeTransaction = this;
                ScCoreDb.star_context_set_transaction(DatabaseContextHandle, Handle);
                action();
            }
            finally
            {
                // All these imperative actions happen whenever run is finished and 
                // the transaction was not already active.
                ScCoreDb.star_context_set_transaction(DatabaseContextHandle, previousTransaction?.Handle ?? 0);
                DatabaseContext._activeTransaction = previousTransaction;
                SynchronizationContext.SetSynchronizationContext(previousSynchronizationContext);
            }
        };

        /// <summary>
        /// Run a synchronous operation in the transaction.
        /// </summary>
        /// <param name="action">An action to be performed</param>
        public void Run(Action<IDatabaseContext> action)
        {
            DatabaseContext.Run(RunInTransaction(() => action(Context.Current!.db)));
        }

        /// <summary>
        /// Run a synchronous operation in the transaction.
        /// </summary>
        /// <typeparam name="T">The return type of the action</typeparam>
        /// <param name="function">A function to be performed</param>
        public T Run<T>(Func<IDatabaseContext, T> function)
        {
            T result = default!;
            DatabaseContext.Run(RunInTransaction(() =>
            {
                result = function(Context.Current!.db);
            }));
            return result;
        }

        /// <summary>
        /// Run an asynchronous operation in the transaction.
        /// </summary>
        /// <param name="action">An action to be run.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public Task RunAsync(Action<IDatabaseContext> action)
        {
            return DatabaseContext.RunAsync(RunInTransaction(() => action(Context.Current!.db)));
        }

        /// <summary>
        /// Run an asynchronous operation in the transaction.
        /// </summary>
        /// <typeparam name="T">A result type.</typeparam>
        /// <param name="function">A function to run.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async ValueTask<T> RunAsync<T>(Func<IDatabaseContext, T> function)
        {
            T result = default!;
            await DatabaseContext.RunAsync(RunInTransaction(() =>
            {
                result = function(Context.Current!.db);
            })).ConfigureAwait(false);
            return result;
        }

        public async Task RunAsync(Func<IDatabaseContext, Task> function)
        {
            // While the function runs, this transaction is the SynchronizationContext, so its
            // awaits that capture the context resume through Post and run in this transaction
            // again.
            Task? res = default!;
            await DatabaseContext.RunAsync(RunInTransaction(() =>
            {
                res = function(Context.Current!.db);
            })).ConfigureAwait(false);
            // The returned task is awaited after the transaction scope has been restored.
            await res!.ConfigureAwait(false);
        }

        public async Task<T> RunAsync<T>(Func<IDatabaseContext, Task<T>> function)
        {
            Task<T>? res = default!;
            await DatabaseContext.RunAsync(RunInTransaction(() =>
            {
                res = function(Context.Current!.db);
            })).ConfigureAwait(false);
            return await res!.ConfigureAwait(false);
        }

        internal TaskCompletionSource<UInt32> CommitImpl()
        {
            // A freed transaction is treated as read-only, and its commit gets cookie 0.
            var is_write_transaction = IsValid && IsWriteTransaction();
            var pending_commit_cookie = 0L;
            // RunContinuationsAsynchronously keeps SetResult, including the one in
            // CompleteAsyncCommit, from running awaiting code inline on the completing thread.
            var tcs = new TaskCompletionSource<UInt32>(TaskCreationOptions.RunContinuationsAsynchronously);

            if (is_write_transaction)
            {
                // The cookie is registered before the native commit call, so a completion that
                // arrives before that call returns still finds its entry. Increment starts at 1,
                // so 0 only ever means "no pending commit".
                pending_commit_cookie = Interlocked.Increment(ref _nextPendingCommitCookie);
                _pendingCommits[pending_commit_cookie] = tcs;
            }

            var rc = ScCoreDb.star_context_commit_async(
                Context.Current!.Handle,
                0,
                (Flags & TransactionFlags.NoWait) != 0 ? 0 : 1,
                (ScApiUInt64)pending_commit_cookie);
            // The handle is freed right after the commit call, whatever the result, so IsValid is
            // false afterwards.
            Dispose(false);
            if (is_write_transaction)
            {
                // A write commit that returns 1072 stays registered. Its task completes later,
                // when CompleteAsyncCommit is called with this cookie.
                if (rc == 1072u)
                    return tcs;
                // Any other result is final, so the registration is dropped and the task completes
                // below.
                _pendingCommits.TryRemove(pending_commit_cookie, out var _);
            }
            else if (rc == 1072u)
            {
                // No cookie was registered for a non-write commit, so 1072 is treated here as
                // success.
                rc = 0;
            }
            tcs.SetResult(rc);
            return tcs;
        }

        internal static async Task FinishCommitAsync(TaskCompletionSource<UInt32> commit)
        {
            DatabaseError.Check(await commit.Task.ConfigureAwait(false));
        }

        /// <summary>
        /// Commits the transaction; the returned task fails if the transaction could not be committed.
        /// </summary>
        public Task CommitAsync()
        {
            // The commit runs inside RunAsync, so Context.Current is this transaction's context
            // with this transaction set on it.
            return RunAsync(_ => FinishCommitAsync(CommitImpl()));
        }

        /// <summary>
        /// Commits the transaction; throws if the transaction could not be committed.
        /// </summary>
        public void Commit()
        {
            Run(_ =>
            {
                // This blocks until the commit result exists, including a pending write commit
                // that CompleteAsyncCommit finishes later.
                DatabaseError.Check(CommitImpl().Task.GetAwaiter().GetResult());
            });
        }

        /// <summary>
        /// Runs the callback asynchronously in the transaction.
        /// </summary>
        /// <param name="d">The callback to run.</param>
        /// <param name="state">The state passed to the callback.</param>
        public sealed override void Post(SendOrPostCallback d, object? state)
        {
            // Task.Run lets Post return without waiting, while the callback still runs with this
            // transaction active.
            Task.Run(() => RunAsync(_ => d(state)));
        }

        private void DisposeImpl()
        {
            if (Handle != 0)
            {
                ScCoreDb.star_transaction_free(Handle);
                Handle = 0;
            }
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="Transaction"/> is reclaimed by garbage collection.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Once the handle is 0, further calls do nothing, so Dispose, DisposeAsync and the
            // finalizer may all run.
            if (Handle == 0)
                return;
            if (disposing)
            {
                // An explicit dispose frees the handle on the database context. The finalizer path
                // frees it directly on the finalizer thread.
                DatabaseContext.Run(DisposeImpl);
            }
            else
            {
                DisposeImpl();
            }
        }

        ~Transaction() => Dispose(false);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public ValueTask DisposeAsync()
        {
            // For an already freed handle, an already completed ValueTask is returned.
            if (Handle == 0)
                return default;
            return new ValueTask(DatabaseContext.RunAsync(DisposeImpl));
        }
    }
}
