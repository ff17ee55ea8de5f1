using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;

using Starcounter.Database.HostedService;

namespace starservice
{
    internal static class Program
    {
        /// <summary>
        /// Runs the database service until the host stops. The options come from configuration,
        /// for example: starservice --DatabasePath ./db [--PumpInterval 5].
        /// </summary>
        private static void Main(string[] args)
        {
            Host.CreateDefaultBuilder(args)
                .UseWindowsService()
                .ConfigureServices((context, services) =>
                {
                    services.Configure<ServiceOptions>(context.Configuration);
                    services.AddHostedService<Service>();
                    if (WindowsServiceHelpers.IsWindowsService())
                        services.AddSingleton<IHostLifetime, StarServiceLifetime>();
                })
                .Build()
                .Run();
        }
    }
}
