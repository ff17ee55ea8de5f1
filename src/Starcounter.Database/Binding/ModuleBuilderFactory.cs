/*
 * Creates a run-only dynamic assembly named after this library plus ".GeneratedImplementations"
 * and returns one module named with the assembly's full name; run-only access means the emitted
 * types are not saved to disk.
 */
using System.Reflection;
using System.Reflection.Emit;

namespace Starcounter.Database.Binding
{
    internal static class ModuleBuilderFactory
    {
        private const string DefaultAssemblyName = "GeneratedImplementations";

        internal static ModuleBuilder CreateDefault()
        {
            AssemblyName assemblyName = new AssemblyName(typeof(ModuleBuilderFactory).Assembly.GetName().Name + '.' + DefaultAssemblyName);
            AssemblyBuilder builtAssembly = AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
            return builtAssembly.DefineDynamicModule(assemblyName.FullName);
        }
    }
}
