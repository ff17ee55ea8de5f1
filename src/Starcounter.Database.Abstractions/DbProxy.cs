using System;
using Starcounter.Database.Abstractions;

namespace Starcounter.Database {
    /// <summary>
    /// Helper class for proxy objects.
    /// </summary>
    /// <remarks>
    /// This class is primarily used for accessing database context from a proxy object.
    /// </remarks>
    public static class DbProxy {
        /// <summary>
        /// Get context for proxy object.
        /// </summary>
        /// <param name="proxy"></param>
        /// <returns>IDatabaseContext of proxy</returns>
        public static IDatabaseContext GetContext(object proxy) {
            // A single "as" cast both tests for the interface and fetches it; null and objects
            // lacking the interface both give null here and are told apart below.
            var context = proxy as IDatabaseContextAware;
            if (context == null) {
                if (proxy == null) 
                    throw new ArgumentNullException(nameof(proxy));
                throw new ArgumentException($"{proxy} of type {proxy.GetType()} don't implement {nameof(IDatabaseContextAware)}");
            }

            return context.Context;
        }
    }
}
