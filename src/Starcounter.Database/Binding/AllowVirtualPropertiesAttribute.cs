/*
 * Marker attribute with no data, allowed at most once on an assembly or a class.
 */
using System;
namespace Starcounter.Database.Binding
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = false)]
    internal class AllowVirtualPropertiesAttribute : Attribute
    {
        public AllowVirtualPropertiesAttribute()
            : base()
        { }
    }
}
