/*
 * Pairs a type still under construction with a deferred step that finishes it. GetIntermediaryType
 * returns the TypeBuilder as-is. GetFinalType runs the supplied delegate on every call, so
 * whatever that delegate does, such as creating the type and raising events, happens again on each
 * call.
 */
using System;
using System.Reflection.Emit;
using Starcounter.Database.Abstractions;
using Starcounter.Database.Binding.Abstractions;
namespace Starcounter.Database.Binding
{
    internal class BuiltClass : IBuiltClass
    {
        private readonly Func<Type> _finalizeType;
        private readonly TypeBuilder _typeBuilder;

        public BuiltClass(Func<Type> finalizeType, TypeBuilder typeBuilder)
        {
            _finalizeType = finalizeType ?? throw new ArgumentNullException(nameof(finalizeType));
            _typeBuilder = typeBuilder ?? throw new ArgumentNullException(nameof(typeBuilder));
        }

        public Type GetFinalType()
        {
            return _finalizeType();
        }

        public Type GetIntermediaryType()
        {
            return _typeBuilder;
        }
    }
}
