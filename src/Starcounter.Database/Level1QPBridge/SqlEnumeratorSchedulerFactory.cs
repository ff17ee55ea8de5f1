/*
 * Hands out one SqlEnumeratorScheduler per database context, created on first request and kept in
 * a concurrent dictionary, and holds the global query cache. The context is
 * ThreadDataStub.CurrentContext, the ambient context or else that of the current transaction. Each
 * scheduler runs actions inside a transaction on its context and owns its own enumerator cache.
 */
using Starcounter.Database.Data;
using Starcounter.Query.Sql;
using Starcounter.QueryProcessor.Interfaces;
using System;
using System.Collections.Concurrent;

namespace Starcounter.Database.Level1QPBridge
{
    class SqlEnumeratorSchedulerFactory : ISqlEnumeratorSchedulerFactory
    {
        public ISqlEnumeratorScheduler Scheduler => _schedulers.GetOrAdd(ThreadDataStub.CurrentContext, ctx => new SqlEnumeratorScheduler(ctx));
        public GlobalQueryCache GlobalCache => _cache.Cache;

        private class SqlEnumeratorScheduler : ISqlEnumeratorScheduler
        {
            private readonly Context _context;
            public object NrScheduledDisposesObj { get; } = new object();

            public SqlEnumCache SqlEnumCache { get; } = new SqlEnumCache();
            public SqlEnumeratorScheduler(Context ctx) { _context = ctx; }

            uint ISqlEnumeratorScheduler.NrScheduledDisposes { get; set; }

            /// <summary>
            /// The action is wrapped in a function returning the action itself, to fit Transact's
            /// signature.
            /// </summary>
            public void Run(Action a)
            {
                _context.Transact(_ => { a(); return a; });
            }
        }
        /// <summary>
        /// Replaces the global cache for the given generation and invalidates only the calling
        /// thread's context cache against it, creating that context's scheduler if it has none yet;
        /// other contexts' caches are not touched here.
        /// </summary>
        public void InvalidateGlobalAndCurrentContextCache(ulong generation)
        {
            GlobalQueryCache newGlobalCache = _cache.InvalidateCache(generation);
            Scheduler.SqlEnumCache.InvalidateCache(newGlobalCache);
        }

        private ConcurrentDictionary<Context, SqlEnumeratorScheduler> _schedulers = new ConcurrentDictionary<Context, SqlEnumeratorScheduler>();
        private GlobalQueryCacheHolder _cache = new GlobalQueryCacheHolder();
    }
}
