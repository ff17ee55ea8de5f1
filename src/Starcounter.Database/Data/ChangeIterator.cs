/*
 * Enumerates the rows changed in a kernel transaction context, yielding each with its object id
 * and change kind. The native update iterator opens lazily on the first MoveNext of each
 * enumeration. The finally block frees it when the loop ends or the enumerator is disposed.
 */
using Starcounter.BluestarFFI.ScCore;
using Starcounter.Database.ChangeTracking;
using Starcounter.ErrorCodes;
using System.Collections.Generic;

namespace Starcounter.Database.Data
{
    internal class ChangeIterator : IEnumerable<Change>
    {
        private readonly ulong contextHandle;

        public ChangeIterator(ulong kernelContextHandle) => contextHandle = kernelContextHandle;

        public IEnumerator<Change> GetEnumerator()
        {
            var ec = ScCoreDb.star_context_create_update_iterator(contextHandle, out var handle);
            DatabaseError.Check(ec);

            try
            {
                var next = new Change();
                while(Next(contextHandle, handle, ref next))
                    yield return next;
            }
            finally
            {
                ec = ScCoreDb.star_iterator_free(handle);
                DatabaseError.Check(ec);
            }
        }

        private bool Next(ulong contextHandle, ulong handle, ref Change next)
        {
            // Places opt above a 16-bit layout handle; opt 2 and layout 7 give 0x20007.
            static ulong EncodeObjectRef(ulong u1, ulong u2) => (u1 << 16) | u2;

            var ec = ScCoreDb.star_iterator_next(handle, out var @ref);
            DatabaseError.Check(ec);

            // An id of 0 marks the end of the iteration.
            if (@ref.handle.id == 0) return false;

            var opt = EncodeObjectRef(@ref.handle.opt, @ref.layout_handle);
            var kind = ScCoreDb.star_context_get_trans_state(contextHandle, @ref.handle.id, opt);
            // A negative result carries a negated error code.
            if(kind < 0)
                throw ErrorCode.ToException((uint)-kind);

            next.Oid = @ref.DbId;
            next.Type = (ChangeType)kind;
            return true;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
