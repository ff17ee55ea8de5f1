/*
 * Turns a numeric error code into one message string by looking up its fixed name and text in a
 * static table and formatting them with the code. Codes that are not in the table still get a
 * message, under a generic name and text.
 */
using System.Collections.Generic;

namespace Starcounter.ErrorCodes
{
    /// <summary>
    /// The message text of each error code, as "Name (SCERRnnnn): text". Callers match on the
    /// name, so the names stay fixed.
    /// </summary>
    public static class Error
    {
        /// <summary>
        /// The table is filled once, when the class is first used, and is only read after that, so
        /// concurrent calls to ToMessage can read it without a lock. The initializer adds entries
        /// one at a time, so a repeated code would throw while the type is being initialized.
        /// </summary>
        static readonly Dictionary<uint, (string Name, string Text)> messages = new Dictionary<uint, (string, string)>
        {
            { 999, ("ScErrUnspecified", "An unspecified error occurred.") },
            { 4003, ("ScErrNoTransactionAttached", "No transaction is attached to the current context.") },
            { 4019, ("ScErrObjectNotAType", "The object is not a type.") },
            { 4177, ("ScErrSchemaCodeMismatch", "The code does not match the database schema.") },
            { 4187, ("ScErrIndexAlreadyExists", "An index with that name already exists.") },
            { 4226, ("ScErrUnsupportedDataType", "The data type is not supported.") },
            { 4229, ("ScErrIndexNotFound", "The index was not found.") },
            { 4266, ("ScErrCantExecuteDDLTransactLocked", "A schema statement can't run inside a transaction.") },
            { 4272, ("ScErrValueIsNull", "The value is null.") },
            { 4273, ("ScErrRecordNotFound", "No record has that object id.") },
            { 4293, ("ScErrSystemInstanceNotAvailable", "The database instance is not available.") },
            { 4312, ("ScErrInvalidDatabaseClass", "The database class is not valid.") },
            { 4313, ("ScErrInvalidDatabaseClassDeclaration", "The database class declaration is not valid.") },
            { 7029, ("ScErrUnsupportLiteral", "Literals are not supported in the query.") },
            { 7060, ("ScErrSQLIncorrectSyntax", "Incorrect syntax in the query.") },
            { 7061, ("ScErrSQLUnknownName", "The query names an unknown table or column.") },
            { 8002, ("ScErrTransactionConflictAbort", "The transaction was aborted by a conflict.") },
            { 10001, ("ScErrDatabaseAlreadyExists", "The database already exists.") },
            { 10002, ("ScErrDatabaseNotFound", "The database was not found.") },
            { 10031, ("ScErrExclusiveStartViolated", "The database engine is already running.") },
            { 15003, ("ScErrTypeNotFound", "The type was not found.") },
        };

        /// <summary>
        /// Gives a non-null message for any uint, whether or not the code is in the table.
        /// </summary>
        public static string ToMessage(uint code)
        {
            // A code that is not in the table falls back to a generic pair, so 1234 gives
            // "ScErrUnknown (SCERR1234): Unknown error."
            var (name, text) = messages.TryGetValue(code, out var m) ? m : ("ScErrUnknown", "Unknown error.");
            // The code is written in plain decimal with no padding, so 4003 gives
            // "ScErrNoTransactionAttached (SCERR4003): No transaction is attached to the current
            // context." and 999 gives "SCERR999".
            return $"{name} (SCERR{code}): {text}";
        }
    }
}
