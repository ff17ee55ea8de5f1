using System;

namespace Starcounter.Database
{
    /// <summary>
    /// Base class for exceptions relating to when an object uniquey identified by its name could not be found.
    /// </summary>
    public class NamedObjectNotFoundException : StarcounterException
    {
        /// <summary>
        /// The type name of the object that could not be found.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Constructor for exceptions relating to when an object uniquey identified by its name could not be found.
        /// </summary>
        /// <param name="name">The type name of the object that could not be found.</param>
        /// <param name="message">Additional information about the error.</param>
        /// <param name="errorCode">The error code that was raised.</param>
        public NamedObjectNotFoundException(string name, uint errorCode, string message) : base(errorCode, message)
        {
            // Name is never null; the base constructor has already formatted the message before
            // this check runs.
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }
    }
}
