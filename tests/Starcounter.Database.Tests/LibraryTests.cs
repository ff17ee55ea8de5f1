/*
 * Integration tests of the database library against the model database shared through the "db"
 * collection: hosting through AddStarcounter, binding classes to tables, value round trips, object
 * access and transactions, SQL, DDL, change tracking and metadata views. Most tests use the
 * transactor from the shared provider, and rows they insert are not removed, so queries filter on
 * names or values unique to their test. The first two tests instead build their own provider over
 * a new temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Starcounter.Database;
using Starcounter.Database.Binding;
using Starcounter.Database.Bluestar.Abstractions;
using Starcounter.Database.ChangeTracking;
using Starcounter.Database.Hosting.Abstractions;
using Starcounter.Database.Logging;
using Starcounter.Database.Tests.Model;
using Starcounter.Metadata.Views;
using Xunit;

[Collection("db")]
public class LibraryTests
{
    /// <summary>
    /// Namespace prefix of the model classes; bound tables and their auto indexes carry the full
    /// class name, as the metadata assertions show.
    /// </summary>
    const string Model = "Starcounter.Database.Tests.Model.";
    readonly ModelDatabase db;
    readonly ITransactor t;

    public LibraryTests(ModelDatabase database)
    {
        db = database;
        t = db.Services.GetRequiredService<ITransactor>();
    }

    /// <summary>
    /// Each call builds a separate provider; the first test relies on disposing it, together with
    /// StopMode=IfWeStarted, to stop the engine it started.
    /// </summary>
    static ServiceProvider Provider(string connectionString) =>
        new ServiceCollection().AddStarcounter(connectionString).BuildServiceProvider();

    [Fact]
    public void AddStarcounterCreatesAMissingDatabaseStartsItsEngineAndStopsIt()
    {
        // A random parent with a child folder "created": the database takes the child's name, so
        // its config is created.cfg, and the whole random parent is deleted at the end.
        var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "created");
        DatabaseInstanceAvailability availability;
        using (var provider = Provider("Database=" + dir + ";OpenMode=CreateIfNotExists;StartMode=StartIfNotRunning;StopMode=IfWeStarted"))
        {
            var engine = provider.GetRequiredService<IDatabaseEngine>();
            // Taken from the instance id while the provider is alive, so readiness can still be
            // polled after the provider is disposed.
            availability = DatabaseInstanceAvailability.For(engine.Instance.Uuid);
            Assert.True(File.Exists(Path.Combine(dir, "created.cfg")));
            Assert.True(availability.IsInstanceReady());
        }
        // The engine may still be stopping when Dispose returns, so readiness is polled up to 100
        // times at 50 ms, about five seconds, before asserting it is down.
        for (var i = 0; i < 100 && availability.IsInstanceReady(); i++)
            System.Threading.Thread.Sleep(50);
        Assert.False(availability.IsInstanceReady());
        Directory.Delete(Path.GetDirectoryName(dir), true);
    }

    [Fact]
    public void OpenModeOpenOnAMissingDatabaseRaisesDatabaseNotFound()
    {
        var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        using var provider = Provider("Database=" + dir + ";OpenMode=Open");
        // With OpenMode=Open, resolving the engine must fail with code 10002 and must not create
        // the folder.
        var e = Assert.Throws<DatabaseNotFoundException>(() => provider.GetRequiredService<IDatabaseEngine>());
        Assert.Equal(10002u, e.Code);
        Assert.False(Directory.Exists(dir));
    }

    [Fact]
    public void ClassHierarchyBecomesTablesWithBasesAndAutoIndex()
    {
        t.Transact(d =>
        {
            // Employee's view names Person as its base and lists only its own Salary column; the
            // automatic index on Person.Name is named table_column_AUTO.
            Assert.Equal(Model + "Person", d.GetTypeView(Model + "Employee").BaseName);
            Assert.Null(d.GetTypeView(Model + "Person").BaseName);
            Assert.Equal(new[] { "Salary" }, d.GetTypeView(Model + "Employee").Properties.Select(p => p.Name));
            var index = d.GetIndexView(Model + "Person_Name_AUTO");
            Assert.Equal(Model + "Person", index.TableName);
            Assert.Equal(new[] { "Name" }, index.Columns.Select(c => c.ColumnName));
        });
    }

    [Fact]
    public void RejectedDeclarations()
    {
        // ValidateType refuses a generic type and a non-public one, while a type with an
        // unsupported member is refused only by Bind, whose message names the type.
        Assert.Throws<InvalidDatabaseClassDeclarationException>(() => DatabaseSchemaTypeBinder.ValidateType(typeof(Starcounter.Database.Tests.NotBound.Generic<int>)));
        Assert.Throws<InvalidDatabaseClassDeclarationException>(() => DatabaseSchemaTypeBinder.ValidateType(typeof(LibraryTests).Assembly.GetType("Starcounter.Database.Tests.NotBound.NotPublic")));
        var options = new TypeBindingOptions { Types = new[] { typeof(Starcounter.Database.Tests.NotBound.WithUnsupportedMember) } };
        var binder = new DatabaseSchemaTypeBinder(new TypeBindingContext(new NopLogger.Factory(), t, options), new MetadataDdlOverStaticAPI());
        var e = Assert.Throws<InvalidDatabaseClassDeclarationException>(() => binder.Bind());
        Assert.Contains("WithUnsupportedMember", e.Message);
    }

    [Fact]
    public void EveryMappedTypeRoundTripsAndPersists()
    {
        var time = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        var oid = t.Transact(d =>
        {
            var friend = d.Insert<Person>();
            friend.Name = "Friend";
            var a = d.Insert<AllTypes>();
            // Values beyond the next smaller signed range (200, 60000, 4000000000) and the
            // extremes of long and ulong check that no column narrows a value or changes its sign.
            a.Bool = true; a.Byte = 200; a.SByte = -5; a.Short = -300; a.UShort = 60000; a.Int = -70000; a.UInt = 4000000000;
            a.Long = long.MinValue; a.ULong = ulong.MaxValue; a.Char = 'ж'; a.Time = time; a.Decimal = -12.345678m;
            a.Float = 1.5f; a.Double = Math.PI; a.String = "häj"; a.Binary = new Binary(new byte[] { 1, 2, 3 }); a.NullableBinary = new Binary(new byte[] { 4 });
            a.Color = Color.Green; a.NullableInt = 7; a.NullableTime = null; a.NullableColor = Color.Red;
            a.Person = friend;
            return d.GetOid(a);
        });
        t.Transact(d =>
        {
            var a = d.Get<AllTypes>(oid);
            Assert.True(a.Bool);
            Assert.Equal((200, -5, -300, 60000, -70000, 4000000000u), (a.Byte, a.SByte, a.Short, a.UShort, a.Int, a.UInt));
            Assert.Equal((long.MinValue, ulong.MaxValue, 'ж'), (a.Long, a.ULong, a.Char));
            Assert.Equal(time, a.Time);
            Assert.Equal((-12.345678m, 1.5f, Math.PI, "häj"), (a.Decimal, a.Float, a.Double, a.String));
            Assert.Equal(new Binary(new byte[] { 1, 2, 3 }), a.Binary);
            Assert.Equal(new Binary(new byte[] { 4 }), a.NullableBinary);
            Assert.Equal((Color.Green, 7, (DateTime?)null, Color.Red), (a.Color, a.NullableInt, a.NullableTime, a.NullableColor));
            Assert.Equal("Friend", a.Person.Name);
            // Setting the nullables and the reference to null in a separate transaction checks
            // that a null written later is stored, not only a value never set.
            a.NullableInt = null;
            a.Person = null;
            a.NullableBinary = null;
        });
        t.Transact(d => Assert.Equal((null, null, null), (d.Get<AllTypes>(oid).NullableInt, d.Get<AllTypes>(oid).Person, d.Get<AllTypes>(oid).NullableBinary)));
        // The single .data file must contain the string as UTF-16 bytes, so the value has reached
        // the data file and is not only held in memory.
        var data = File.ReadAllBytes(Directory.GetFiles(db.Services.GetRequiredService<IDatabaseEnvironment>().DataDirectory, "*.data").Single());
        Assert.Contains("häj", System.Text.Encoding.Unicode.GetString(data));
    }

    [Fact]
    public async Task ObjectsGetDeleteOidEqualsAndTransactVariants()
    {
        var oid = t.Transact(d => { var p = d.Insert<Person>(); p.Name = "Eve"; return d.GetOid(p); });
        t.Transact(d =>
        {
            var a = d.Get<Person>(oid);
            Assert.True(d.Equals(a, d.Sql<Person>("SELECT p FROM " + Model + "Person p WHERE p.Name = ?", "Eve").First()));
            // An oid 100000 past a live one is expected to give null rather than throw, while
            // GetOid on a non-database object throws.
            Assert.Null(d.Get<Person>(oid + 100000));
            Assert.Throws<ArgumentOutOfRangeException>(() => d.GetOid("not an object"));
            d.Delete(a);
        });
        t.Transact(d => Assert.Null(d.Get<Person>(oid)));
        var other = t.Transact(d => d.GetOid(d.Insert<Person>()));
        Assert.True(t.TryTransact(d => d.Get<Person>(other).Age = 1));
        // The inner Transact commits an update to the same row while the outer transaction is
        // open, so the outer commit conflicts and TryTransact returns false; the inner value 3 is
        // what remains.
        Assert.False(t.TryTransact(d =>
        {
            d.Get<Person>(other).Age = 2;
            t.Transact(inner => inner.Get<Person>(other).Age = 3);
        }));
        t.Transact(d => Assert.Equal(3, d.Get<Person>(other).Age));
        // Eve was deleted above, so the count is 0 as long as no other test inserts a Person named
        // Eve.
        var count = await t.TransactAsync(d => d.Sql<Person>("SELECT p FROM " + Model + "Person p WHERE p.Name = ?", "Eve").Count());
        Assert.Equal(0, count);
    }

    [Fact]
    public void SqlWithParametersScalarsRowsAndLiterals()
    {
        t.Transact(d =>
        {
            foreach (var (name, age) in new[] { ("Sql1", 101), ("Sql2", 102), ("Sql3", 103) })
            {
                var e = d.Insert<Employee>();
                e.Name = name; e.Age = age; e.Salary = age;
            }
        });
        t.Transact(d =>
        {
            // Sql1 (101) fails Age >= 102, leaving Sql2 and Sql3, ordered descending as 103, 102.
            var ages = d.Sql<int>("SELECT p.Age FROM " + Model + "Person p WHERE p.Age >= ? AND (p.Name = ? OR p.Name = ?) ORDER BY p.Age DESC", 102, "Sql2", "Sql3").ToList();
            Assert.Equal(new[] { 103, 102 }, ages);
            // The short name Employee is accepted here, and AS Years renames the second result
            // column.
            var result = d.Sql<ISqlResultRow>("SELECT p.Name, p.Age AS Years FROM Employee p WHERE p.Name = ?", "Sql1");
            Assert.Equal(new[] { "Name", "Years" }, result.Columns.Select(c => c.Name));
            Assert.Equal(typeof(int), result.Columns[1].Type);
            var row = result.Single();
            Assert.Equal(("Sql1", 101), ((string)row.GetValue(0), (int)row.GetValue(1)));
            var qp = db.Services.GetRequiredService<Starcounter.Database.Abstractions.IQueryProcessor>();
            // SlowSql accepts the literal 101 in the query text, while Sql refuses the same text
            // with error 7029.
            Assert.Equal(1, qp.SlowSql<Person>("SELECT p FROM " + Model + "Person p WHERE p.Age = 101").Count());
            var e = Assert.ThrowsAny<Exception>(() => d.Sql<Person>("SELECT p FROM " + Model + "Person p WHERE p.Age = 101").ToList());
            Assert.Contains("ScErrUnsupportLiteral (SCERR7029): Literals are not supported in the query.", e.Message);
            // An unknown property must fail with a message that names it.
            var bad = Assert.ThrowsAny<Exception>(() => d.Sql<Person>("SELECT p FROM " + Model + "Person p WHERE p.Nope = ?", 1).ToList());
            Assert.Contains("Nope", bad.Message);
        });
    }

    [Fact]
    public void DdlCreatesTablesAndIndexesVisibleInTheMetadataViews()
    {
        var ddl = db.Services.GetRequiredService<IDdlExecutor>();
        // Label and Count are primitive columns, with NOT NULL making Count not nullable; Owner
        // names a class and becomes a nullable reference, reported by its short name Person with
        // the full name in ReferenceTypeName.
        ddl.Execute("CREATE TABLE DdlItem (Label string, Count long NOT NULL, Owner " + Model + "Person)");
        ddl.Execute("CREATE UNIQUE INDEX DdlItem_Label ON DdlItem (Label DESC)");
        t.Transact(d =>
        {
            var view = d.GetTypeView("DdlItem");
            Assert.Equal(new[] { ("Label", "string", true), ("Count", "long", false), ("Owner", "Person", true) },
                view.Properties.Select(p => (p.Name, p.DataType, p.IsNullable)));
            Assert.Equal(Model + "Person", view.Properties.Last().ReferenceTypeName);
            Assert.True(d.GetIndexView("DdlItem_Label").IsUnique);
            Assert.Equal(new[] { "DdlItem_Label" }, d.GetIndexViewsByTable("DdlItem").Select(i => i.Name));
        });
        // Reusing an index name must give code 4187, recreating the table must fail, and an
        // unknown type such as datetime must be named in the error.
        var again = Assert.ThrowsAny<DatabaseException>(() => ddl.Execute("CREATE INDEX DdlItem_Label ON DdlItem (Label)"));
        Assert.Equal(4187u, again.Code);
        Assert.ThrowsAny<Exception>(() => ddl.Execute("CREATE TABLE DdlItem (X long)"));
        Assert.Contains("datetime", Assert.ThrowsAny<DatabaseException>(() => ddl.Execute("CREATE TABLE DdlOwner (Born datetime)")).Message);
        // DDL sent through Sql inside an open transaction is refused with the DDL-locked error.
        var locked = Assert.ThrowsAny<Exception>(() => t.Transact(d => d.Sql<object>("CREATE TABLE Locked (X long)").ToList()));
        Assert.Contains("ScErrCantExecuteDDLTransactLocked", locked.Message);
    }

    [Fact]
    public async Task AContextSlotSetTwiceIsTakenOnce()
    {
        // Two slots; setting slot 1 twice still lets only one wait take it, so the following wait
        // with a zero timeout throws TimeoutException.
        var slots = new Starcounter.Database.Data.AutoResetEventArraySlim(2);
        slots.Set(1);
        slots.Set(1);
        Assert.Equal(1, slots.WaitAny());
        await Assert.ThrowsAsync<TimeoutException>(() => slots.WaitAnyAsync(0, default));
    }

    [Fact]
    public void ChangeTrackerListsTheChangesOfTheTransaction()
    {
        // Two persons are committed first so the next transaction can update one and delete the
        // other.
        var (kept, gone) = t.Transact(d => (d.GetOid(d.Insert<Person>()), d.GetOid(d.Insert<Person>())));
        t.Transact(d =>
        {
            var added = d.GetOid(d.Insert<Person>());
            d.Get<Person>(kept).Age = 5;
            d.Delete(d.Get<Person>(gone));
            var changes = d.ChangeTracker.Changes.ToList();
            // One change per object, in the order made: insert, update, delete.
            Assert.Equal(new[] { (added, ChangeType.Insert), (kept, ChangeType.Update), (gone, ChangeType.Delete) },
                changes.Select(c => (c.Oid, c.Type)));
        });
        // A new transaction starts with no changes listed.
        t.Transact(d => Assert.Empty(d.ChangeTracker.Changes));
    }

    [Fact]
    public void MetadataViews()
    {
        t.Transact(d =>
        {
            Assert.Contains(d.GetTypeViews(), v => v.Name == Model + "AllTypes");
            var props = d.GetTypeView(Model + "AllTypes").Properties.ToDictionary(p => p.Name);
            // Int maps to a long column and Time to ulong with primitive type 4; a nullable
            // property gives a nullable column, and a reference column reports the class's short
            // name.
            Assert.Equal(("long", false), (props["Int"].DataType, props["Int"].IsNullable));
            Assert.Equal(("long", true), (props["NullableInt"].DataType, props["NullableInt"].IsNullable));
            Assert.Equal(("ulong", (byte?)4), (props["Time"].DataType, props["Time"].PrimitiveType));
            Assert.Equal("Person", props["Person"].DataType);
            // Passing true includes internal tables: AllTypes' base is then MotherOfAllLayouts,
            // whose three system columns are listed.
            var mother = d.GetTypeView(Model + "AllTypes", true).BaseName;
            Assert.Equal("Starcounter.Internal.Metadata.MotherOfAllLayouts", mother);
            Assert.Equal(new[] { "__id", "__setspecifier", "__type_id" }, d.GetTypeView(mother, true).Properties.Select(p => p.Name));
            Assert.Contains(d.GetIndexViews(), i => i.Name == Model + "Person_Name_AUTO");
            // Index views by table include inherited indexes by default, so Employee shows
            // Person's auto index; passing false leaves only Employee's own, of which there are
            // none.
            Assert.Contains(d.GetIndexViewsByTable(Model + "Employee"), i => i.Name == Model + "Person_Name_AUTO");
            Assert.Empty(d.GetIndexViewsByTable(Model + "Employee", false));
            // A missing table or index throws NamedObjectNotFoundException, which carries the name
            // asked for.
            var missing = Assert.Throws<NamedObjectNotFoundException>(() => d.GetTypeView("No.Such.Table"));
            Assert.Equal("No.Such.Table", missing.Name);
            Assert.Throws<NamedObjectNotFoundException>(() => d.GetIndexView("NoSuchIndex"));
        });
    }
}
