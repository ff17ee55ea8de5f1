/*
 * Produces the concrete proxy subclass for an abstract database type in three steps. It wraps the
 * type as a GeneratableClassFromType, then hands that, the module builder and the accompanying
 * type list to SubClassBuilder. It then builds the subclass and returns its final type. The same
 * module builder is used for every call and is exposed through Builder.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace Starcounter.Database.Binding
{
    internal class ConcreteProxyTypeCreator
    {
        private readonly TypeBindingContext context;

        public ConcreteProxyTypeCreator(TypeBindingContext typeBindingContext, ModuleBuilder moduleBuilder)
        {
            context = typeBindingContext ?? throw new ArgumentNullException(nameof(typeBindingContext));
            Builder = moduleBuilder ?? throw new ArgumentNullException(nameof(moduleBuilder));
        }

        public ModuleBuilder Builder { get; }

        public Type CreateType(Type abstractType, IEnumerable<Type> types)
        {
            var generatableClassFromType = new GeneratableClassFromType(abstractType, context);
            var subClassBuilder = new SubClassBuilder(context, Builder, generatableClassFromType, types);
            var subclassDefinition = subClassBuilder.Build();
            return subclassDefinition.GetFinalType();
        }
    }
}
