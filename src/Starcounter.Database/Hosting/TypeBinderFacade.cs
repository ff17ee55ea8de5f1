/*
 * Builds the type-binding components around one shared TypeBindingContext and runs schema binding
 * followed by proxy-factory map building. The constructor appends the metadata types to the
 * configured binding types and installs a proxy factory builder in the proxy options. Bind sets
 * the database context and binds the schema before building the proxy map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Starcounter.Database.Abstractions;
using Starcounter.Database.Binding;
using Starcounter.Database.Data;
using Starcounter.Metadata;
using Microsoft.Extensions.Options;



namespace Starcounter.Database.Hosting
{
    internal class TypeBinderFacade
    {
        private readonly DatabaseSchemaTypeBinder schemaBinder;
        private readonly ProxyFactoryMapBuilder proxyMapBuilder;
        private readonly ConcreteProxyTypeCreator concreteTypeCreator;
        private readonly TypeBindingContext bindingContext;

        /// <summary>
        /// Re-evaluated on each access: the exported types of Table's assembly that TypeSponsor
        /// classifies as database types.
        /// </summary>
        private IEnumerable<Type> MetadataTypes => typeof(Table)
            .Assembly
            .ExportedTypes
            .Where(t => TypeSponsor.IsDatabaseType(t));


        public TypeBinderFacade(
            ILoggerFactory loggerFactory,
            ITransact transact,
            IInternalDatabaseContext databaseContext,
            IOptions<TypeBindingOptions> bindingOptions,
            IOptions<ProxyGenerationOptions> proxyGenerationOptions)
        {
            // Only this argument is checked; a null bindingOptions passes a null options value to
            // TypeBindingContext.
            if (proxyGenerationOptions == null) throw new ArgumentNullException(nameof(proxyGenerationOptions));

            var metadataDdl = new MetadataDdlOverStaticAPI();
            this.bindingContext = new TypeBindingContext(loggerFactory, transact, bindingOptions?.Value);
            this.schemaBinder = new DatabaseSchemaTypeBinder(bindingContext, metadataDdl);

            var proxyOptions = proxyGenerationOptions.Value;
            this.concreteTypeCreator = new ConcreteProxyTypeCreator(bindingContext, proxyOptions.DefaultModuleBuilder);
            // The builder closes over concreteTypeCreator, so generated factories wrap concrete
            // types made with this binding context.
            proxyOptions.FactoryBuilder = (t, types) => DbFactory.Generate(concreteTypeCreator.CreateType(t, types));

            // The metadata types are added to the configured types rather than replacing them.
            this.bindingContext.Options.Types = this.bindingContext.Options.Types.Concat(MetadataTypes);

            this.proxyMapBuilder = new ProxyFactoryMapBuilder(
                this.bindingContext,
                metadataDdl,
                proxyOptions);
        }

        public IProxyFactoryRepository Bind(IL1QPBridgeTypeRegistration typeRegistrar, IInternalDatabaseContext database)
        {
            // The schema binder shares bindingContext, so the context has to be set before it
            // binds.
            this.bindingContext.DatabaseContext = database;
            var tableReferenceMap = this.schemaBinder.Bind();
            return this.proxyMapBuilder.Build(tableReferenceMap, typeRegistrar);
        }
    }

}
