namespace Starcounter.Database {
    /// <summary>
    /// Class that defines all exception relating to the specifically if the System database is not available.
    /// </summary>
    public class SystemInstanceNotAvailableException : StarcounterException {
        /// <summary>
        /// This constant is unused by the constructors, which repeat 4293 literally, so changing it
        /// alone changes nothing.
        /// </summary>
        private const uint code = 4293;

        /// <summary>
        /// Constructor for exceptions relating to the specifically if the System database is not available.
        /// </summary>
        public SystemInstanceNotAvailableException() : base(4293) {
        }

        /// <summary>
        /// Constructor for exceptions relating to the specifically if the System database is not available.
        /// </summary>
        /// <param name="message">Prefix describing the type of the exception</param>
        public SystemInstanceNotAvailableException(string message) : base(message, 4293) {
        }
    }
}
