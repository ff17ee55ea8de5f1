using System;
using System.Collections.Generic;
using System.Reflection;

namespace Starcounter.Database.Binding {
    /// <summary>
    /// This class is a runtime emulation of a user-defined type, that is, the object cannot be
    /// materialized and has neither fields in general nor methods.
    /// </summary>
    class NakedGeneratableClass : IGeneratableClass
    {
        public string FullName { get; }

        public IEnumerable<GeneratableProperty> Properties { get; }

        /// <summary>
        /// An always-empty constructor list is what makes this type impossible to instantiate
        /// through the binding.
        /// </summary>
        public IEnumerable<ConstructorInfo> Constructors { get; } = new ConstructorInfo[0];

        public Type Parent { get; set; }

        public Type Type { get; set; }

        public NakedGeneratableClass (
            IEnumerable<GeneratableProperty> properties,
            Type parent,
            string name
        ) {
            // Parent is not null-checked, so a null parent is stored as given.
            Parent = parent;
            // Null is rejected here, but an empty sequence is accepted for a type without
            // properties.
            Properties = properties ?? throw new ArgumentNullException (nameof (properties));
            FullName = name ?? throw new ArgumentNullException (nameof (name));
        }
    }
}
