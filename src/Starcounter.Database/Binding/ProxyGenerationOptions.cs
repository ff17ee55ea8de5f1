/*
 * Collects the options used when binding proxies: a default module builder, the factory-building
 * delegate, and an ordered list of participants that may add types to the user binding map.
 * UseDynamicProxies registers the only participant defined here, which runs a
 * DynamicProxyTypeGenerator and adds each generated type and its id to that map.
 */
using Microsoft.Extensions.Logging;
using Starcounter.BluestarFFI;
using Starcounter.Database.Abstractions;
using Starcounter.Database.Data;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace Starcounter.Database.Binding
{
    internal class ProxyGenerationOptions
    {
        public ModuleBuilder DefaultModuleBuilder { get; internal set; }
        internal IEnumerable<Action<TypeBindingContext, IDictionary<Type, ushort>>> Participants => participants;

        /// <summary>
        /// Builds the proxy factory of a type, given the type and all types being bound.
        /// </summary>
        internal Func<Type, IEnumerable<Type>, DbProxyFactory> FactoryBuilder { get; set; }

        /// <summary>
        /// Assigned by the map builder just before participants run; the dynamic proxy participant
        /// reads it only when invoked.
        /// </summary>
        internal IMetadataLayerProxy MetadataLayerProxy { get; set; }

        private readonly IList<Action<TypeBindingContext, IDictionary<Type, ushort>>> participants
            = new List<Action<TypeBindingContext, IDictionary<Type, ushort>>>();

        public ProxyGenerationOptions()
        {
        }

        private bool hasDynamicProxyGenerationEnabled;

        /// <summary>
        /// Instructs the binding to dynamically generate proxy (AKA DbObject) types.
        /// </summary>
        public ProxyGenerationOptions UseDynamicProxies(ModuleBuilder moduleBuilder = null, Action<Type> typeGenerated = null)
        {
            // Enabling happens once: later calls return this unchanged and ignore their module
            // builder and callback.
            if (hasDynamicProxyGenerationEnabled)
                return this;

            hasDynamicProxyGenerationEnabled = true;
            // The module builder is chosen now, so a DefaultModuleBuilder assigned after this call
            // is not used.
            var mb = moduleBuilder ?? DefaultModuleBuilder;
            return Participate((context, userDefinedTypes) =>
            {
                var dynamicProxyGenerator = new DynamicProxyTypeGenerator(context, MetadataLayerProxy, mb);

                foreach (var type in dynamicProxyGenerator.GenerateProxies(userDefinedTypes))
                {
                    if (typeGenerated != null)
                        typeGenerated.Invoke(type.Key);
                    // Add throws if the generated type is already present in the map.
                    userDefinedTypes.Add(type.Key, type.Value);
                }
            });
        }

        private ProxyGenerationOptions Participate(Action<TypeBindingContext, IDictionary<Type, ushort>> participant)
        {
            if (participant == null)
                throw new ArgumentNullException(nameof(participant));
            participants.Add(participant);
            return this;
        }
    }
}
