using System;
using System.Runtime.InteropServices;

namespace Starcounter.BluestarFFI.ScCore
{
    /// <summary>
    /// Raw P/Invoke entry points into the native core: contexts, transactions, lookups, the
    /// update iterator and layout information. Results come back unchanged for the caller to test.
    /// </summary>
    public static class ScCoreDb
    {
        private const string coreDll = "sccoredb";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ON_INDEX_UPDATED(ulong context_handle, ulong generation);

        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_get_context(uint scheduler_id, out ulong context_handle);

        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_create_transaction(uint flags, out ulong transaction_handle);

        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_clone_transaction(ulong transaction_handle, out ulong clone_handle);

        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_transaction_is_dirty(ulong transaction_handle, out int dirty);

        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_transaction_free(ulong transaction_handle);

        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_context_set_transaction(ulong context_handle, ulong transaction_handle);

        /// <summary>
        /// Commits the context's transaction. 0 is a finished commit; 1072 means the result
        /// arrives later through the commit callback with the given cookie.
        /// </summary>
        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_context_commit_async(ulong context_handle, uint flags, int wait, ulong cookie);

        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_context_lookup(ulong context_handle, ulong object_id, out ulong object_ref);

        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_context_get_setspec(ulong context_handle, ulong object_id, ulong object_ref, out IntPtr /* StarString */ setspec);

        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_context_create_update_iterator(ulong context_handle, out ulong iterator_handle);

        /// <summary>
        /// An id of 0 in the returned record marks the end.
        /// </summary>
        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_iterator_next(ulong iterator_handle, out StarIteratorRecord record);

        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_iterator_free(ulong iterator_handle);

        /// <summary>
        /// The state of a record in the context's transaction, a <c>ChangeType</c> value, or a
        /// negated error code.
        /// </summary>
        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int star_context_get_trans_state(ulong context_handle, ulong object_id, ulong object_ref);

        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_set_system_callbacks(ref StarSystemCallbacks callbacks);

        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint stari_context_get_layout_info(ulong context_handle, ushort layout_handle, out StarLayoutInfo layout_info);

        /// <summary>
        /// count holds the room on the way in and the number of layouts of the token on the way
        /// out; the first one is written when there is room.
        /// </summary>
        [DllImport(coreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint stari_context_get_layout_infos_by_token(ulong context_handle, ulong token, ref uint count, out StarLayoutInfo layout_info);
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct StarIteratorRecord
    {
        public StarRecordHandle handle;
        public ushort layout_handle;

        public ulong DbId => handle.id;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct StarSystemCallbacks
    {
        public IntPtr on_index_updated;
    }

    /// <summary>
    /// One layout (table version). The column array, StarColumnDefinitionLimited entries with
    /// the column name tokens, is owned by the engine.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct StarLayoutInfo
    {
        public ulong token;
        public ushort layout_handle;
        public ushort inherited_layout_handle;
        public uint column_count;
        public IntPtr column_definitions;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct StarCommitResult
    {
        public ulong cookie;
        public uint result_code;
    }
}
