/*
 * Member metadata for a column, adding a nullability flag and an always-unique flag.
 */
using System;
using Starcounter.Database;

namespace Starcounter.Metadata
{
    [Database]
    public abstract class Column : Member
    {
        public abstract Boolean Nullable { get; set; }

        public abstract Boolean AlwaysUnique { get; set; }
    }
}
