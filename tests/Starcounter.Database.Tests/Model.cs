/*
 * Declares the abstract database classes used by the database tests: Person with an indexed Name
 * and a reference to another Person, Employee deriving from it, and AllTypes with one property for
 * each column type tested. ModelDatabase gives a temporary database all of this assembly's public
 * types. The xUnit collection "db" shares that one database across test classes. The NotBound
 * namespace holds classes without [Database].
 */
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
        /// <summary>
        /// ExportedTypes lists only public types, so NotPublic is left out. Color,
        /// DatabaseCollection, ModelDatabase itself and the public NotBound classes are all passed
        /// along with the [Database] classes.
        /// </summary>
        protected override IEnumerable<Type> ProvideDatabaseTypes() => typeof(Person).Assembly.ExportedTypes;
    }

    /// <summary>
    /// Test classes marked [Collection("db")] share one ModelDatabase instance, which xUnit creates
    /// before the first of them runs and disposes after the last.
    /// </summary>
    [CollectionDefinition("db")]
    public class DatabaseCollection : ICollectionFixture<ModelDatabase>
    {
    }
}

namespace Starcounter.Database.Tests.Model
{
    public enum Color : short { Red = 1, Green = 2 }

    [Database]
    public abstract class AllTypes
    {
        public abstract bool Bool { get; set; }
        public abstract byte Byte { get; set; }
        public abstract sbyte SByte { get; set; }
        public abstract short Short { get; set; }
        public abstract ushort UShort { get; set; }
        public abstract int Int { get; set; }
        public abstract uint UInt { get; set; }
        public abstract long Long { get; set; }
        public abstract ulong ULong { get; set; }
        public abstract char Char { get; set; }
        public abstract DateTime Time { get; set; }
        public abstract decimal Decimal { get; set; }
        public abstract float Float { get; set; }
        public abstract double Double { get; set; }
        public abstract string String { get; set; }
        /// <summary>
        /// Binary appears both plain and nullable, as int, DateTime and the enum do below, so both
        /// forms of each are covered.
        /// </summary>
        public abstract Binary Binary { get; set; }
        public abstract Binary? NullableBinary { get; set; }
        public abstract Color Color { get; set; }
        public abstract int? NullableInt { get; set; }
        public abstract DateTime? NullableTime { get; set; }
        public abstract Color? NullableColor { get; set; }
        public abstract Person Person { get; set; }
    }
}

namespace Starcounter.Database.Tests.NotBound
{
    /// <summary>
    /// Count is a public field rather than an abstract property, and the class has no [Database]
    /// attribute.
    /// </summary>
    public abstract class WithUnsupportedMember
    {
        public int Count;
    }

    public abstract class Generic<T>
    {
    }

    abstract class NotPublic
    {
    }
}
