using System;
using Starcounter.ErrorCodes;

namespace Starcounter.Database
{
    /// <summary>The exception that is thrown when an attempt is made to fetch/delete an object from no transaction</summary>
    public class ScErrNoTransactionAttached : StarcounterException
    {
        /// <summary>Default constructor</summary>
        public ScErrNoTransactionAttached()
            : base(4003)
        {
        }

        /// <summary>Constructor of custom message</summary>
        /// <param name="msg">The message</param>
        public ScErrNoTransactionAttached(string msg)
            : base(msg, 4003)
        {
        }

        /// <summary>Constructor of something that is typeId.</summary>
        /// <param name="typeId">The typeId</param>
        public ScErrNoTransactionAttached(ushort typeId)
            : base(string.Format("TypeId={0}", typeId), 4003)
        {
        }

        /// <summary>Constructor of something that is typeId.</summary>
        /// <param name="type">The type</param>
        public ScErrNoTransactionAttached(Type type)
            : base("Type=" + type.FullName, 4003)
        {
        }
    }
}
