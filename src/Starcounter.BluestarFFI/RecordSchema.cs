/*
 * Defines the structs that the P/Invoke declarations in ScDbMetalayer exchange with the native
 * metalayer library: column definitions for table creation, binary values, record handles and
 * indexed columns. Sequential layout with Pack = 8 fixes field order and alignment, so reordering
 * or retyping a field changes what the native side reads.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;


namespace Starcounter.BluestarFFI
{
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    public struct StarColumnDefinition
    {
        public UInt64 type_oid;
        public UInt64 type_ref;
        /// <summary>
        /// U1 marshals the bool as a single byte instead of the default four-byte Win32 BOOL, and
        /// the native struct must match that width.
        /// </summary>
        [MarshalAs (UnmanagedType.U1)]
        public bool   is_nullable;
        [MarshalAs (UnmanagedType.LPWStr)]
        public string name;
        public UInt64 token;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct StarValue
    {
        public UInt64 size;
        /// <summary>
        /// Points at size bytes of native memory; the pointer carries no length of its own.
        /// </summary>
        public IntPtr data;
    }

    // Use if type is primitive.
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    public struct StarColumnDefinitionNames
    {
        public byte primitive_type;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string type_name;
        [MarshalAs(UnmanagedType.U1)]
        public bool is_nullable;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string name;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct StarRecordHandle {
        public UInt64 id;
        public UInt64 opt;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct StarIndexedColumn
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string column_name;
        [MarshalAs(UnmanagedType.U1)]
        public bool ascending;
    };

}

namespace Starcounter.BluestarFFI.Metalayer {

    [StructLayout (LayoutKind.Sequential, Pack = 8)]
    public struct StarColumnDefinitionLimited
    {
        public byte type;
        public byte is_nullable;
        public UInt64 token;
    };
}
