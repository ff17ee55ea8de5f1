using System;

namespace Starcounter.Database
{
    /// <summary>
    /// Transaction options.
    /// </summary>
    public class TransactOptions {
        /// <summary>
        /// Convenience options. OnConflict = o => true with param null.
        /// </summary>
        /// <remarks>
        /// Retry is useful when you don´t need to bother if any conflict occurs in a transaction
        /// as this will just try the transaction again and retry until it succeeds.
        /// </remarks>
        public static readonly TransactOptions Retry = new TransactOptions(o => true, null);

        /// <summary>
        /// Specify transaction flags.
        /// </summary>
        internal TransactionFlags Flags { get; private set; }

        /// <summary>
        /// Function to run post commit.
        /// </summary>
        internal Action OnCommit { get; private set; }

        /// <summary>
        /// Function to determine if conflict should retry transaction.
        /// </summary>
        internal Func<object, bool> OnConflict { get; private set; }

        /// <summary>
        /// Broken transaction parameter.
        /// </summary>
        internal object OnConflictParam { get; private set; }

        /// <summary>
        /// Current object id cloned from.
        /// </summary>
        internal ulong CloneFrom { get; private set; }

        /// <summary>
        /// Convert TransactionFlags to TransactOptions.
        /// </summary>
        /// <param name="flags"></param>
        public static implicit operator TransactOptions(TransactionFlags flags) {
            // Lets a bare flag value be passed wherever options are expected, e.g.
            // Transact(action, TransactionFlags.ReadOnly).
            return new TransactOptions(flags);
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TransactOptions() {
        }

        /// <summary>
        /// Clone constructor.
        /// </summary>
        /// <param name="other"></param>
        public TransactOptions(TransactOptions other) {
            // A null source leaves every member at its default: no flags, no callbacks, no
            // conflict parameter and a CloneFrom of 0.
            if (other != null) {
                // Callbacks and the conflict parameter are copied as references, so the clone
                // shares the same delegates and parameter object.
                Flags = other.Flags;
                OnCommit = other.OnCommit;
                OnConflict = other.OnConflict;
                OnConflictParam = other.OnConflictParam;
                CloneFrom = other.CloneFrom;
            }
        }

        /// <summary>
        /// Convenience constructor for just specifying OnCommit function.
        /// </summary>
        public TransactOptions(Action onCommit) {
            // Flags stay None and OnConflict stays null when only a commit callback is given.
            OnCommit = onCommit;
        }

        /// <summary>
        /// Convenience constructor for just specifying TransactionFlags.
        /// </summary>
        /// <param name="flags"></param>
        public TransactOptions(TransactionFlags flags) {
            // Every other member keeps its default when only flags are given.
            Flags = flags;
        }

        /// <summary>
        /// Convenience constructor for just specifying OnConflict function.
        /// </summary>
        /// <param name="onConflict"></param>
        /// <param name="onConflictParam"></param>
        public TransactOptions(Func<object, bool> onConflict, object onConflictParam = null) {
            // Retry is built through this constructor with a function that always returns true, so
            // it asks for a retry on every conflict.
            OnConflict = onConflict;
            // Stored as given; the conflict function takes an object argument, and this value is
            // kept beside it.
            OnConflictParam = onConflictParam;
        }

        /// <summary>
        /// Explicitly declare all parameters..
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="onCommit"></param>
        /// <param name="onConflict"></param>
        /// <param name="onConflictParam"></param>
		/// <param name="cloneFrom"></param>
        public TransactOptions(TransactionFlags flags = TransactionFlags.None, Action onCommit = null, Func<object, bool> onConflict = null, object onConflictParam = null, ulong cloneFrom = 0) {
            // Every parameter is optional, so calling this with no arguments gives the same state
            // as the default constructor.
            Flags = flags;
            OnCommit = onCommit;
            OnConflict = onConflict;
            OnConflictParam = onConflictParam;
            // Zero is the default here and also the value the other constructors leave.
            CloneFrom = cloneFrom;
        }

    }
}
