/*
 * Tests star's unload and reload commands by running the built program through the Star helper.
 * One test dumps a database with a self-reference to a SQLite file and reloads it into a second
 * database. It then checks that rows, object ids, indexes and table info match. Another test
 * writes the dump tables by hand to check that a derived table and a fixed object id are
 * recreated. A third checks that a non-dump file is refused without leaving a database folder
 * behind.
 */
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Xunit;

public class DumpTests
{
    /// <summary>
    /// Selecting a.Friend prints the referenced object's id, so the comparison also covers object
    /// identity and not just values.
    /// </summary>
    const string Select = "SELECT a.Name, a.Legs, a.Weight, a.Tame, a.Friend.Name, a.Friend FROM Zoo.Animal a\n";

    [Fact]
    public void UnloadAndReloadKeepTablesIndexesRowsAndObjectIds()
    {
        using var star = new Star();
        star.Run(null, "new", "db");
        star.Run("CREATE TABLE Zoo.Animal (Name string, Legs long, Weight decimal, Tame bool, Friend Zoo.Animal)\n" +
                 "CREATE UNIQUE INDEX Animal_Name ON Zoo.Animal (Name)\n" +
                 "INSERT INTO Zoo.Animal (Name, Legs, Weight, Tame) VALUES ('Rex', 4, 12.5, true)\n" +
                 "INSERT INTO Zoo.Animal (Name, Legs) VALUES ('Tweety', 2)\n", "sql", "db");
        // The fourth output line is taken as the single result row, Rex's object id. That id feeds
        // both the UPDATE and the later Contains check.
        var rex = star.Run("SELECT a FROM Zoo.Animal a WHERE a.Name = 'Rex'\n", "sql", "db").Out.Split('\n')[3].Trim();
        star.Run($"UPDATE Zoo.Animal SET Friend = {rex} WHERE Name = 'Tweety'\n", "sql", "db");
        var unload = star.Run(null, "unload", "db", "dump.sqlite");
        // The expected counts are one table, Zoo.Animal, and two rows, Rex and Tweety.
        Assert.Equal((0, "Unloaded 1 tables and 2 rows to " + star.Path_("dump.sqlite")), (unload.Exit, unload.Out.Trim()));
        Assert.Equal(0, star.Run(null, "reload", "copy", "dump.sqlite").Exit);
        var original = star.Run(Select, "sql", "db").Out;
        // Tweety's Weight and Tame were never set, so they print as empty fields between the
        // separators.
        Assert.Contains("Tweety | 2 |  |  | Rex | " + rex, original);
        // Replace maps every "db" in the original output to "copy", for example in a header naming
        // the database. Everything else, object ids included, must match exactly.
        Assert.Equal(original.Replace("db", "copy"), star.Run(Select, "sql", "copy").Out);
        Assert.Equal(star.Run(null, "list", "index", "db").Out, star.Run(null, "list", "index", "copy").Out);
        Assert.Equal(star.Run(null, "info", "table", "db", "Zoo.Animal").Out, star.Run(null, "info", "table", "copy", "Zoo.Animal").Out);
        // Reloading into the now existing copy must fail with exit code 1.
        Assert.Equal(1, star.Run(null, "reload", "copy", "dump.sqlite").Exit);
    }

    [Fact]
    public void ReloadRecreatesDerivedTables()
    {
        using var star = new Star();
        // Fills the six Dump_ tables directly. Zoo.Dog names Zoo.Animal as its Base, and the
        // single row, oid 500, is stored as a Zoo.Dog with values for one inherited column and one
        // of its own.
        using (var sqlite = new SqliteConnection("Data Source=" + star.Path_("zoo.sqlite")))
        {
            sqlite.Open();
            var command = sqlite.CreateCommand();
            command.CommandText = string.Join(";",
                "CREATE TABLE Dump_Tables (Name TEXT PRIMARY KEY, Base TEXT, Position INTEGER)",
                "CREATE TABLE Dump_Columns (TableName TEXT, Name TEXT, DataType TEXT, ReferenceType TEXT, Nullable INTEGER, Position INTEGER)",
                "CREATE TABLE Dump_Indexes (Name TEXT, TableName TEXT, IsUnique INTEGER)",
                "CREATE TABLE Dump_IndexColumns (IndexName TEXT, TableName TEXT, ColumnName TEXT, Position INTEGER, Ascending INTEGER)",
                "CREATE TABLE Dump_Rows (Oid INTEGER PRIMARY KEY, TableName TEXT)",
                "CREATE TABLE Dump_Values (Oid INTEGER, ColumnName TEXT, Value)",
                "INSERT INTO Dump_Tables VALUES ('Zoo.Animal', NULL, 0), ('Zoo.Dog', 'Zoo.Animal', 1)",
                "INSERT INTO Dump_Columns VALUES ('Zoo.Animal', 'Name', 'string', NULL, 1, 0), ('Zoo.Animal', 'Pal', 'reference', 'Zoo.Dog', 1, 1), ('Zoo.Dog', 'Barks', 'bool', NULL, 0, 0)",
                "INSERT INTO Dump_Rows VALUES (500, 'Zoo.Dog')",
                "INSERT INTO Dump_Values VALUES (500, 'Name', 'Fido'), (500, 'Barks', 1)");
            command.ExecuteNonQuery();
        }
        Assert.Equal(0, star.Run(null, "reload", "db", "zoo.sqlite").Exit);
        Assert.Equal(new[] { "Zoo.Animal <none>", "Zoo.Dog Zoo.Animal" }, star.Run(null, "list", "table", "db").Out.Trim().Split('\n').Select(l => l.Trim()));
        // Querying the base table finds Fido through the derived row and prints oid 500 from
        // Dump_Rows as its id.
        Assert.Contains("Fido | 500", star.Run("SELECT a.Name, a FROM Zoo.Animal a\n", "sql", "db").Out);
        // Barks is stored in SQLite as the integer 1 and reads back as True.
        Assert.Contains("Fido | True", star.Run("SELECT d.Name, d.Barks FROM Zoo.Dog d\n", "sql", "db").Out);
    }

    [Fact]
    public void AFileThatIsNoDumpIsRefused()
    {
        using var star = new Star();
        File.WriteAllText(star.Path_("not.sqlite"), "no dump here");
        var (exit, _, error) = star.Run(null, "reload", "db", "not.sqlite");
        Assert.NotEqual(0, exit);
        Assert.StartsWith("reload failed:", error.Trim());
        // The failed reload must leave no db folder behind.
        Assert.False(Directory.Exists(star.Path_("db")));
    }
}
