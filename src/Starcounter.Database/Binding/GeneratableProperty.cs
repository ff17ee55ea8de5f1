/*
 * Holds the description of one property to be generated: its name, attributes, type and its get
 * and set accessors. Every value is fixed at construction.
 */
using System;
using System.Reflection;

namespace Starcounter.Database.Binding
{
    internal class GeneratableProperty
    {
        public string Name { get; }
        public PropertyAttributes Attributes { get; }
        public Type Type { get; }
        public GeneratableAccessor GetMethod { get; }
        public GeneratableAccessor SetMethod { get; }

        public GeneratableProperty(
            string name,
            PropertyAttributes attributes,
            Type type,
            GeneratableAccessor getMethod,
            GeneratableAccessor setMethod)
        {
            // All four references must be non-null, so a description always has both accessors and
            // a read-only or write-only one cannot be built.
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.Attributes = attributes;
            this.Type = type ?? throw new ArgumentNullException(nameof(type));
            this.GetMethod = getMethod ?? throw new ArgumentNullException(nameof(getMethod));
            this.SetMethod = setMethod ?? throw new ArgumentNullException(nameof(setMethod));
        }
    }
}
