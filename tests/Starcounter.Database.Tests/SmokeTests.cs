using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Starcounter.Database;
using Starcounter.Database.Tests.Model;
using Xunit;

[Collection("db")]
public class SmokeTests
{
    readonly ITransactor t;
    public SmokeTests(ModelDatabase db) => t = db.Services.GetRequiredService<ITransactor>();

    [Fact]
    public void InsertAndQuery()
    {
        var oid = t.Transact(d => { var p = d.Insert<Employee>(); p.Name = "Ada"; p.Age = 36; p.Salary = 1.5m; return d.GetOid(p); });
        var names = t.Transact(d => d.Sql<Person>("SELECT p FROM Starcounter.Database.Tests.Model.Person p WHERE p.Age = ?", 36).Select(p => p.Name + ((Employee)p).Salary).ToList());
        Assert.Equal(new[] { "Ada1.5" }, names);
    }
}
