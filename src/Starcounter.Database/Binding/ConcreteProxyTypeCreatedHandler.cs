/*
 * Declares the callback signature raised with a sender and ConcreteProxyTypeCreatedEventArgs.
 */
using System.Reflection.Emit;
using Starcounter.BluestarFFI;

namespace Starcounter.Database.Binding
{
    internal delegate void ConcreteProxyTypeCreatedHandler(object sender, ConcreteProxyTypeCreatedEventArgs args);
}
