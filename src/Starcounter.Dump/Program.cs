/*
 * Command-line tool that copies a database through an SQLite file. Unload reads every user table
 * in one database transaction and writes its definition, indexes, rows and column values into the
 * Dump_ tables inside one SQLite transaction, with base tables listed first. Reload reads the
 * whole file into a DumpContent and creates the tables and indexes in one database transaction. In
 * a second transaction it creates every row with its dumped oid and sets the values, non-reference
 * columns first and references last. ProxyTable, ProxyColumn and CrudHelper carry the schema and
 * do the per-column reads and writes in both directions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Starcounter.BluestarFFI;
using Starcounter.Database;
using Starcounter.Database.Binding;
using Starcounter.Database.Data;
using Starcounter.Metadata.Views;
using Starcounter.Tooling;
using DbCrud = Starcounter.Database.Data.DbCrud;

namespace Starcounter.Dump
{
    /// <summary>
    /// Unloads the user tables of a database, with their indexes and rows, into an SQLite file,
    /// and reloads them into a new database with the same object ids.
    /// Usage: unload|reload --database PATH --file PATH
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Dump_Values holds one row per object and column with an untyped Value, so each value
        /// keeps whatever SQLite type ToSqlite gave it.
        /// </summary>
        private static readonly string[] Schema =
        {
            "CREATE TABLE Dump_Tables (Name TEXT PRIMARY KEY, Base TEXT, Position INTEGER)",
            "CREATE TABLE Dump_Columns (TableName TEXT, Name TEXT, DataType TEXT, ReferenceType TEXT, Nullable INTEGER, Position INTEGER)",
            "CREATE TABLE Dump_Indexes (Name TEXT, TableName TEXT, IsUnique INTEGER)",
            "CREATE TABLE Dump_IndexColumns (IndexName TEXT, TableName TEXT, ColumnName TEXT, Position INTEGER, Ascending INTEGER)",
            "CREATE TABLE Dump_Rows (Oid INTEGER PRIMARY KEY, TableName TEXT)",
            "CREATE TABLE Dump_Values (Oid INTEGER, ColumnName TEXT, Value)"
        };

        public static int Main(string[] args)
        {
            // Options come in pairs after the verb; unknown options are skipped, and a trailing
            // option without a value is ignored.
            string verb = args.Length > 0 ? args[0] : null, database = null, file = null;
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--database") database = args[i + 1];
                else if (args[i] == "--file") file = args[i + 1];
            }
            // Exit code 2 means a usage error, 1 a run that failed with one of the caught
            // exception types, and 0 success; any other exception leaves Main uncaught.
            if ((verb != "unload" && verb != "reload") || database == null || file == null)
            {
                Console.Error.WriteLine("Usage: unload|reload --database PATH --file PATH");
                return 2;
            }
            try
            {
                return verb == "unload" ? Unload(database, file) : Reload(database, file);
            }
            catch (Exception e) when (e is DatabaseException || e is SqliteException || e is IOException || e is InvalidDataException)
            {
                Console.Error.WriteLine($"{verb} failed: {e.Message}");
                return 1;
            }
        }

        /// <summary>
        /// Both verbs use a single context and start the database only if it is not already
        /// running; OpenMode is Open for unload and CreateIfNotExists for reload.
        /// </summary>
        private static ServiceProvider Connect(string database, string openMode) =>
            new ServiceCollection()
                .AddStarcounter($"Database={database};ContextCount=1;OpenMode={openMode};StartMode=StartIfNotRunning;StopMode=IfWeStarted")
                .Configure<ProxyGenerationOptions>(o => o.UseDynamicProxies())
                .BuildServiceProvider();

        private static int Unload(string database, string file)
        {
            // An existing file is refused because the plain CREATE TABLE statements below would
            // fail on the tables of an earlier dump.
            if (File.Exists(file))
                throw new IOException($"The file {file} already exists.");
            using var provider = Connect(database, "Open");
            var transactor = provider.GetRequiredService<ITransactor>();
            var metalayer = new Metalayer(new TransactionHandleAccessor());
            var factory = new ProxyTableFactory(metalayer);
            using var sqlite = new SqliteConnection("Data Source=" + file);
            sqlite.Open();
            // All SQLite writes share this transaction, which is committed only after the database
            // transaction returns, so a failure while reading leaves nothing committed in the
            // file.
            using var tx = sqlite.BeginTransaction();
            foreach (var statement in Schema)
                Execute(sqlite, statement);
            int tables = 0, rows = 0;
            transactor.Transact(db =>
            {
                // User tables are all type views except metalayer types, keyed by name so that
                // AllColumns can follow base names.
                var user = db.GetTypeViews().Select(v => v.Name).Where(n => !StaticMetalayer.IsMetalayerType(n))
                    .Select(n => factory.CreateProxyTable(db, n)).ToDictionary(t => t.Name);
                // Base tables get the lower Position, and Reload creates tables in Position order,
                // so a base always exists before the tables derived from it.
                foreach (var table in BaseFirst(user.Values))
                {
                    Execute(sqlite, "INSERT INTO Dump_Tables (Name, Base, Position) VALUES (?1, ?2, ?3)", table.Name, table.BaseName, tables++);
                    var position = 0;
                    foreach (ProxyColumn c in table.Columns)
                        Execute(sqlite, "INSERT INTO Dump_Columns (TableName, Name, DataType, ReferenceType, Nullable, Position) VALUES (?1, ?2, ?3, ?4, ?5, ?6)",
                            table.Name, c.Name, c.DataTypeName, c.ReferenceTypeName, c.Nullable, position++);
                    foreach (var index in db.GetIndexViewsByTable(table.Name, false))
                    {
                        Execute(sqlite, "INSERT INTO Dump_Indexes (Name, TableName, IsUnique) VALUES (?1, ?2, ?3)", index.Name, table.Name, index.IsUnique);
                        var i = 0;
                        foreach (var column in index.Columns)
                            Execute(sqlite, "INSERT INTO Dump_IndexColumns (IndexName, TableName, ColumnName, Position, Ascending) VALUES (?1, ?2, ?3, ?4, ?5)",
                                index.Name, table.Name, column.ColumnName, i++, true);
                    }
                    var typeId = metalayer.GetTableTypeId(table.Name);
                    // Inherited columns are included, so a row's inherited values are dumped
                    // together with the row.
                    var columns = AllColumns(table, user).ToList();
                    var crud = new CrudHelper(metalayer, table.Name, columns);
                    // A dotted name is quoted part by part; for example Shop.Order becomes
                    // "Shop"."Order".
                    foreach (IDbProxy row in db.Sql<object>("SELECT t FROM \"" + table.Name.Replace(".", "\".\"") + "\" t"))
                    {
                        var oid = row.GetOid();
                        // Rows whose object type id is not this table's are skipped, so each oid
                        // is written under one table only and the Oid primary key of Dump_Rows
                        // holds.
                        if (metalayer.GetObjectTypeId(oid, row.DbGetReference()) != typeId)
                            continue;
                        rows++;
                        Execute(sqlite, "INSERT INTO Dump_Rows (Oid, TableName) VALUES (?1, ?2)", oid, table.Name);
                        foreach (var c in columns)
                            Execute(sqlite, "INSERT INTO Dump_Values (Oid, ColumnName, Value) VALUES (?1, ?2, ?3)", oid, c.Name, ToSqlite(crud.GetValue(oid, row.DbGetReference(), c.Name)));
                    }
                }
            });
            tx.Commit();
            Console.WriteLine($"Unloaded {tables} tables and {rows} rows to {file}");
            return 0;
        }

        private static int Reload(string database, string file)
        {
            // Reload needs an existing dump and a database folder that is missing or empty,
            // because it creates the database and reuses the dumped object ids.
            if (!File.Exists(file))
                throw new IOException($"The file {file} does not exist.");
            if (Directory.Exists(database) && Directory.EnumerateFileSystemEntries(database).Any())
                throw new IOException($"The database folder {database} is not empty.");
            // The whole dump is read and checked before the database is opened, so an unknown data
            // type fails before anything is created.
            var dump = ReadDump(file);
            using var provider = Connect(database, "CreateIfNotExists");
            var transactor = provider.GetRequiredService<ITransactor>();
            var metalayer = new Metalayer(new TransactionHandleAccessor());
            transactor.Transact(db =>
            {
                foreach (var table in dump.Tables)
                {
                    // Reference columns take their code directly; every other data type name was
                    // already checked in ReadDump, so the PrimitiveTypes lookup finds it.
                    var columns = table.Columns.Cast<ProxyColumn>().Select(c => new StarColumnDefinitionNames
                    {
                        name = c.Name,
                        primitive_type = c.DataTypeName == DataType.Reference ? (byte)8 : PrimitiveTypes[c.DataTypeName],
                        type_name = c.ReferenceTypeName,
                        is_nullable = c.Nullable
                    }).Append(new StarColumnDefinitionNames()).ToArray();
                    metalayer.CreateTableByName(table.Name, table.BaseName, columns, out _);
                }
                // Called once all tables exist; a reference column's target may be a table created
                // later in the loop above.
                metalayer.UpdateReferenceColumnsTypes();
                foreach (var (name, tableName, unique, columns) in dump.Indexes)
                    metalayer.CreateIndexesByName(name, tableName, columns.Append(new StarIndexedColumn()).ToArray(), unique ? 1 : 0);
            });
            transactor.Transact(db =>
            {
                var tables = dump.Tables.ToDictionary(t => t.Name);
                var created = new List<(ulong Oid, ulong Ref, CrudHelper Crud)>();
                // Rows are created in Oid order with their dumped ids, and each keeps its new
                // reference and a CrudHelper that covers inherited columns.
                foreach (var (oid, tableName) in dump.Rows)
                {
                    var table = tables.TryGetValue(tableName, out var t) ? t : throw new InvalidDataException($"Row {oid} names an unknown table {tableName}.");
                    DbCrud.CreateWithId(oid, out var dbRef, metalayer.GetCreateHandle(tableName));
                    created.Add((oid, dbRef, new CrudHelper(metalayer, tableName, AllColumns(table, tables))));
                }
                // References are written once every row exists.
                foreach (var references in new[] { false, true })
                    foreach (var (oid, dbRef, crud) in created)
                        foreach (var (column, value) in dump.Values.TryGetValue(oid, out var values) ? values : new List<(string, object)>())
                        {
                            // A value for a column that is in neither the row's table nor its
                            // bases stops the reload; a row with no stored values is still
                            // created.
                            if (!crud.HasSetter(column))
                                throw new InvalidDataException($"Row {oid} has a value for an unknown column {column}.");
                            // The first pass (false) writes non-reference columns and the second
                            // only reference columns; a null value resets the column to its
                            // default in either pass.
                            if ((AllColumns(tables[crud.TableName], tables).First(c => c.Name == column).DataTypeName == DataType.Reference) == references)
                                crud.SetValue(oid, dbRef, column, value);
                        }
            });
            Console.WriteLine($"Reloaded {dump.Tables.Count} tables and {dump.Rows.Count} rows from {file}");
            return 0;
        }

        /// <summary>
        /// ReadDump rejects any data type name that is not a key here and not reference.
        /// </summary>
        private static readonly Dictionary<string, byte> PrimitiveTypes = new Dictionary<string, byte>
        {
            { "string", 1 }, { "binary", 2 }, { "long", 3 }, { "ulong", 4 }, { "decimal", 5 }, { "float", 6 }, { "double", 7 }, { "bool", 10 }
        };

        private class DumpContent
        {
            public List<ProxyTable> Tables = new List<ProxyTable>();
            public List<(string Name, string Table, bool Unique, List<StarIndexedColumn> Columns)> Indexes = new();
            public List<(ulong Oid, string Table)> Rows = new();
            public Dictionary<ulong, List<(string Column, object Value)>> Values = new();
        }

        private static DumpContent ReadDump(string file)
        {
            using var sqlite = new SqliteConnection("Data Source=" + file + ";Mode=ReadOnly");
            sqlite.Open();
            var dump = new DumpContent();
            // Grouped by table in Position order; a table with no columns gets an empty group from
            // the lookup rather than an error.
            var columns = Query(sqlite, "SELECT TableName, Name, DataType, ReferenceType, Nullable FROM Dump_Columns ORDER BY TableName, Position")
                .Select(r => (Table: (string)r[0], Column: new ProxyColumn((string)r[1], (string)r[2], r[3] as string, (long)r[4] != 0)))
                .ToLookup(c => c.Table, c => c.Column);
            foreach (var c in columns.SelectMany(g => g))
                if (c.DataTypeName != DataType.Reference && !PrimitiveTypes.ContainsKey(c.DataTypeName))
                    throw new InvalidDataException($"Column {c.Name} has an unknown data type {c.DataTypeName}.");
            // Position order is the BaseFirst order that Unload wrote, which Reload relies on when
            // creating tables.
            foreach (var r in Query(sqlite, "SELECT Name, Base FROM Dump_Tables ORDER BY Position"))
                dump.Tables.Add(new ProxyTable((string)r[0], r[1] as string, columns[(string)r[0]]));
            var indexColumns = Query(sqlite, "SELECT IndexName, TableName, ColumnName, Ascending FROM Dump_IndexColumns ORDER BY IndexName, Position")
                .ToLookup(r => ((string)r[0], (string)r[1]), r => new StarIndexedColumn { column_name = (string)r[2], ascending = (long)r[3] != 0 });
            foreach (var r in Query(sqlite, "SELECT Name, TableName, IsUnique FROM Dump_Indexes"))
                dump.Indexes.Add(((string)r[0], (string)r[1], (long)r[2] != 0, indexColumns[((string)r[0], (string)r[1])].ToList()));
            foreach (var r in Query(sqlite, "SELECT Oid, TableName FROM Dump_Rows ORDER BY Oid"))
                dump.Rows.Add(((ulong)(long)r[0], (string)r[1]));
            foreach (var r in Query(sqlite, "SELECT Oid, ColumnName, Value FROM Dump_Values"))
            {
                var oid = (ulong)(long)r[0];
                if (!dump.Values.TryGetValue(oid, out var list))
                    dump.Values[oid] = list = new List<(string, object)>();
                // SQL NULL becomes null, which SetValue turns into a reset to the column default.
                list.Add(((string)r[1], r[2] is DBNull ? null : r[2]));
            }
            return dump;
        }

        /// <summary>
        /// The table's columns and those of its bases.
        /// </summary>
        private static IEnumerable<ProxyColumn> AllColumns(ProxyTable table, IDictionary<string, ProxyTable> tables) =>
            (table.BaseName != null && tables.TryGetValue(table.BaseName, out var b) ? AllColumns(b, tables) : Enumerable.Empty<ProxyColumn>())
                .Concat(table.Columns.Cast<ProxyColumn>());

        /// <summary>
        /// Depth counts only bases inside the given set, so a base outside it, such as a metalayer
        /// type, ends the count. For example, A with no base is 0, B over A is 1 and C over B is 2;
        /// equal depths sort by name.
        /// </summary>
        private static IEnumerable<ProxyTable> BaseFirst(IEnumerable<ProxyTable> tables)
        {
            var all = tables.ToDictionary(t => t.Name);
            int Depth(ProxyTable t) => t.BaseName != null && all.TryGetValue(t.BaseName, out var b) ? Depth(b) + 1 : 0;
            return all.Values.OrderBy(Depth).ThenBy(t => t.Name, StringComparer.Ordinal);
        }

        /// <summary>
        /// Maps values to types SQLite stores. A ulong keeps its bits as a long, so
        /// 18446744073709551615 becomes -1 and SetValue's unchecked cast turns it back. A bool
        /// becomes 1 or 0, a decimal becomes an invariant string so no digits are lost, and a float
        /// widens to double.
        /// </summary>
        private static object ToSqlite(object value) => value switch
        {
            null => DBNull.Value,
            ulong u => unchecked((long)u),
            bool b => b ? 1L : 0L,
            decimal d => d.ToString(System.Globalization.CultureInfo.InvariantCulture),
            float f => (double)f,
            _ => value
        };

        /// <summary>
        /// Parameters are named ?1, ?2 and so on in argument order, matching the statements above;
        /// null becomes SQL NULL.
        /// </summary>
        private static void Execute(SqliteConnection sqlite, string sql, params object[] values)
        {
            using var command = sqlite.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("?" + (i + 1), values[i] ?? DBNull.Value);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Every row is read into memory as an object array, so the reader is closed before the
        /// caller runs further commands.
        /// </summary>
        private static List<object[]> Query(SqliteConnection sqlite, string sql)
        {
            using var command = sqlite.CreateCommand();
            command.CommandText = sql;
            using var reader = command.ExecuteReader();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }
    }
}
