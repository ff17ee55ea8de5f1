using System;
using Starcounter.BluestarFFI;
using Starcounter.Database.Abstractions;
using Starcounter.Database.Binding;
using Starcounter.Database.Data;
using Starcounter.Database.Hosting.Abstractions;
using Starcounter.Database.Level1QPBridge;

namespace Starcounter.Database.Hosting
{
  /// <summary>
  /// Performs remaining runtime initializations and bindings when all prerequisites are in place, like the instance connection.
  /// </summary>
  internal class RuntimeContext
  {
    public IProxyFactoryRepository ProxyFactories { get; }

    /// <summary>
    /// Creates a new instance (and performs runtime bindings).
    /// </summary>
    /// <param name="instance">Instance details.</param>
    /// <param name="database">General database state.</param>
    /// <param name="crudDependencies">Statically injected dependencies into Bluestar native utilities.</param>
    /// <param name="typeBinder">Type binding information.</param>
    public RuntimeContext(IInstanceConnection instance,
      IInternalDatabaseContext database,
      IStaticCrudDependencies crudDependencies,
      TypeBinderFacade typeBinder)
    {
      if (instance is null)
        throw new ArgumentNullException(nameof(instance));
      if (database is null)
        throw new ArgumentNullException(nameof(database));
      if (typeBinder is null)
        throw new ArgumentNullException(nameof(typeBinder));

      // Must be set before anything runs native CRUD utilities, including the metadata steps
      // below.
      StaticCrudDependencies.Current = crudDependencies ?? throw new ArgumentNullException(nameof(crudDependencies));
      // The pool must exist before RunMetalayerContinuations, which creates transactions on pooled
      // contexts.
      ContextPool.Initialize(instance.ContextCount, database);

      // Metadata is created and initialized before type registration, because the type binding
      // that follows relies on it.
      RunMetalayerContinuations();

      var typeRegistration = Initializer.InitializeCurrentProcess(database);

      this.ProxyFactories = typeBinder.Bind(typeRegistration, database);
    }

    private static void RunMetalayerContinuations()
    {
      // Each step runs in its own transaction, closed before the next, because switching context
      // requires no open transaction.
      Context.RunOnAny(() =>
        {
          var continuation = IntPtr.Zero;

          // Transaction must be closed at this point, because we're switching context.
          using (var tx = Transaction.Create())
          {
            tx.Run((_) =>
            {
              // Yields a continuation chain; a zero continuation means creation finished in a
              // single step.
              var status = ScDbMetalayer.star_create_metadata(new MetalayerContext(tx.DatabaseContextHandle), out continuation, out var mustCommit);
              StaticMetalayer.Check(status);
              if (mustCommit)
              {
                tx.Commit();
              }
            });
          }

          // Execute single continuations, one after another, until next is zero.
          while (continuation != IntPtr.Zero)
          {
            var nextContinuation = IntPtr.Zero;

            try
            {
              // Transaction must be closed at this point, because we're switching context.
              using (var tx = Transaction.Create())
              {
                tx.Run((_) =>
                {
                  // The next handle is captured before the finally block frees the current one, so
                  // the chain advances even when Check throws.
                  var status = ScDbMetalayer.run_continuation(continuation, out nextContinuation, out var mustCommit);
                  StaticMetalayer.Check(status);
                  if (mustCommit)
                  {
                    tx.Commit();
                  }
                });
              }
            }
            finally
            {
              // Runs even on failure, so each handle is freed exactly once; the exception then
              // ends the loop.
              ScDbMetalayer.free_continuation_handle(continuation);
              continuation = nextContinuation;
            }
          }
        });

      // Default/read-write
      var transactor = new TransactImpl();
      // Runs in a read-write transaction after all continuations have completed.
      transactor.Transact((_) =>
      {
        StaticMetalayer.Check(ScDbMetalayer.star_init_metalayer(new MetalayerContext(Transaction.CurrentContextHandle)));
      });
    }
  }
}
