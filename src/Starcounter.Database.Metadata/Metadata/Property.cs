/*
 * Member metadata with flags recording whether it has a getter and a setter.
 */
using System;
using Starcounter.Database;

namespace Starcounter.Metadata {
    [Database]
    public abstract class Property : Member {
        public abstract Boolean Get { get; set; }

        public abstract Boolean Set { get; set; }
    }
}
