/*
 * Runs an action with a Context taken for that call and stored in a thread-static field, unless a
 * transaction is already current, so code on the same thread can reach the context through Current
 * and Set.
 */
using System;
using Starcounter.Database.Data;

namespace Starcounter.Database.Level1QPBridge {
    internal static class AmbientContext {
        [ThreadStatic]
        static Context context_;

        public static void Scope(Action action) {
            if (Transaction.Current != null) {
                action();
                return;
            }

            using (var c = Context.Take()) {
                try {
                    context_ = c;
                    action();
                }
                finally {
                    context_ = null;
                }
            }
        }

        public static Context Current {
            get {
                return context_;
            }
        }

        public static bool Set {
            get {
                return Current != null;
            }
        }
    }
}
