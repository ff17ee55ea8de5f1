/*
 * Declares a builder that registers services into a collection and builds a command from a service
 * provider.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace DotnetStar
{
    internal interface ICommandBuilder 
    {
        IServiceCollection ConfigureServices(IServiceCollection services);

        ICommand Build(IServiceProvider serviceProvider);
    }
}
