using System;

namespace Starcounter.ErrorCodes
{
    /// <summary>
    /// Turns an error code into an exception. The base creates a plain <see cref="Exception"/>;
    /// a derived factory, set with <see cref="ErrorCode.SetExceptionFactory"/>, picks a more
    /// specific type.
    /// </summary>
    public abstract class ExceptionFactory
    {
        public abstract string StarcounterVersion { get; }

        public virtual Exception CreateException(uint errorCode, Exception innerException, string messagePostfix, Func<uint, string, object[], string> messageFactory, params object[] messageArguments)
        {
            return new Exception(messageFactory(errorCode, messagePostfix, messageArguments), innerException);
        }
    }
}
