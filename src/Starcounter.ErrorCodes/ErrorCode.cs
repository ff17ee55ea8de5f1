using System;

namespace Starcounter.ErrorCodes
{
    /// <summary>
    /// Builds messages and exceptions for error codes through the factory set last.
    /// </summary>
    public static class ErrorCode
    {
        private class PlainExceptionFactory : ExceptionFactory
        {
            public override string StarcounterVersion => null;
        }

        private static ExceptionFactory factory = new PlainExceptionFactory();

        public static void SetExceptionFactory(ExceptionFactory exceptionFactory)
        {
            factory = exceptionFactory ?? throw new ArgumentNullException(nameof(exceptionFactory));
        }

        /// <summary>
        /// The code's message, with the postfix after a space when one is given.
        /// </summary>
        public static string ToMessage(uint errorCode, string postfix = null)
        {
            var message = Error.ToMessage(errorCode);
            return string.IsNullOrEmpty(postfix) ? message : message + " " + postfix;
        }

        public static Exception ToException(uint errorCode, string postfix = null)
        {
            return factory.CreateException(errorCode, null, postfix, (code, p, args) => ToMessage(code, p));
        }

        public static Exception ToException(uint errorCode, string postfix, Func<string, Exception, Exception> customFactory)
        {
            return customFactory(ToMessage(errorCode, postfix), null);
        }
    }
}
