/*
 * Declares a check of whether a query string counts as terminating.
 */
namespace DotnetStar
{
    internal interface ISqlValidator
    {
        bool IsTerminatingQuery(string query);
    }
}
