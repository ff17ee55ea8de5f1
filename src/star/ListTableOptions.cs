/*
 * Holds the table-listing filters; by default user tables are listed and system tables are not.
 */
namespace DotnetStar
{
    internal class ListTableOptions
    {
        public bool IncludeSystemTables { get; set; }

        public bool IncludeUserTables { get; set; } = true;
    }
}
