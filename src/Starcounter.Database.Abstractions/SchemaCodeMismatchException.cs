using System;
using Starcounter.ErrorCodes;

namespace Starcounter.Database
{
    /// <summary>The exception that is thrown when an object has different schema code than expected. Used i.e. when trying to fetch an object with incorrect typeId.</summary>
    public class SchemaCodeMismatchException : StarcounterException
    {
        /// <summary>Default constructor</summary>
        public SchemaCodeMismatchException()
            : base(4177)
        {
        }

        /// <summary>Constructor of custom message</summary>
        /// <param name="msg">The message</param>
        public SchemaCodeMismatchException(string msg)
            : base(msg, 4177)
        {
        }

        /// <summary>Constructor of something that is typeId.</summary>
        /// <param name="typeId">The typeId</param>
        public SchemaCodeMismatchException(ushort typeId)
            : base(string.Format("TypeId={0}", typeId), 4177)
        {
        }

        /// <summary>Constructor of something that is typeId.</summary>
        /// <param name="type">The type</param>
        public SchemaCodeMismatchException(Type type)
            : base("Type=" + type.FullName, 4177)
        {
        }

        public SchemaCodeMismatchException(uint errorCode, string message, Exception innerException) : base(errorCode, message, innerException)
        {
        }
    }
}
