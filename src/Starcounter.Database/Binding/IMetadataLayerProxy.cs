/*
 * Declares queries telling whether a type, given as Type or name, is metadata, and its ushort id.
 */
using Starcounter.BluestarFFI;
using Starcounter.Database.Data;
using System;

namespace Starcounter.Database.Binding
{
    internal interface IMetadataLayerProxy
    {
        bool IsMetadataType(Type type);

        bool IsMetadataType(string typeName);

        ushort GetTypeId(Type type);
    }
}
