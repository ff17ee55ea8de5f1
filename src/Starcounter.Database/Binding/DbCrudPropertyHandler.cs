/*
 * Supplies the accessor methods a PropertyHandler needs. It asks DbCrud for the getter or setter
 * name that fits the property type and the proxy type list, then resolves the public static DbCrud
 * method with that name.
 */
using Starcounter.Database.Data;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Starcounter.Database.Binding
{
    internal class DbCrudPropertyHandler : PropertyHandler
    {
        private readonly IEnumerable<Type> typeRepository;

        public DbCrudPropertyHandler(IEnumerable<Type> proxyTypeRepository)
        {
            typeRepository = proxyTypeRepository ?? throw new ArgumentNullException(nameof(proxyTypeRepository));
        }

        /// <summary>
        /// GetMethod returns null when DbCrud has no public static method by that name.
        /// </summary>
        private static MethodInfo GetDbCrudMethodInfo(string methodName)
        {
            return typeof(DbCrud).GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
        }

        protected override MethodInfo GetGetMethodInfoImpl(Type t)
        {
            var methodName = DbCrud.GetterName(t, typeRepository);
            return GetDbCrudMethodInfo(methodName);
        }

        protected override MethodInfo GetSetMethodInfoImpl(Type t)
        {
            var methodName = DbCrud.SetterName(t, typeRepository);
            return GetDbCrudMethodInfo(methodName);
        }
    }
}
