/*
 * Provides a service provider built from an otherwise empty service collection, since
 * RegisterDefaults adds no services.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Starcounter.Database.Level1QPBridge
{
    /// <summary>
    /// Service configuration.
    /// </summary>
    internal class Level1QPBridgeServices
    {
        /// <summary>
        /// Creates a service provider.
        /// </summary>
        /// <returns><see cref="IServiceProvider"/></returns>
        public static IServiceProvider CreateDefaultServiceProvider()
        {
            return RegisterDefaults(new ServiceCollection())
                .BuildServiceProvider();
        }

        /// <summary>
        /// Registers defaults.
        /// </summary>
        public static IServiceCollection RegisterDefaults(IServiceCollection services)
        {
            // A null collection throws ArgumentNullException; any other collection is returned
            // unchanged, so calls can be chained on the same instance.
            if (services == null)
                throw new ArgumentNullException(nameof(services));

            return services;
        }
    }
}
