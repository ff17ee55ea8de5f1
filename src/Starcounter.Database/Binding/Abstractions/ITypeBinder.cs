/*
 * Contract whose single Bind call returns a map from Type to an unsigned 16-bit value.
 */
using System;
using System.Collections.Generic;


namespace Starcounter.Database.Binding.Abstractions
{
    internal interface ITypeBinder
    {
        IDictionary<Type, UInt16> Bind();
    }
}
