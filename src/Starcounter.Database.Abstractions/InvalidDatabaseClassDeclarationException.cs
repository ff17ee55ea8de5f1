using Starcounter.ErrorCodes;
using System;

namespace Starcounter.Database {
    /// <summary>
    /// The database class defined in the schema has a declaration that is not allowed,
    /// compared to the base class. For instance marking it as sealed when it is abstact.
    /// </summary>
    public class InvalidDatabaseClassDeclarationException : DatabaseException {
        /// <summary>
        /// Special constructor to set the 'Inner' property at initialization time.
        /// Each exception constructor must call this constructor, since the re-throwing of the
        /// exception will lose track of the 'Inner' exception information, otherwise.
        /// </summary>
        public InvalidDatabaseClassDeclarationException(uint errorCode, string message, Exception inner) :
            base(errorCode, message, inner) {
        }
    }
}
