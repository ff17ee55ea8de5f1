/*
 * Describes an existing CLR type as the input to proxy subclass generation. It exposes the type's
 * full name, its declared constructors, and the properties found by the context's
 * PropertyDiscovery, turned into GeneratableProperty entries with get and set accessors.
 * ConcreteProxyTypeCreator wraps an abstract type this way before handing it to SubClassBuilder,
 * and the wrapped type is the Parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Starcounter.Database.Binding
{
    /// <summary>
    /// A generatable class that is based on an existing type.
    /// </summary>
    internal class GeneratableClassFromType : IGeneratableClass
    {
        private readonly Type type;
        private readonly TypeBindingContext context;

        public string FullName { get; }

        public IEnumerable<GeneratableProperty> Properties { get; }

        public IEnumerable<ConstructorInfo> Constructors { get; }

        /// <summary>
        /// The type that's used to generate a proxy.
        /// </summary>
        public Type Type { get; set; }

        public GeneratableClassFromType(Type databaseType, TypeBindingContext bindingContext)
        {
            type = databaseType ?? throw new ArgumentNullException(nameof(databaseType));
            context = bindingContext ?? throw new ArgumentNullException(nameof(bindingContext));
            FullName = type.FullName;
            Properties = GetProperties(databaseType);
            // DeclaredConstructors includes non-public constructors, not only public ones.
            Constructors = type.GetTypeInfo().DeclaredConstructors;
        }

        /// <summary>
        /// The parent type is the existing type that we want to generate a proxy
        /// for.
        /// </summary>
        public Type Parent
        {
            get
            {
                return type;
            }
            // Parent is fixed to the wrapped type, and any attempt to set it throws.
            set
            {
                throw new InvalidOperationException("You can't set the parent of a class that's generated from a type");
            }
        }

        private IEnumerable<GeneratableProperty> GetProperties(Type type)
        {
            // The projection is deferred, so each enumeration of Properties creates new
            // GeneratableProperty objects.
            return context.PropertyDiscovery.GetProperties(type, true).Select(x => CreateGeneratableProperty(x));
        }

        private GeneratableProperty CreateGeneratableProperty(PropertyInfo pi)
        {
            // Every discovered property needs both a getter and a setter, since the attributes of
            // both accessors are copied.
            return new GeneratableProperty(pi.Name, pi.Attributes, pi.PropertyType,
                                                        new GeneratableAccessor("get", pi.Name, pi.GetMethod.Attributes),
                                                        new GeneratableAccessor("set", pi.Name, pi.SetMethod.Attributes));
        }
    }
}
