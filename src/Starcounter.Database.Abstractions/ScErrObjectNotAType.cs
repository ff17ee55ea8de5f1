using Starcounter.ErrorCodes;

namespace Starcounter.Database
{
    /// <summary>The exception that is thrown when an object is fetched from database given the type.</summary>
    public class ScErrObjectNotAType : StarcounterException
    {
        /// <summary>Default constructor</summary>
        public ScErrObjectNotAType()
            : base(4019)
        {
        }

        /// <summary>Constructor of custom message</summary>
        /// <param name="msg">The message</param>
        public ScErrObjectNotAType(string msg)
            : base(msg, 4019)
        {
        }

        /// <summary>Constructor of something that is not a type.</summary>
        /// <param name="typeId">The typeId</param>
        public ScErrObjectNotAType(ushort typeId)
            : base(string.Format("TypeId={0}", typeId), 4019)
        {
            // Only this constructor sets TypeId; the other two leave it 0, so 0 cannot tell an
            // unset id from a real one.
            TypeId = typeId;
        }

        /// <summary>The target typeId</summary>
        /// <value>The type Id</value>
        public readonly ushort TypeId;
    }
}
