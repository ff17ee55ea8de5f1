using System;

namespace Starcounter.Database
{
    /// <summary>
    /// Exception for when no database with a given database id is known.
    /// </summary>
    public class DatabaseNotFoundException : StarcounterException
    {
        /// <summary>
        /// Constructor for exceptions relating to when a database could not be found.
        /// </summary>
        public DatabaseNotFoundException() : base(10002)
        {
        }

        /// <summary>
        /// Constructor for exceptions relating to when a database could not be found.
        /// </summary>
        /// <param name="message">Message which will be added to default message.</param>
        public DatabaseNotFoundException(string message) : base(message, 10002)
        {
        }

        public DatabaseNotFoundException(uint errorCode, string message, Exception innerException) : base(errorCode, message, innerException)
        {
        }
    }
}
