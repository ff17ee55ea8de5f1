using System.Reflection.Emit;
using Starcounter.BluestarFFI;
using Starcounter.Database.Data.Helpers;
using Starcounter.Database.Binding.EmitUtilities;
using Starcounter.Database.Data.DynamicTypes;
using Starcounter.Database.Data.Helpers.PropertyHandling;

namespace Starcounter.Database.Binding
{
    /// <summary>
    /// Signature for handlers told when a concrete proxy type has been created.
    /// </summary>
    internal delegate void ConcreteProxyTypeCreatedHandler(object sender, ConcreteProxyTypeCreatedEventArgs args);
}
