/*
 * View metadata naming a CLR class by its assembly name, app domain name and full class name.
 */
using System;
using Starcounter.Database;

namespace Starcounter.Metadata {
    [Database]
    public abstract class ClrClass : VMView {
        public abstract String AssemblyName { get; set; }
        public abstract String AppDomainName { get; set; }
        public abstract String FullClassName { get; set; }
    }
}
