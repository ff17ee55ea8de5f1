// Stand-in: the entry points of the native engine stand-in (stubs/engine) that only the
// stand-ins call.
using System.Runtime.InteropServices;

namespace Starcounter.Database.Bluestar
{
    internal static class Native
    {
        [DllImport("sccoredb", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_connect_store([MarshalAs(UnmanagedType.LPWStr)] string dataFile);

        [DllImport("sccoredb", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_disconnect_store();

        [DllImport("sccoredb", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint star_clean_store();

        [DllImport("sccoredb", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr star_errbuf_text();

        public static void Check(uint code)
        {
            if (code != 0)
                throw ErrorCodes.ErrorCode.ToException(code, Marshal.PtrToStringUni(star_errbuf_text()));
        }
    }
}
