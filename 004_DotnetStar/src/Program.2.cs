using McMaster.Extensions.CommandLineUtils;
using Microsoft.Extensions.DependencyInjection;

namespace DotnetStar
{
    /// <summary>
    /// Classifies a statement as changing data or changing database structure.
    /// </summary>
    enum SqlExecutionKind
    {
        Dml,
        Ddl
    }
}
