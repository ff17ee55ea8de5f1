using System;

namespace Starcounter.BluestarFFI
{
    /// <summary>
    /// What DbCrud needs from the layer above it: the context of the current transaction, how
    /// native results become exceptions or nulls, and the decimal conversions.
    /// </summary>
    public interface IStaticCrudDependencies
    {
        MetalayerContext MetalayerContext { get; }

        void CheckMetalayerError(uint errorCode);

        bool CheckNull(uint errorCode);

        Int64 ConvertSystemDecimalToX6(decimal systemDecimal);

        decimal ConvertX6ToSystemDecimal(Int64 x6Decimal);
    }
}
