/*
 * Holds one Context per scheduler id and hands each out to one holder at a time through an
 * auto-reset slot per context. Initialize runs once before any acquire: it creates contexts 0
 * through maxContexts-1 and signals every slot, marking all of them free. Acquiring waits on a
 * slot and Release signals it again, so a context has at most one holder between the two calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Starcounter.Database.Data
{
    /// <summary>
    /// Manages the available contextes. Currently there
    /// is one context per scheduler/context.
    /// Hence, there are the same amout of contextes as
    /// there are schedulers.
    /// </summary>
    /// <see cref="Context"/>
    internal static class ContextPool
    {
        private static AutoResetEventArraySlim _sync;
        private static Context[] _allContexts;

        internal static int MaxContexts => _allContexts.Length;

        public static void Initialize(uint maxContexts, IDatabaseContext database)
        {
            if (maxContexts < 1)
                throw new ArgumentOutOfRangeException(nameof(maxContexts), "maxContexts < 1");
            if (_allContexts != null)
                throw new InvalidOperationException("ContextPool already initialized");

            _sync = new AutoResetEventArraySlim((int)maxContexts);

            _allContexts = new Context[maxContexts];
            for (uint i = 0; i < maxContexts; ++i)
            {
                _allContexts[i] = new Context(i, database);
                // The slot index equals SchedulerId, which the Acquire(Context) and Release
                // overloads rely on.
                _sync.Set((int)i);
            }
        }

        public static Context Acquire()
        {
            // Returns the free context with the lowest index, blocking until one is released.
            var index = _sync.WaitAny();
            return _allContexts[index];
        }

        public static void Acquire(Context ctx) => _sync.WaitOne((int)ctx.SchedulerId);

        public static Task<Context> AcquireAsync() => AcquireAsync(-1, CancellationToken.None);

        public static async Task<Context> AcquireAsync(int timeout, CancellationToken ct)
        {
            var index = await _sync.WaitAnyAsync(timeout, ct).ConfigureAwait(false);
            return _allContexts[index];
        }

        public static Task AcquireAsync(Context ctx) => _sync.WaitOneAsync((int)ctx.SchedulerId);

        public static void Release(Context ctx) => _sync.Set((int)ctx.SchedulerId);

        /// <summary>
        /// Counts free contexts by draining every signaled slot with zero timeout and then
        /// signaling them again. With four contexts and context 1 in use, it takes 0, 2 and 3,
        /// times out, and returns 3. While counting, the drained contexts appear taken to other
        /// callers.
        /// </summary>
        internal static int Count
        {
            get
            {
                var taken = new int[MaxContexts];
                var count = 0;
                try
                {
                    while (true)
                    {
                        int index = _sync.WaitAnyAsync(0, CancellationToken.None).GetAwaiter().GetResult();
                        taken[count++] = index;
                    }
                }
                catch (TimeoutException)
                {
                }

                for (int i = 0; i < count; ++i)
                    _sync.Set(taken[i]);

                return count;
            }
        }
    }
}
