/*
 * Looks up native create, delete and property handles for one class name through the metalayer.
 * Each lookup runs inside the transactor's Transact callback, builds its MetalayerContext there
 * from Transaction.CurrentContextHandle, and returns the handle the native call writes to its out
 * parameter.
 */
using Starcounter.BluestarFFI;
using Starcounter.Database.Abstractions;
using Starcounter.Database.Binding.Abstractions;
using Starcounter.Database.Data;
using System;

namespace Starcounter.Database.Binding
{
    internal class MetalayerHandleRetriever : IHandleRetriever
    {
        private readonly string _className;
        private ITransact transactor;

        public MetalayerHandleRetriever(ITransact transact, string className)
        {
            this.transactor = transact ?? throw new ArgumentNullException(nameof(transact));
            // The class name is fixed per instance, so one retriever serves a single class.
            this._className = className ?? throw new ArgumentNullException(nameof(className));
        }

        public ulong RetrieveCreateHandle()
        {
            return transactor.Transact((db) =>
            {
                ulong h;
                StaticMetalayer.Check(ScDbMetalayer.star_crud_GetCreateHandle(GetContext(), _className, out h));
                return h;
            });
        }

        public ulong RetrieveDeleteHandle()
        {
            return transactor.Transact((db) =>
            {
                ulong h;
                StaticMetalayer.Check(ScDbMetalayer.star_crud_GetDeleteHandle(GetContext(), _className, out h));
                return h;
            });
        }

        /// <summary>
        /// Each property lookup makes its own Transact call, so retrieving many properties means
        /// one call per property name.
        /// </summary>
        public ulong RetrievePropertyHandle(string propertyName)
        {
            return transactor.Transact((db) =>
            {
                ulong h;
                StaticMetalayer.Check(ScDbMetalayer.star_crud_GetPropertyHandle(GetContext(), _className, propertyName, out h));
                return h;
            });
        }

        /// <summary>
        /// The context handle is read anew at every lookup rather than cached, since each lookup
        /// runs in a separate Transact call.
        /// </summary>
        private MetalayerContext GetContext()
        {
            return new MetalayerContext(Transaction.CurrentContextHandle);
        }
    }
}
