/*
 * Holds the index-listing filters; with no flag given, user and base-table indexes are included
 * and system indexes are not.
 */
namespace DotnetStar
{
    internal class ListIndexOptions
    {
        public string TableName { get; set; }
        public bool IncludeSystemIndexes { get; set; }
        public bool IncludeUserIndexes { get; set; } = true;
        public bool IncludeBaseTableIndexes { get; set; } = true;
    }
}
