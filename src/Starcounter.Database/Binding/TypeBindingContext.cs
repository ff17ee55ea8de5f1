/*
 * Bundles the logger, transactor, binding options and property discovery shared by the binding
 * steps, plus a settable database context.
 */
using Microsoft.Extensions.Logging;
using Starcounter.BluestarFFI;
using Starcounter.Database.Abstractions;
using System;

namespace Starcounter.Database.Binding
{
    internal class TypeBindingContext
    {
        public const string LogCategory = "Starcounter.Database.Binding";

        public ILogger Log { get; }

        public ITransact Transactor { get; }

        public TypeBindingOptions Options { get; }

        public UserCodeDatabasePropertyDiscovery PropertyDiscovery { get; }

        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public IDatabaseContext DatabaseContext { get; set; }

        public TypeBindingContext(ILoggerFactory loggerFactory, ITransact transact, TypeBindingOptions bindingOptions)
        {
            // A null factory makes the conditional access yield null, so the same
            // ArgumentNullException covers a null factory and a factory that returns no logger.
            this.Log = loggerFactory?.CreateLogger(LogCategory) ?? throw new ArgumentNullException(nameof(loggerFactory));
            this.Transactor = transact ?? throw new ArgumentNullException(nameof(transact));
            this.Options = bindingOptions ?? throw new ArgumentNullException(nameof(bindingOptions));
            this.PropertyDiscovery = new UserCodeDatabasePropertyDiscovery();
        }
    }
}
