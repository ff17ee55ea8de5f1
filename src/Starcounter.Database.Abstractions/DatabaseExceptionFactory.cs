/*
 * Turns a numeric error code into an exception: the base ExceptionFactory builds the exception,
 * and this override rewraps a plain Exception as a DatabaseException or one of its subclasses
 * chosen by the code, copying the message, inner exception, source, help link and one data entry.
 * A result the base already returns as a more specific type passes through unchanged.
 */
using Starcounter.ErrorCodes;
using System;
using System.Diagnostics;
using System.Linq;

namespace Starcounter.Database {
    internal class DatabaseExceptionFactory : ExceptionFactory {

        const string UserAssistanceCodesKey = "554CD586-C9DB-4d4a-B952-EA9890D1FB96";

        static readonly string StarcounterProductVersion;

        /// <summary>
        /// Runs once, before the type is first used, reading the product version from the file
        /// version resource of this assembly's file so that StarcounterVersion can return the
        /// cached value without reading the file again.
        /// </summary>
        static DatabaseExceptionFactory() {
            StarcounterProductVersion = FileVersionInfo.GetVersionInfo(typeof(DatabaseExceptionFactory).Assembly.Location).ProductVersion;
        }

        public override string StarcounterVersion {
            get {
                return StarcounterProductVersion;
            }
        }

        public override Exception CreateException(uint errorCode, Exception innerException, string messagePostfix, Func<uint, string, object[], string> messageFactory, params object[] messageArguments) {
            Exception baseException = base.CreateException(errorCode, innerException, messagePostfix, messageFactory, messageArguments);

            // Create specific type of exception.
            if (baseException.GetType() == typeof(Exception)) {
                // Reached only when the base result's exact runtime type is Exception, so
                // subclasses from the base are never rewrapped.
                DatabaseException derivedException;
                switch (errorCode) {
                    case 4177:
                        derivedException = new SchemaCodeMismatchException(errorCode, baseException.Message, baseException.InnerException);
                        break;

                    case 4019:
                        derivedException = new NotATypeException(errorCode, baseException.Message, baseException.InnerException);
                        break;

                    case 8002:
                        derivedException = new TransactionConflictAbortException(errorCode, baseException.Message, baseException.InnerException);
                        break;

                    case 10002:
                        derivedException = new DatabaseNotFoundException(errorCode, baseException.Message, baseException.InnerException);
                        break;

                    case 4003:
                        derivedException = new NoTransactionAttachedException(errorCode, baseException.Message, baseException.InnerException);
                        break;

                    default:
                        // If there is no specific type of exception, return a DatabaseException.
                        derivedException = new DatabaseException(errorCode, baseException.Message, baseException.InnerException);
                        break;
                }

                // Source and HelpLink are not constructor arguments, so they are copied explicitly
                // or the rewrapped exception would lose them.
                derivedException.Source = baseException.Source;
                derivedException.HelpLink = baseException.HelpLink;

                // Only the entry under this key is carried over; any other Data entries of the
                // base exception are dropped.
                if (baseException.Data.Contains(UserAssistanceCodesKey)) {
                    derivedException.Data.Add(UserAssistanceCodesKey, baseException.Data[UserAssistanceCodesKey]);
                }

                baseException = derivedException;
            }

            return baseException;
        }
    }
}
