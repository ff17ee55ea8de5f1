/*
 * Registers Starcounter access for the database named by a parsed command argument, using a fixed
 * connection string with a single context. When enableMetadataQuerying is true, it also registers
 * MetadataDdlOverStaticAPI as the singleton IMetadataLayerProxy.
 */
using McMaster.Extensions.CommandLineUtils;
using Microsoft.Extensions.DependencyInjection;
using Starcounter.Database.Binding;

namespace DotnetStar
{
    static class ServiceCollectionExtensions
    {
        public static IServiceCollection ConfigureDatabaseConnection(this IServiceCollection services, CommandArgument databaseArgument, bool enableMetadataQuerying = true)
        {
            services.AddStarcounter(
                $"Database={databaseArgument.Value};ContextCount=1;OpenMode=Open;StartMode=StartIfNotRunning;StopMode=IfWeStarted");

            // Callers that pass false get no IMetadataLayerProxy registration, so they cannot
            // resolve that service from the resulting provider.
            if(enableMetadataQuerying)
            {
                services.AddSingleton<IMetadataLayerProxy, MetadataDdlOverStaticAPI>();
            }

            return services;
        }
    }
}
