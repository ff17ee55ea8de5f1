using Starcounter.Database.Data;
using Starcounter.Metadata.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;

namespace Starcounter.Database.Binding
{
    /// <summary>
    /// Builds runtime classes for stored types that have no CLR class of their own, so they can
    /// still be read through proxies.
    /// </summary>
    internal class DynamicProxyTypeGenerator
    {
        private readonly TypeBindingContext context;
        private readonly IMetadataLayerProxy metadataLayer;

        // A builder needed for type creates in proxy generation
        private readonly ModuleBuilder builder;
        // A mapping of database primitive type to primitive CLR types
        private readonly IReadOnlyDictionary<byte, Type> primitiveTypeTable;

        public DynamicProxyTypeGenerator(TypeBindingContext typeBindingContext, IMetadataLayerProxy metadataLayerProxy, ModuleBuilder moduleBuilder)
        {
            context = typeBindingContext ?? throw new ArgumentNullException(nameof(typeBindingContext));
            metadataLayer = metadataLayerProxy ?? throw new ArgumentNullException(nameof(metadataLayerProxy));
            builder = moduleBuilder ?? throw new ArgumentNullException(nameof(moduleBuilder));

            // Reverses DbType.PrimaryTypes into a primitive-code-to-CLR-type lookup; duplicate
            // codes would throw here.
            primitiveTypeTable = DbType.PrimaryTypes.ToDictionary(k => k.Value, v => v.Key);
        }

        // Generates proxies to the database and returns them as a package
        // whose type name is type id; type is proxy implementation
        public IEnumerable<KeyValuePair<Type, ushort>> GenerateProxies(IDictionary<Type, ushort> userDefinedTypes)
        {
            // We create composed packages where we apply different builders to different views

            IEnumerable<KeyValuePair<Type, ushort>> result = Enumerable.Empty<KeyValuePair<Type, ushort>>();

            //first we generate dynamic packages for the database types that cannot be found in our assemblies 

            context.Transactor.Transact(db =>
            {
                // Keeps stored types that are neither metadata nor already bound to a user class.
                var relevantTypes = db.GetTypesByTypeId().Where(t => !metadataLayer.IsMetadataType(t.Value) &&
                   !userDefinedTypes.Values.Contains(t.Key));

                if (relevantTypes.Any())
                {
                    var definitions = relevantTypes.Select(nameById => db.GetTypeView(nameById.Value));
                    var dynamicBuilder = CreateTypeBuilder(userDefinedTypes, definitions);

                    // Seeded with user types so generated types can inherit from or reference them
                    // by full name.
                    Dictionary<string, Type> finalTypes = userDefinedTypes.ToDictionary(k => k.Key.FullName, v => v.Key);

                    dynamicBuilder.Build(finalTypes, definitions.ToDictionary(i => i.Name));
                    // The query is lazy and is evaluated after the transaction ends; finalTypes
                    // holds the created types by then.
                    result = relevantTypes.Select(id => new KeyValuePair<Type, ushort>(finalTypes[id.Value], id.Key));
                }
            });
            return result;
        }

        private DatabaseTypeBuilder CreateTypeBuilder(IDictionary<Type, ushort> userDefinedTypes, IEnumerable<IDatabaseTypeView> viewsOfUndefinedTypes)
        {
            // We build a table of the polymorphism graph in order to
            // be able to reconstruct the polymorphism in the dynamic mappings

            var baseNames = userDefinedTypes.ToDictionary(k => k.Key.FullName, v => v.Key.BaseType?.FullName);

            // Add throws if a view name equals an existing key.
            foreach (var view in viewsOfUndefinedTypes)
                baseNames.Add(view.Name, view.BaseName);

            var typeBaseTable = new System.Collections.ObjectModel.ReadOnlyDictionary<string, string>(baseNames);

            return new DatabaseTypeBuilder(this.builder, primitiveTypeTable, typeBaseTable);
        }
    }
}
