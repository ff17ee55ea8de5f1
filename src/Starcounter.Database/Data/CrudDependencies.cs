/*
 * Supplies CRUD code with the context handle of the current transaction, a metalayer context built
 * from it on each access, error checks and x6 decimal conversions.
 */
using Starcounter.BluestarFFI;
using Starcounter.BluestarFFI.ScCore;
using Starcounter.ErrorCodes;
using System.Runtime.InteropServices;

namespace Starcounter.Database.Data
{
    internal class CrudDependencies : IStaticCrudDependencies
    {
        public ulong ContextHandle => Transaction.CurrentContextHandle;

        public MetalayerContext MetalayerContext => new MetalayerContext(ContextHandle);

        public void CheckMetalayerError(uint errorCode)
        {
            // Zero means success; otherwise the metalayer error buffer is read as a UTF-16 string
            // and attached to the thrown exception.
            if (errorCode == 0U) return;

            var errorBuf = Marshal.PtrToStringUni(ScDbMetalayer.star_metalayer_errbuf(MetalayerContext));
            throw ErrorCode.ToException(errorCode, errorBuf);
        }

        public bool CheckNull(uint errorCode) => DatabaseError.CheckNull(errorCode);


        public long ConvertSystemDecimalToX6(decimal systemDecimal) => X6Decimal.ToRaw(systemDecimal);

        public decimal ConvertX6ToSystemDecimal(long x6Decimal) => X6Decimal.FromRaw(x6Decimal);
    }
}
