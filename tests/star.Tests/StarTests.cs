/*
 * Runs the star command line end to end. The tests cover creating a database, help and
 * unknown-command output, an sql session fed on standard input, the list and info commands with
 * their flags, and clean. WithDatabase creates "db" and optionally runs SQL in it, asserting a
 * zero exit for each step. The Star instance it returns is disposed by the caller's using. Lines
 * splits output into non-empty lines with any trailing '\r' removed, so comparisons ignore blank
 * lines and line-ending style.
 */
using System.IO;
using System.Linq;
using Xunit;

public class StarTests
{
    /// <summary>
    /// For example, "a\r\n\r\nb\n" becomes ["a", "b"].
    /// </summary>
    static string[] Lines(string s) => s.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToArray();

    static Star WithDatabase(string sql = null)
    {
        var star = new Star();
        Assert.Equal(0, star.Run(null, "new", "db").Exit);
        if (sql != null)
            Assert.Equal(0, star.Run(sql, "sql", "db").Exit);
        return star;
    }

    [Fact]
    public void NewCreatesADatabaseAndAnExistingOneGivesItsErrorCode()
    {
        using var star = new Star();
        var (exit, output, _) = star.Run(null, "new", "db");
        Assert.Equal(0, exit);
        Assert.Equal("Created database db in " + star.Path_("db"), output.Trim());
        Assert.True(File.Exists(star.Path_("db/db.cfg")));
        // A process exit code keeps only its low byte here. The error code 10001 therefore shows
        // up as 10001 & 0xFF = 17, since 10001 = 39·256 + 17.
        Assert.Equal(10001 & 0xFF, star.Run(null, "new", "db").Exit);
    }

    [Fact]
    public void HelpAndUnknownCommands()
    {
        using var star = new Star();
        // With no command, the usage text goes to standard output and the exit code is 1.
        var none = star.Run(null);
        Assert.Equal(1, none.Exit);
        Assert.Contains("Usage: star [command] [options]", none.Out);
        var typo = star.Run(null, "lst");
        Assert.Equal(1, typo.Exit);
        Assert.Contains("Unrecognized command or argument 'lst'", typo.Error);
        Assert.Contains("Most similar commands are", typo.Error);
        Assert.Contains("  list", typo.Error);
        var help = star.Run(null, "info", "table", "-h");
        Assert.Equal(0, help.Exit);
        Assert.Contains("Usage: star info table [options] <db> <table>", help.Out);
        // A command group without a subcommand also exits with 1.
        Assert.Equal(1, star.Run(null, "list").Exit);
    }

    [Fact]
    public void SqlSessionRunsStatementsAndGoesOnAfterAFailure()
    {
        using var star = WithDatabase();
        // The session includes an invalid statement, "SELECT FROM nothing". The statements after
        // it must still run, the exit code stays 0, and the syntax error appears only on standard
        // error.
        var (exit, output, error) = star.Run(string.Join("\n",
            "CREATE TABLE Shop.Item (Name string, Qty long)",
            "INSERT INTO Shop.Item (Name, Qty) VALUES ('Apple', 3)",
            "INSERT INTO Shop.Item (Name, Qty) VALUES ('Pear', 5)",
            "SELECT i.Name, i.Qty FROM Shop.Item i ORDER BY i.Qty DESC",
            "SELECT FROM nothing",
            "UPDATE Shop.Item SET Qty = 7 WHERE Name = 'Apple'",
            "DELETE FROM Shop.Item WHERE Name = 'Pear'",
            "SELECT * FROM Shop.Item",
            ""), "sql", "db");
        Assert.Equal(0, exit);
        var lines = Lines(output);
        Assert.Equal("Connecting to db ...", lines[0]);
        // ORDER BY Qty DESC puts Pear (5) before Apple (3).
        Assert.Contains("Name | Qty\nPear | 5\nApple | 3\n", output.Replace("\r", ""));
        Assert.Contains("ScErrSQLIncorrectSyntax", error);
        // Trimming trailing newlines and adding exactly one makes the EndsWith check independent
        // of how the output ends. The final SELECT * shows Apple at 7, after the update and the
        // delete of Pear.
        Assert.EndsWith("Name | Qty\nApple | 7\n", output.Replace("\r", "").TrimEnd('\n') + "\n");
    }

    [Fact]
    public void ListTablesAndIndexes()
    {
        using var star = WithDatabase("CREATE TABLE Shop.Item (Name string)\nCREATE TABLE Shop.Fruit (Kind string)\nCREATE UNIQUE INDEX Item_Name ON Shop.Item (Name)\nCREATE INDEX Fruit_Kind ON Shop.Fruit (Kind)\n");
        // By default only user tables are listed, in creation order, as "name base".
        Assert.Equal(new[] { "Shop.Item <none>", "Shop.Fruit <none>" }, Lines(star.Run(null, "list", "table", "db").Out));
        var system = Lines(star.Run(null, "list", "table", "db", "-s").Out);
        Assert.Contains("Starcounter.Metadata.RawView Starcounter.Metadata.Table", system);
        Assert.DoesNotContain("Shop.Item <none>", system);
        // With both -u and -s, the system list gains exactly the two user tables.
        Assert.Equal(system.Length + 2, Lines(star.Run(null, "list", "table", "db", "-u", "-s").Out).Length);
        // The -f letters pick and order the fields, so "bt" prints the base before the table.
        Assert.Equal(new[] { "<none> Shop.Item", "<none> Shop.Fruit" }, Lines(star.Run(null, "list", "table", "db", "-f", "bt").Out));
        Assert.Equal(new[] { "Item_Name Shop.Item True", "Fruit_Kind Shop.Fruit False" }, Lines(star.Run(null, "list", "index", "db").Out));
        // A table argument restricts the list to that table's indexes, and "iu" prints the name
        // and the unique flag.
        Assert.Equal(new[] { "Fruit_Kind False" }, Lines(star.Run(null, "list", "index", "db", "Shop.Fruit", "-f", "iu").Out));
        // With -i this database lists no index at all.
        Assert.Empty(Lines(star.Run(null, "list", "index", "db", "-i").Out));
    }

    [Fact]
    public void InfoOnTablesAndIndexes()
    {
        using var star = WithDatabase("CREATE TABLE Shop.Item (Name string, Qty long NOT NULL)\nCREATE INDEX Item_Name ON Shop.Item (Name)\n");
        // The default line is name, type, then two flags. Qty is declared NOT NULL and shows False
        // in the first flag, while Name shows True.
        Assert.Equal(new[] { "Name string True False", "Qty long False False" }, Lines(star.Run(null, "info", "table", "db", "Shop.Item").Out));
        // Adding -u -s -i and the full format "ctnib" yields five columns, the last naming
        // MotherOfAllLayouts as its base.
        var all = Lines(star.Run(null, "info", "table", "db", "Shop.Item", "-u", "-s", "-i", "-f", "ctnib").Out);
        Assert.Equal("__type_id ulong False True Starcounter.Internal.Metadata.MotherOfAllLayouts", all.Last());
        Assert.Equal(5, all.Length);
        // Without -u the two user columns drop out, leaving exactly the other three names of the
        // full listing, in the same order.
        Assert.Equal(all.Skip(2).Select(l => l.Split(' ')[0]), Lines(star.Run(null, "info", "table", "db", "Shop.Item", "-s", "-i", "-f", "c").Out));
        var missing = star.Run(null, "info", "table", "db", "Nope");
        // A missing table gives exit code 1 and its message on standard error.
        Assert.Equal((1, "Table \"Nope\" not found"), (missing.Exit, missing.Error.Trim()));
        Assert.Equal(new[] { "Name Shop.Item" }, Lines(star.Run(null, "info", "index", "db", "Item_Name").Out));
        // "bc" prints the table and then the column for each index column.
        Assert.Equal(new[] { "Shop.Item Name" }, Lines(star.Run(null, "info", "index", "db", "Item_Name", "-f", "bc").Out));
        Assert.Equal(1, star.Run(null, "info", "index", "db", "Nope").Exit);
    }

    [Fact]
    public void CleanPurgesDroppedTablesAndColumns()
    {
        using var star = WithDatabase("CREATE TABLE Shop.Item (Name string, Note string)\nINSERT INTO Shop.Item (Name, Note) VALUES ('Apple', 'Crunchy')\nCREATE TABLE Shop.Gone (Label string)\nINSERT INTO Shop.Gone (Label) VALUES ('Vanished')\nALTER TABLE Shop.Item DROP COLUMN Note\nDROP TABLE Shop.Gone\n");
        // The data file is read as UTF-16 so that stored string values can be found by plain text
        // search. Before clean, values of the dropped column and table are still there.
        string Stored() => System.Text.Encoding.Unicode.GetString(File.ReadAllBytes(star.Path_("db/db.data")));
        Assert.Contains("Crunchy", Stored());
        Assert.Contains("Vanished", Stored());
        var (exit, output, _) = star.Run(null, "clean", "db");
        Assert.Equal((0, "Database has been successfully cleaned."), (exit, output.Trim()));
        Assert.DoesNotContain("Crunchy", Stored());
        Assert.DoesNotContain("Vanished", Stored());
        // Clean removes only dropped data; the remaining row is still readable.
        Assert.Contains("Apple", star.Run("SELECT * FROM Shop.Item\n", "sql", "db").Out);
    }
}
