/*
 * Wraps the kernel context handle that DbCrud passes by value to every native metalayer call.
 */
using System;

namespace Starcounter.BluestarFFI
{
    public struct MetalayerContext
    {
        public UInt64 kernel_context_handle;

        public MetalayerContext(UInt64 kernel_context_handle)
        {
            this.kernel_context_handle = kernel_context_handle;
        }
    }
}
