/*
 * Runs the host as a Windows service, and on custom command 128 activates the database at the
 * configured path, blocking until that activation task completes.
 */
using System.ServiceProcess;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Starcounter.Database.HostedService;

namespace starservice
{
    internal class StarServiceLifetime : WindowsServiceLifetime
    {
        private readonly ServiceOptions _serviceOptions;
        /// <summary>
        /// Windows limits custom control codes to 128–255, so this is the lowest allowed value.
        /// </summary>
        private const int SERVICE_CONTROL_ACTIVATE_DATABASE = 128;
        public StarServiceLifetime(
            IHostEnvironment environment,
            IHostApplicationLifetime applicationLifetime,
            ILoggerFactory loggerFactory,
            IOptions<HostOptions> optionsAccessor,
            IOptions<ServiceOptions> serviceOptions)
            :
            base(environment, applicationLifetime, loggerFactory, optionsAccessor)
        {
            // Options are read once here, so later activations use the path as configured at
            // construction.
            _serviceOptions = serviceOptions.Value;
        }
        protected override void OnCustomCommand(int command)
        {
            // Base handling runs for every code before the activation check.
            base.OnCustomCommand(command);
            if (command == SERVICE_CONTROL_ACTIVATE_DATABASE)
            {
                Service.Activate(_serviceOptions.DatabasePath).Wait();
            }
        }
    }
}
