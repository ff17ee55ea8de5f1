using System;
using System.Collections.Generic;
using Starcounter.Database;
using Starcounter.Database.TestResources;
using Xunit;

namespace Starcounter.Database.Tests.Model
{
    [Database]
    public abstract class Person
    {
        [Index]
        public abstract string Name { get; set; }
        public abstract int Age { get; set; }
        public abstract Person Friend { get; set; }
    }

    [Database]
    public abstract class Employee : Person
    {
        public abstract decimal Salary { get; set; }
    }

    /// <summary>
    /// One database for the test process: the runtime binds once per process.
    /// </summary>
    public class ModelDatabase : TemporaryDatabase
    {
        protected override IEnumerable<Type> ProvideDatabaseTypes() => typeof(Person).Assembly.ExportedTypes;
    }

    [CollectionDefinition("db")]
    public class DatabaseCollection : ICollectionFixture<ModelDatabase>
    {
    }
}
