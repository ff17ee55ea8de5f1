// Stand-in for the query processor's SQL processor: tokens, the set-specifier index, and DDL
// (CREATE TABLE, CREATE [UNIQUE] INDEX, DROP TABLE, DROP INDEX, ALTER TABLE ADD / DROP COLUMN)
// run through the ScDbMetalayer entry points in a transaction of its own.
using System;
using System.Collections.Generic;
using System.Linq;
using Starcounter.BluestarFFI;
using Starcounter.QueryProcessor;

namespace Starcounter.SqlProcessor
{
    public static class SqlProcessor
    {
        private static readonly Dictionary<string, byte> primitiveTypes = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
        {
            { "string", 1 }, { "binary", 2 }, { "long", 3 }, { "ulong", 4 }, { "decimal", 5 }, { "float", 6 }, { "double", 7 }, { "bool", 10 }
        };

        /// <summary>
        /// The stand-in reads set specifiers through the engine when it needs them, so there is no
        /// index handle to load.
        /// </summary>
        public static void LoadGlobalSetspecIndexHandle()
        {
        }

        /// <summary>
        /// The token of a table or column name; 0 when the engine has none.
        /// </summary>
        public static ulong GetTokenFromName(string name)
        {
            SqlStatement.Check(ScDbMetalayer.star_get_token(StaticDependencies.Current.ThreadData.Context, name, out var token));
            return token;
        }

        /// <summary>
        /// Runs the statement; returns the exception it failed with, or null.
        /// </summary>
        public static Exception ExecuteDdlQuery(string statement)
        {
            try
            {
                var p = new SqlParser(statement);
                Action run;
                if (p.Accept("create"))
                {
                    var unique = p.Accept("unique");
                    if (unique || p.Peek.Is("index"))
                    {
                        p.Expect("index");
                        var index = p.Name();
                        p.Expect("on");
                        var table = TableName(p.Name());
                        var columns = new List<StarIndexedColumn>();
                        p.Expect("(");
                        do
                        {
                            var column = p.Name();
                            var descending = p.Accept("desc");
                            if (!descending) p.Accept("asc");
                            columns.Add(new StarIndexedColumn { column_name = column, ascending = !descending });
                        } while (p.Accept(","));
                        p.Expect(")");
                        columns.Add(new StarIndexedColumn());
                        run = () => SqlStatement.Check(ScDbMetalayer.star_create_index_by_names(Context, index, table, columns.ToArray(), unique));
                    }
                    else
                    {
                        p.Expect("table");
                        var table = p.Name();
                        p.Expect("(");
                        var columns = new List<StarColumnDefinitionNames>();
                        do columns.Add(Column(p)); while (p.Accept(","));
                        p.Expect(")");
                        columns.Add(new StarColumnDefinitionNames());
                        run = () =>
                        {
                            SqlStatement.Check(ScDbMetalayer.star_crud_GetTypeId(Context, table, out var existing));
                            if (existing != 0)
                                throw ErrorCodes.ErrorCode.ToException(4177, $"Table {table} already exists.");
                            CheckTypes(columns, table);
                            SqlStatement.Check(ScDbMetalayer.star_create_table_by_names(Context, table, null, columns.ToArray(), out _));
                        };
                    }
                }
                else if (p.Accept("drop"))
                {
                    if (p.Accept("table"))
                    {
                        var table = TableName(p.Name());
                        run = () => SqlStatement.Check(ScDbMetalayer.star_drop_table_by_name(Context, table, false, false));
                    }
                    else
                    {
                        p.Expect("index");
                        var index = p.Name();
                        p.Expect("on");
                        var table = TableName(p.Name());
                        run = () => SqlStatement.Check(ScDbMetalayer.star_drop_index_by_table_and_name(Context, table, index));
                    }
                }
                else
                {
                    p.Expect("alter");
                    p.Expect("table");
                    var table = TableName(p.Name());
                    if (p.Accept("add"))
                    {
                        p.Accept("column");
                        var columns = new[] { Column(p), new StarColumnDefinitionNames() };
                        run = () =>
                        {
                            CheckTypes(columns, table);
                            SqlStatement.Check(ScDbMetalayer.star_alter_table_add_columns(Context, table, columns, out _));
                        };
                    }
                    else
                    {
                        p.Expect("drop");
                        p.Expect("column");
                        var column = p.Name();
                        run = () => SqlStatement.Check(ScDbMetalayer.star_alter_table_drop_column_by_names(Context, table, column, out _));
                    }
                }
                p.ExpectEnd();
                StaticDependencies.Current.TransactIgnoreHooks(() =>
                {
                    run();
                    SqlStatement.Check(ScDbMetalayer.star_update_reference_columns_types(Context));
                });
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        private static MetalayerContext Context => StaticDependencies.Current.ThreadData.Context;

        /// <summary>
        /// A bound type's full name for a short one; otherwise the name as given.
        /// </summary>
        private static string TableName(string name) => Schema.Resolve(name)?.Name ?? name;

        /// <summary>
        /// Refuses a column type that is neither primitive, nor a table, nor the table
        /// <paramref name="self"/> that the statement creates or alters.
        /// </summary>
        private static void CheckTypes(IEnumerable<StarColumnDefinitionNames> columns, string self)
        {
            foreach (var c in columns.Where(c => c.type_name != null && c.type_name != self))
            {
                SqlStatement.Check(ScDbMetalayer.star_crud_GetTypeId(Context, c.type_name, out var existing));
                if (existing == 0)
                    throw ErrorCodes.ErrorCode.ToException(4177, $"Type {c.type_name} of column {c.name} not found");
            }
        }

        private static StarColumnDefinitionNames Column(SqlParser p)
        {
            var name = p.Name();
            var typePosition = p.Peek.Position;
            var typeName = p.Name();
            var nullable = !p.Accept("not");
            if (!nullable) p.Expect("null");
            else p.Accept("null");
            if (primitiveTypes.TryGetValue(typeName, out var type))
                return new StarColumnDefinitionNames { name = name, primitive_type = type, is_nullable = nullable };
            return new StarColumnDefinitionNames { name = name, primitive_type = 8, type_name = TableName(typeName), is_nullable = true };
        }
    }
}
