/*
 * Settings for the table info command. By default user and inherited columns are included and
 * system columns are not.
 */
namespace DotnetStar
{
    internal class InfoTableOptions
    {
        public bool IncludeSystemColumns { get; set; }
        public bool IncludeUserColumns { get; set; } = true;
        public bool IncludeInheritedColumns { get; set; } = true;

        public string TableName { get; set; }
    }
}
