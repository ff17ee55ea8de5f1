/*
 * Links a numeric id to a RawView; GetTypesByTypeId turns these rows into an id-to-name
 * dictionary.
 */
using System;
using Starcounter.Database;
using Starcounter.Metadata;

namespace Starcounter.Internal.Metadata {
    [Database]
    public abstract class TypeIdsMeta : MetaData
    {
        public abstract UInt64 TypeIdsMeta_Id { get; set; }
        public abstract RawView TypeIdsMeta_Type { get; set; }
    }
}
