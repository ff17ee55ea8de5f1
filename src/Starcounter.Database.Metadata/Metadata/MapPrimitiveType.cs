using Starcounter.Database;

namespace Starcounter.Metadata {
    /// <summary>
    /// Describes how a value is converted to and from its intermediate database primitive type.
    /// </summary>
    [Database]
    public abstract class MapPrimitiveType : DataType {
        // The intermediate type
        public abstract DbPrimitiveType DbPrimitiveType { get; set; }

        // If the clr type used to store the value into the database has insufficient precision
        // we gain extra protection from throwing and overflow exception in this case.
        public abstract bool WriteLoss { get; set; }

        // Does the cast from the intermediate type into 
        public abstract bool ReadLoss { get; set; }
    }
}
