/*
 * Two internal contracts: a builder produces a built class, which exposes both its in-progress
 * type and its finished runtime type.
 */
using System;

namespace Starcounter.Database.Binding.Abstractions
{
    internal interface IClassBuilder
    {
        IBuiltClass Build();
    }

    internal interface IBuiltClass
    {
        Type GetIntermediaryType();
        Type GetFinalType();
    }
}
