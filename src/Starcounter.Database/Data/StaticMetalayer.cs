/*
 * Calls the native metalayer to resolve a CLR type to its 16-bit database type ID, and turns
 * nonzero native error codes into exceptions. If no transaction is current, the lookup runs inside
 * a new transaction; otherwise it uses the current one.
 */
using Starcounter.BluestarFFI;
using Starcounter.ErrorCodes;
using System;
using System.Runtime.InteropServices;

namespace Starcounter.Database.Data
{
    internal static class StaticMetalayer
    {
        public static void Check(uint errorCode)
        {
            if (errorCode == 0) return;
            // The error text comes from the metalayer's buffer for the current transaction
            // context.
            string msg = Marshal.PtrToStringUni(ScDbMetalayer.star_metalayer_errbuf(new MetalayerContext(Transaction.CurrentContextHandle)));
            throw ErrorCode.ToException(errorCode, msg);
        }

        public static ushort GetTypeId(Type type)
        {
            UInt16 typeId = CallWithTransaction(() => GetTypeIdPrivate(type));
            // A zero ID is reported as error 4177 and carries the type's full name.
            if (typeId == 0) throw ErrorCode.ToException(4177u, "Type=" + type.FullName);
            return typeId;
        }

        public static bool IsMetalayerType(Type type)
        {
            if (type == null) return false;
            return IsMetalayerType(type.FullName);
        }

        public static bool IsMetalayerType(String typeName)
        {
            // Example: "Starcounter.Metadata.Table" matches, because the dot after "Starcounter"
            // starts ".Metadata.".
            return typeName.StartsWith("Starcounter.") && typeName.Contains(".Metadata.");
        }

        static UInt16 GetTypeIdPrivate(Type type)
        {
            UInt64 typeId;
            Check(ScDbMetalayer.star_crud_GetTypeId(new MetalayerContext(Transaction.CurrentContextHandle), type.ToString(), out typeId));
            // Only the low 16 bits are kept; 0x000000010000002A becomes 42.
            return (UInt16)(typeId & 0xFFFF);
        }

        private static T CallWithTransaction<T>(Func<T> func)
        {
            // With no ambient transaction, TransactImpl creates one, commits it and returns the
            // function's result.
            if (Transaction.Current == null)
            {
                return new TransactImpl().Transact(db => func());
            }
            else
            {
                return func();
            }
        }
    }
}
