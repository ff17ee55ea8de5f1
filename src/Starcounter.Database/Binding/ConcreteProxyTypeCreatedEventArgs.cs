/*
 * Pairs an abstract database type with the concrete proxy type created for it.
 */
using System;

namespace Starcounter.Database.Binding
{
    internal class ConcreteProxyTypeCreatedEventArgs
    {
        public Type AbstractType { get; set; }

        public Type ConcreteType { get; set; }
    }
}
