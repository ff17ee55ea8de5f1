/*
 * Describes one result column of a SQL query by its name and CLR type, and rejects blank names and
 * null types when it is constructed.
 */
using System;

namespace Starcounter.Database.Level1QPBridge
{
    internal class SqlResultColumn : ISqlResultColumn
    {
        public string Name { get; protected set; }

        public Type Type { get; protected set; }

        public SqlResultColumn(string name, Type type)
        {
            // Names that contain only whitespace, such as "  ", are rejected as well as null or
            // empty ones.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException(nameof(name));
            }

            Name = name;

            Type = type ?? throw new ArgumentNullException(nameof(type));
        }
    }
}
