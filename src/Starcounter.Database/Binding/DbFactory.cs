/*
 * Compiles, per type, a factory delegate that calls the type's public constructor taking two ulong
 * values, the same (oid, dbRef) shape as SubClassTemplate's constructor.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Starcounter.Database.Binding
{
    internal static class DbFactory
    {
        public static DbProxyFactory Generate(Type type)
        {
            var argumentTypes = new Type[] { typeof(ulong), typeof(ulong) };
            ConstructorInfo constructor = type.GetConstructor(argumentTypes);

            var methodName = type.FullName + "_Factory";
            // The final true skips JIT visibility checks on the types and members the IL accesses.
            var dynamicMethod = new DynamicMethod(methodName, type, argumentTypes, true);
            ILGenerator generator = dynamicMethod.GetILGenerator();

            // Create argument list for the method call
            generator.Emit(OpCodes.Ldarg_0);
            // Both arguments are pushed in order so they line up with the constructor's two
            // parameters.
            generator.Emit(OpCodes.Ldarg_1);
            // call the constructor
            generator.Emit(OpCodes.Newobj, constructor);
            // return the resulting type
            generator.Emit(OpCodes.Ret);
            return (DbProxyFactory)dynamicMethod.CreateDelegate(typeof(DbProxyFactory));
        }
    }
}
