/*
 * Treats any column whose name begins with two underscores as a system column.
 */
namespace Starcounter.Metadata
{
    public static class ColumnExtensions
    {
        public static bool IsSystem(this Column c) => c.Name.StartsWith("__");
    }
}
