#pragma warning disable 1591

using System;


namespace Starcounter.Database
{
    /// <summary>Class that defines exception occurring in the database.</summary>
    public class StarcounterException : DatabaseException
    {
        /// <summary>Default constructor</summary>
        public StarcounterException() : base(999, null, null)
        {
            // 999 is the code used by every constructor that takes no explicit code.
        }

        /// <summary>Constructor initiating with a sc_code</summary>
        /// <param name="code">The sc_code</param>
        public StarcounterException(uint code) : base(code, Starcounter.ErrorCodes.Error.ToMessage(code), null)
        {
            // The message comes entirely from the code's lookup text.
        }

        /// <summary>Constructor initiating with a sc_code</summary>
        /// <param name="code">The sc_code</param>
        /// <param name="param">A parameter to we need to get a meaningful message</param>
        public StarcounterException(uint code, string param) : base(code, Error.ToMessage(code, param), null)
        {
            // The lookup text is used as a format string with param as {0}; braces in that text
            // that are not placeholders make string.Format throw.
        }

        /// <summary>Constructor initiating with a sc_code with inner exception</summary>
        /// <param name="code">The sc_code</param>
        /// <param name="inner">Inner exception</param>
        public StarcounterException(uint code, Exception inner) : base(code, Starcounter.ErrorCodes.Error.ToMessage(code), inner)
        {
        }

        /// <summary>Constructor of custom message</summary>
        /// <param name="message">The message</param>
        public StarcounterException(string message)
            : base(999, message, null)
        {
            // Code falls back to 999 because no code is given.
        }

        /// <summary>Constructor of custom message</summary>
        /// <param name="message">The message</param>
        /// <param name="code">The sc_code</param>
        public StarcounterException(string message, uint code)
            : base(code, Starcounter.ErrorCodes.Error.ToMessage(code) + " " + (message ?? string.Empty), null)
        {
            // The caller's text follows the code's lookup text after a space; a null message
            // leaves a trailing space, e.g. "text ".
        }


        /// <summary>Constructor of custom message with inner exception</summary>
        /// <param name="message">The message</param>
        /// <param name="inner">The inner exception</param>
        public StarcounterException(string message, Exception inner)
            : base(999, message, inner)
        {
            // The message is used as given, with no lookup by code.
        }

        /// <summary>Constructor of custom message with inner exception</summary>
        /// <param name="message">The message</param>
        /// <param name="code">The sc_code</param>
        /// <param name="postfix">The postfix (not preferred)</param>
        /// <param name="inner">The inner exception</param>
        protected StarcounterException(uint code, string message, Exception inner)
            : base(code, message, inner)
        {
        }

        public StarcounterException(string message, string postfix, uint code, Exception inner = null)
            : base(code, message + " " + (postfix ?? string.Empty), inner)
        {
            // The message is not looked up by code here; postfix is appended after a space, so a
            // null postfix leaves a trailing space.
        }
    }
}
#pragma warning restore 1591
