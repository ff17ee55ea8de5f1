/*
 * Declares an executor that runs one SQL string and returns its result.
 */
namespace DotnetStar
{
    internal interface ISqlExecutor
    {
        SqlExecutionResult ExecuteSql(string sql);
    }
}
