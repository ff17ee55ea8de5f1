/*
 * Turns a map of database types to ushort type ids into the proxy factory repository used at
 * runtime. Build first separates the types the metadata layer recognises, builds their repository,
 * publishes it to ProxyMap.Instance and registers their factories. It then lets each participant
 * add entries to a copy of the remaining user types, builds those, merges both parts and publishes
 * the merge. PartialBuilder builds each part, pairing every type with a factory and indexing
 * factories by type id.
 */
using Microsoft.Extensions.Logging;
using Starcounter.BluestarFFI;
using Starcounter.Database.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Starcounter.Database.Binding
{
    /// <summary>
    /// Converts a flat list of (type, id) tuples to <see cref="ReadOnlyProxyFactoryRepository"/>.
    /// This mapping is essential to Starcounter at runtime, so it can map
    /// Type<=>TypeID.
    /// </summary>
    internal class ProxyFactoryMapBuilder
    {
        private readonly TypeBindingContext context;
        private readonly ProxyGenerationOptions generationOptions;
        private readonly IMetadataLayerProxy metadata;

        public ProxyFactoryMapBuilder(
            TypeBindingContext bindingContext,
            IMetadataLayerProxy metadataLayerProxy,
            ProxyGenerationOptions proxyGenerationOptions
        )
        {
            this.context = bindingContext ?? throw new ArgumentNullException(nameof(bindingContext));
            this.metadata = metadataLayerProxy ?? throw new ArgumentNullException(nameof(metadataLayerProxy));
            this.generationOptions = proxyGenerationOptions ?? throw new ArgumentNullException(nameof(proxyGenerationOptions));
        }

        /// <summary>
        /// Both registrations hand typeRegistrar a callback, so the factories are read only when
        /// the registrar invokes it.
        /// </summary>
        public IProxyFactoryRepository Build(IDictionary<Type, ushort> schemaBindingTypes, IL1QPBridgeTypeRegistration typeRegistrar)
        {
            // Create the meta layer proxy repository.
            var metaRepo = ReadOnlyProxyFactoryRepository.Empty;

            // The query stays lazy and is re-evaluated by Any and by the Except below, calling
            // IsMetadataType again each time.
            var metalayerTypeBindings = schemaBindingTypes
                .Where(t => metadata.IsMetadataType(t.Key));

            if (metalayerTypeBindings.Any())
            {
                metaRepo = new PartialBuilder(metalayerTypeBindings, generationOptions.FactoryBuilder)
                    .Build();
                // Metadata types are published on their own before participants run; the merged
                // repository replaces this value once user types are built.
                ProxyMap.Instance = metaRepo;

                typeRegistrar.RegisterTypeDefs(() =>
                {
                    return metaRepo.GetFactories();
                });
            }

            // Create the rest of the type repository.
            var userTypeBindings = schemaBindingTypes
                .Except(metalayerTypeBindings);

            // Let the participants add their types.
            if (generationOptions.Participants.Any())
            {
                generationOptions.MetadataLayerProxy = metadata;

                // Participants receive a mutable copy because they add entries, as dynamic proxy
                // generation does; the copy then becomes the user bindings.
                var map = userTypeBindings.ToDictionary(k => k.Key, v => v.Value);
                foreach (var p in generationOptions.Participants)
                    p(context, map);
                userTypeBindings = map.AsEnumerable();
            }

            ReadOnlyProxyFactoryRepository userRepo = userTypeBindings.Any()
                ? new PartialBuilder(userTypeBindings, generationOptions.FactoryBuilder).Build()
                : ReadOnlyProxyFactoryRepository.Empty;

            var repo = metaRepo.MergeWith(userRepo);
            ProxyMap.Instance = repo;

            // Only user factories are registered here, since the metadata factories were
            // registered in their own earlier call.
            typeRegistrar.RegisterTypeDefs(() =>
            {
                return userRepo.GetFactories();
            });

            return repo;
        }

        /// <summary>
        /// Builds one repository from a subset of bindings; each factory builder sees only the
        /// types of that same subset.
        /// </summary>
        private class PartialBuilder
        {
            private readonly IDictionary<Type, Func<Type, IEnumerable<Type>, DbProxyFactory>>
                typeToFactoryBuilder = new Dictionary<Type, Func<Type, IEnumerable<Type>, DbProxyFactory>>();

            private readonly IDictionary<ushort, Type> typeIdToType = new Dictionary<ushort, Type>();

            public PartialBuilder(IEnumerable<KeyValuePair<Type, ushort>> types,
                Func<Type, IEnumerable<Type>, DbProxyFactory> factoryBuilder
            )
            {
                foreach (var entry in types)
                {
                    // Dictionary.Add throws ArgumentException on a repeated type or a repeated id,
                    // so each may appear only once per part.
                    AddType(entry.Key, factoryBuilder);
                    AddIdentity(entry.Value, entry.Key);
                }
            }

            public void AddType(Type type, Func<Type, IEnumerable<Type>, DbProxyFactory> factoryBuilder)
            {
                typeToFactoryBuilder.Add(type, factoryBuilder);
            }

            public void AddIdentity(ushort id, Type type)
            {
                typeIdToType.Add(id, type);
            }

            public ReadOnlyProxyFactoryRepository Build()
            {
                var allTypes = typeToFactoryBuilder.Keys;
                var typeToFactory = typeToFactoryBuilder.ToDictionary(k => k.Key, v => v.Value(v.Key, allTypes));

                // The id table is an array indexed directly by type id and sized highest id plus
                // one; e.g. ids 3 and 7 give length 8 with slots 0-2 and 4-6 null, and no ids give
                // length 1.
                var highestTypeId = typeIdToType.Keys.Any() ? typeIdToType.Keys.Max() : 0;
                var idToFactory = new DbProxyFactory[highestTypeId + 1];
                foreach (var entry in typeIdToType)
                    idToFactory[entry.Key] = typeToFactory[entry.Value];

                return new ReadOnlyProxyFactoryRepository(typeToFactory, idToFactory);
            }
        }
    }
}
