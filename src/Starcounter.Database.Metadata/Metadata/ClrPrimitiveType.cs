using Starcounter.Database;

namespace Starcounter.Metadata {
    // The MapSpecification describes how the value is converted into the
    // intermediate type
    [Database]
    public abstract class ClrPrimitiveType : MapPrimitiveType {
        /// <summary>
        /// Type code paired with the CLR type this mapping describes.
        /// </summary>
        public abstract ushort DbTypeCode { get; set; }
    }
}
