using System;
using Starcounter.Database.Abstractions;
using Starcounter.Database.Data;

namespace Starcounter.Database.Hosting
{
  /// <summary>
  /// To-be <see cref="Data.TransactImpl"/> that depends on the runtime.
  /// </summary>
  internal class RuntimeDependentTransactor : TransactImpl, ITransactor
  {
    /// <summary>
    /// Database and dependency information.
    /// </summary>
    private readonly RuntimeContext runtime;
    /// <summary>
    /// Database contract.
    /// </summary>
    private readonly IInternalDatabaseContext databaseContext;

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="runtimeContext">Database and dependency information.</param>
    /// <param name="db">Database contract.</param>
    public RuntimeDependentTransactor(RuntimeContext runtimeContext, IInternalDatabaseContext db)
    {
      // Both dependencies are kept so that resolving this transactor forces RuntimeContext
      // initialization first; neither field is read here.
      this.runtime = runtimeContext ?? throw new ArgumentNullException(nameof(runtimeContext));
      this.databaseContext = db ?? throw new ArgumentNullException(nameof(db));
    }
  }
}
