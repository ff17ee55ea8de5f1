using System;

namespace Starcounter.Database
{
    /// <summary>
    /// Has a <see cref="Code"/>, such as Error.SCERRUNEXPECTED, or SCERRINITIALIZINGDBALLOC.
    /// </summary>
    public class DatabaseException : Exception
    {
        /// <summary>
        /// Gets the Code of this Exception.
        /// </summary>
        public uint Code { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseException"/> class with a specified error message,
        /// code, and a reference to the inner exception that is the cause of this Exception. <paramref name="innerException"/> parameter
        /// is not null.
        /// </summary>
        /// <param name="code">The code identifying the Exception.</param>
        /// <param name="message">The message that describes the Exception.</param>
        /// <param name="innerException">The exception that is the cause of the current Exception. If the
        /// innerException parameter is not a null reference (Nothing in Visual Basic), the current Exception is raised
        /// in a catch block that handles the inner Exception.</param>
        public DatabaseException(uint code, string message, Exception innerException) : base(message, innerException)
        {
            // Code keeps the raw status so callers can test for a specific failure without parsing
            // the message.
            Code = code;
        }
    }
}
