/*
 * Wraps a native per-scheduler context and binds it to the current thread while an action runs on
 * it. A thread-static Current records the bound context, and _activeThreadId lets a nested Run on
 * the same thread skip acquiring it again. Binding pairs a pool acquire with EnterThread, and
 * FinishRun undoes both after the action and restores the context bound before. Calls that found
 * the context already bound release nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Starcounter.Database.Data
{
    /// <summary>
    /// A native execution context. These are created per scheduler.
    /// </summary>
    internal sealed class Context : IDisposable
    {
        public readonly IDatabaseContext db;

        [ThreadStatic]
        private static Context _current;
        public Transaction _activeTransaction;
        /// <summary>
        /// Zero when unbound, and otherwise the managed id of the thread that entered the context.
        /// </summary>
        private int _activeThreadId;

        public readonly ulong Handle;
        public readonly uint SchedulerId;

        public static Context Current
        {
            get => _current;
            private set => _current = value;
        }

        internal Context(uint schedulerId, IDatabaseContext database)
        {
            db = database ?? throw new ArgumentNullException(paramName: nameof(database));

            var status = BluestarFFI.ScCore.ScCoreDb.star_get_context(schedulerId, out var handle);
            DatabaseError.Check(status);

            this.SchedulerId = schedulerId;
            this.Handle = handle;
        }

        /// <summary>
        /// Saves the previous Current so that ExitThread can restore it when contexts are nested on
        /// one thread.
        /// </summary>
        private StateCapture EnterThread()
        {
            var prev = Current;

            Current = this;
            _activeThreadId = Thread.CurrentThread.ManagedThreadId;

            return new StateCapture { isCaptured = true, prev = prev };
        }

        private void ExitThread(StateCapture capture)
        {
            _activeThreadId = 0;
            Current = capture.prev;
        }

        private void FinishRun(Action a, StateCapture capture)
        {
            try
            {
                // Exceptions are passed on to the caller...
                a();
            }
            finally
            {
                // Only the call that acquired and entered the context releases it, so nested runs
                // leave the outer binding in place.
                if (capture.isCaptured)
                {
                    ExitThread(capture);
                    ContextPool.Release(this);
                }
            }
        }

        public void Run(Action a)
        {
            var capture = new StateCapture();

            if (_activeThreadId != Thread.CurrentThread.ManagedThreadId)
            {
                // Context is not bound to "this" thread!

                ContextPool.Acquire(this);
                capture = EnterThread();

                // Invariant: Context.Current == this
                // Invariant: _activeThreadId == Thread.CurrentThread.ManagedThreadId
            }

            FinishRun(a, capture);
        }

        public async Task RunAsync(Action a)
        {
            var capture = new StateCapture();

            if (_activeThreadId != Thread.CurrentThread.ManagedThreadId)
            {
                // Context is not bound to "this" thread!

                await ContextPool.AcquireAsync(this);
                // Binds whichever thread resumes after the await, and the action then runs
                // synchronously on that thread.
                capture = EnterThread();

                // Invariant: Context.Current == this
                // Invariant: _activeThreadId == Thread.CurrentThread.ManagedThreadId
            }

            FinishRun(a, capture);
        }

        /// <summary>
        /// Run the specified action on any empty context.
        /// In case this thread is bound, use the bound context.
        /// </summary>
        /// <param name="a">The action.</param>
        public static void RunOnAny(Action a)
        {
            var capture = new StateCapture();
            // A thread already bound to any context runs the action there without touching the
            // pool.
            if (Context.Current == null)
                capture = ContextPool.Acquire().EnterThread();

            Context.Current.FinishRun(a, capture);
        }

        public static async Task RunOnAnyAsync(Action a)
        {
            var capture = new StateCapture();
            if (Context.Current == null)
                capture = (await ContextPool.AcquireAsync()).EnterThread();

            Context.Current.FinishRun(a, capture);
        }

        /// <summary>
        /// Holds the capture from Take so that Dispose can restore the previous context of that
        /// thread.
        /// </summary>
        private StateCapture _taken;

        /// <summary>
        /// Takes a free context from the pool and binds it to this thread until disposed.
        /// </summary>
        public static Context Take()
        {
            var context = ContextPool.Acquire();
            context._taken = context.EnterThread();
            return context;
        }

        public void Dispose()
        {
            // ExitThread resets the Current of the calling thread, so this runs on the thread that
            // called Take.
            ExitThread(_taken);
            ContextPool.Release(this);
        }

        public void Transact(Action<IDatabaseContext> action, TransactOptions options = null)
        {
            Run(() => new TransactImpl().Transact(action, options));
        }

        public T Transact<T>(Func<IDatabaseContext, T> function, TransactOptions options = null)
        {
            var result = default(T);
            // The lambda assigns the captured local, so the value is read back after Run returns.
            Run(() => result = new TransactImpl().Transact(function, options));
            return result;
        }

        /// <summary>
        /// The default value, with isCaptured false, means FinishRun has nothing to undo.
        /// </summary>
        private struct StateCapture
        {
            public bool isCaptured;
            public Context prev;
        }
    }
}
