using System;
using System.Diagnostics;
using Starcounter.Database.Bluestar;
using Starcounter.Database.Bluestar.Abstractions;
using Starcounter.Database.Hosting.Abstractions;
using Starcounter.ErrorCodes;

namespace Starcounter.Database.Hosting
{
  /// <summary>
  /// Starts a database engine.
  /// </summary>
  internal class DatabaseEngine : IDatabaseEngine
  {
    /// <summary>
    /// Error code raised when an exclusive start finds the instance already running.
    /// </summary>
    private const uint ExclusiveStartViolatedError = 10031;

    /// <summary>
    /// Solution to start a database
    /// </summary>
    private readonly StartCommand starter;

    /// <summary>
    /// The engine process running the database instance.
    /// </summary>
    /// <remarks>Not null when this instance is responsible for terminating the instance.</remarks>
    private Process engineProcess;

    /// <summary>
    /// Identifier and name of the started instance.
    /// </summary>
    public SystemInstanceInfo Instance { get; }

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="databaseInfo">Provisioning and directory information.</param>
    /// <param name="instanceProvider">Instance meta information.</param>
    /// <param name="provisionOptions">Provisioning option.</param>
    /// <param name="startCommand">Database starter.</param>
    /// <exception cref="ArgumentNullException">Any argument is null.</exception>
    public DatabaseEngine(IDatabaseInfo databaseInfo,
      IDatabaseInstanceProvider instanceProvider,
      DatabaseProvisionOptions provisionOptions,
      StartCommand startCommand)
    {
      if (databaseInfo is null)
        throw new ArgumentNullException(nameof(databaseInfo));
      if (provisionOptions is null)
        throw new ArgumentNullException(nameof(provisionOptions));

      starter = startCommand ?? throw new ArgumentNullException(nameof(startCommand));

      // Calling ProvideInstance may create the database, so provisioning happens before any start
      // attempt.
      Instance = instanceProvider?.ProvideInstance() ?? throw new ArgumentNullException(nameof(instanceProvider));
      var availability = DatabaseInstanceAvailability.For(Instance.Uuid);
      if (provisionOptions.ShouldAutoStart)
      {
        // If the instance is already running and the mode is not exclusive, it is reused and never
        // stopped by this object.
        if (!availability.IsInstanceReady())
        {
          var engine = StartDatabase(databaseInfo);

          // The process is kept only when this object started it and StopMode is IfWeStarted. Only
          // then does Dispose kill it.
          if (provisionOptions.StopMode == DatabaseStopMode.IfWeStarted)
            engineProcess = engine;
        }
        else if (provisionOptions.StartMode == DatabaseStartMode.StartExclusive)
        {
          throw ErrorCode.ToException(ExclusiveStartViolatedError, "Violates specified StartMode=StartExclusive");
        }
      }
      else
      {
        // Without auto-start, construction blocks until some other party makes the instance ready.
        availability.WaitForInstance();
      }
    }

    /// <inheritdoc cref="IDisposable.Dispose" />
    public void Dispose()
    {
      // The Exchange makes Dispose idempotent and thread-safe, so the process is killed at most
      // once.
      var process = System.Threading.Interlocked.Exchange(ref engineProcess, null);
      process?.Kill();
    }

    /// <summary>
    /// Invokes the <see cref="StartCommand"/> to actually start a database instance.
    /// </summary>
    /// <param name="context">Database-/provisioning location.</param>
    /// <returns>Started instance engine</returns>
    protected virtual Process StartDatabase(IDatabaseInfo context)
    {
      // Not detached, so the returned Process can be killed later on Dispose.
      return starter.Execute(context.Database.DatabaseFolder, context.Database.Name, detached: false, startGuid: out _);
    }
  }
}
