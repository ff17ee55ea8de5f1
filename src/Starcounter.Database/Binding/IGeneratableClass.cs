/*
 * Declares a class to be generated: its full name, the properties and constructors to emit, and
 * settable Type and Parent slots.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Starcounter.Database.Binding
{
    internal interface IGeneratableClass
    {
        string FullName { get; }
        IEnumerable<GeneratableProperty> Properties { get; }
        IEnumerable<ConstructorInfo> Constructors { get; }
        Type Type { get; set; }
        Type Parent { get; set; }
    }
}
