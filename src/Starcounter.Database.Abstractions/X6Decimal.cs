using System;

namespace Starcounter.Database
{
    /// <summary>
    /// The engine's decimal: the value times 10^6 in a 64-bit integer.
    /// </summary>
    public static class X6Decimal
    {
        private const decimal Scale = 1000000m;

        /// <summary>
        /// Rounds to six decimals; a value out of range throws <see cref="OverflowException"/>.
        /// </summary>
        public static long ToRaw(decimal value) => decimal.ToInt64(decimal.Round(value * Scale, MidpointRounding.AwayFromZero));

        public static decimal FromRaw(long raw) => raw / Scale;
    }
}
