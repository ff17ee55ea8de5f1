using Microsoft.Win32.SafeHandles;
using Starcounter.ErrorCodes;
using System;

namespace Starcounter.Database {
    /// <summary>
    /// An action was performed where a Typed Entity was expected, but did not resolve to the type
    /// of Entities expected.
    /// </summary>
    public class NotATypeException : DatabaseException {

        /// <summary>
        /// Special constructor to set the 'Inner' property at initialization time. 
        /// Each exception constructor must call this constructor, since the re-throwing of the 
        /// exception will lose track of the 'Inner' exception information, otherwise.
        /// </summary>
        internal NotATypeException(uint errorCode, string message, Exception innerException) :
            base(errorCode, message, innerException) {
        }
    }
}
