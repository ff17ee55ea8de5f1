using System;
using Starcounter.SqlProcessor;

namespace Starcounter.Database.Hosting
{
  /// <summary>
  /// <see cref="IDdlExecutor"/> based on <see cref="Starcounter.SqlProcessor.SqlProcessor"/>.
  /// </summary>
  internal class SqlProcessorBasedDdlExecutor : IDdlExecutor
  {
    /// <summary>
    /// Runtime environment and information.
    /// </summary>
    private readonly RuntimeContext runtime;

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="runtimeContext">Runtime environment and information.</param>
    public SqlProcessorBasedDdlExecutor(RuntimeContext runtimeContext)
      => this.runtime = runtimeContext ?? throw new ArgumentNullException(nameof(runtimeContext));

    /// <inheritdoc cref="IDdlExecutor.Execute(string)"/>
    void IDdlExecutor.Execute(string ddlStatement)
    {
      // Errors come back as a returned exception rather than a thrown one. A null result means the
      // statement succeeded.
      var ex = Starcounter.SqlProcessor.SqlProcessor.ExecuteDdlQuery(ddlStatement);
      if (ex != null)
        throw ex;
    }
  }
}
