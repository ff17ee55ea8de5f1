/*
 * Decides whether a query is terminating: blank input is not, and neither is text starting with a
 * DML keyword.
 */
using System;
using System.Linq;
using Starcounter;

namespace DotnetStar
{
    internal class SqlValidator : ISqlValidator
    {
        private readonly string[] DmlQueryStartsWith = new string[] 
        { 
            "select",
            "insert",
            "delete",
            "update"
        };

        public bool IsTerminatingQuery(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
                return false;

            string sql = query.TrimStart();
            // Prefix test after trimming leading whitespace and ignoring case: "  Select 1" and
            // "updated" both match, so both return false.
            bool sqlStarted = DmlQueryStartsWith.Any(x => sql.StartsWith(x, StringComparison.OrdinalIgnoreCase));

            if (sqlStarted)
            {
                return false;
            }
            return true;
        }
    }
}
