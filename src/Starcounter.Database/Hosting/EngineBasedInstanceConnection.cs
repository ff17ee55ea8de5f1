using System;
using System.Threading;
using Starcounter.BluestarFFI;
using Starcounter.BluestarFFI.ScCore;
using Starcounter.Database.Bluestar;
using Starcounter.Database.Bluestar.Abstractions;
using Starcounter.Database.Data;
using Starcounter.Database.Hosting.Abstractions;

namespace Starcounter.Database.Hosting
{
  /// <summary>
  /// Connects to an instance provided by an <see cref="IDatabaseEngine"/>.
  /// </summary>
  internal class EngineBasedInstanceConnection : IInstanceConnection
  {
    /// <inheritdoc cref="IInstanceConnection.ContextCount" />
    public uint ContextCount { get; }

    /// <summary>
    /// Connection to the instance.
    /// </summary>
    private IDisposable connection;

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="info">Provisioning and directory information.</param>
    /// <param name="engine">Information about the instance.</param>
    /// <param name="options">Provisioning options.</param>
    /// <exception cref="ArgumentNullException">Any argument is null</exception>
    public EngineBasedInstanceConnection(IDatabaseInfo info,
      IDatabaseEngine engine,
      DatabaseProvisionOptions options)
    {
      if (info is null)
        throw new ArgumentNullException(nameof(info));
      if (engine is null)
        throw new ArgumentNullException(nameof(engine));
      if (options is null)
        throw new ArgumentNullException(nameof(options));

      // The context count is fixed at construction. It is reported to ContextPool and the
      // environment, and it caps the number of concurrent transactions.
      this.ContextCount = options.ContextCount;
      // The commit callback is static because it routes results through Transaction by cookie, not
      // through this instance.
      this.connection = InstanceConnection.Connect(engine.Instance, CommitResultHandler, ContextCount, info.Database.Name, info.Database.DatabaseFolder.FullPath);
    }

    /// <inheritdoc cref="IDisposable.Dispose" />
    public void Dispose()
    {
      // Interlocked.Exchange ensures the connection is disposed only once, even if Dispose is
      // called more than once or concurrently.
      Interlocked.Exchange(ref connection, null)?.Dispose();
    }

    /// <summary>
    /// Translates a <see cref="StarCommitResult"/> to an invokation of <see cref="Transaction.CompleteAsyncCommit(long, int)" />.
    /// </summary>
    /// <param name="commitResult">Committed transaction.</param>
    /// <see cref="Transaction.CompleteAsyncCommit(long, int)"/>
    private static void CommitResultHandler(StarCommitResult commitResult)
    {
      // The cookie identifies the pending asynchronous commit that this result completes.
      Transaction.CompleteAsyncCommit((long)commitResult.cookie, commitResult.result_code);
    }
  }
}
