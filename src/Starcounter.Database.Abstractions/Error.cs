/*
 * Turns native status codes into exceptions: zero means success, five codes map to their own
 * exception types, and any other nonzero code becomes a plain StarcounterException. Check throws
 * on every nonzero code. CheckNull and CheckRecordNotFound instead return true for one specific
 * code each (4272 and 4273), so callers can treat it as an empty result rather than an error.
 */
#pragma warning disable 1591

namespace Starcounter.Database
{
    public static class Error
    {
        public static string ToMessage(uint code, string param)
        {
            string errorString = Starcounter.ErrorCodes.Error.ToMessage(code);
            // The code's text is used as a format string with param filling {0}; a null param
            // formats as empty.
            return string.Format(errorString, param);
        }

        /// <summary>
        /// Codes without a case here fall back to a plain StarcounterException, which keeps msg
        /// after the code's text when one is given.
        /// </summary>
        static StarcounterException Factory(uint code, string msg = null)
        {
            switch (code)
            {
                case 4177: return new SchemaCodeMismatchException(msg);
                case 4019: return new ScErrObjectNotAType(msg);
                case 8002: return new ScErrTransactionConflictAbort(msg);
                case 10002: return new DatabaseNotFoundException(msg);
                case 4293: return new SystemInstanceNotAvailableException(msg);
            }
            return msg != null ? new StarcounterException(msg, code) : new StarcounterException(code);
        }

        public static void Check(uint code)
        {
            if (code == 0) return;
            throw Factory(code);
        }

        public static void Check(uint code,string message)
        {
            if (code == 0) return;
            throw Factory(code,message);
        }

        public static bool CheckNull(uint code)
        {
            if (code == 0) return false;
            if (code == 4272)
            {
                return true;
            }
            throw Factory(code);
        }

        public static bool CheckRecordNotFound(uint code, ulong dbId)
        {
            if (code == 0) return false;
            if (code == 4273)
            {
                return true;
            }
            // dbId becomes the message, so 10002 yields a DatabaseNotFoundException whose message
            // is the code's text followed by the id.
            throw Factory(code, dbId.ToString());
        }
    }

}
