using Starcounter.ErrorCodes;

namespace Starcounter.Database
{
    /// <summary>
    /// Turns native status codes into exceptions; zero always means success, any other code is
    /// handed to ErrorCode for mapping.
    /// </summary>
    internal static class DatabaseError
    {
        /// <summary>
        /// If the error <paramref name="code"/> is non-zero an exception is thrown, according to the error.
        /// </summary>
        /// <param name="code"></param>
        /// <exception cref="DatabaseException"></exception>
        public static void Check(uint code)
        {
            if (code != 0)
            {
                throw ErrorCode.ToException(code);
            }
        }

        /// <summary>
        /// If the error <paramref name="code"/> is non-zero an exception is thrown, according to the error.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="message">Message to use in any thrown exception</param>
        /// <exception cref="DatabaseException"></exception>
        public static void Check(uint code, string message)
        {
            if (code != 0)
            {
                throw ErrorCode.ToException(code, message);
            }
        }

        /// <summary>
        /// Checks a value that is returned by a method that are returning a value that might be null.
        /// </summary>
        /// <param name="code">Error code returned by reading method.</param>
        /// <returns>True if the error indicates null, false if the error code is 0.</returns>
        /// <exception cref="DatabaseException">If the error <paramref name="code"/> is an error that doesn't describe
        /// a null value.</exception>
        public static bool CheckNull(uint code)
        {
            if (code == 0) return false;
            // This code is treated as a null value rather than a failure, so callers read it as
            // "no value" instead of catching an exception.
            if (code == 4272) return true;

            // Any other non-zero code is a real failure and is thrown, even though the method
            // otherwise returns bool.
            throw ErrorCode.ToException(code);
        }

        /// <summary>
        /// Checks whether the error code indicates the record was not found.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="dbId">Id of the record looked up.</param>
        /// <returns>True if the error indicates that the record was not found, false if the error code is 0.</returns>
        public static bool CheckRecordNotFound(uint code, ulong dbId)
        {
            if (code == 0) return false;
            // Only this code counts as "not found"; other non-zero codes still throw. The record
            // id is not used in either outcome.
            if (code == 4273) return true;

            throw ErrorCode.ToException(code);
        }
    }
}
