/*
 * Shared state handed to every emitter of one generated type. It holds the TypeBuilder they add
 * members to, the handle source, and the two private ulong fields that the emitted IL reads. Its
 * ConcreteProxyTypeCreated event lets an emitter defer work until the finished type exists,
 * because RaiseConcreteTypeCreated is called after the type is created.
 */
using Starcounter.Database.Binding.Abstractions;
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Starcounter.Database.Binding
{
    internal class EmitterConfiguration
    {
        public TypeBuilder TypeBuilder { get; }

        public IHandleRetriever HandleRetriever { get; }

        public FieldInfo OidField { get; }

        public FieldInfo DbRefField { get; }

        public EmitterConfiguration(TypeBuilder typeBuilder, IHandleRetriever handleRetriever, FieldInfo oidField, FieldInfo dbRefField)
        {
            TypeBuilder = typeBuilder ?? throw new ArgumentNullException(nameof(typeBuilder));
            HandleRetriever = handleRetriever ?? throw new ArgumentNullException(nameof(handleRetriever));
            OidField = oidField ?? throw new ArgumentNullException(nameof(oidField));
            DbRefField = dbRefField ?? throw new ArgumentNullException(nameof(dbRefField));
        }

        public event ConcreteProxyTypeCreatedHandler ConcreteProxyTypeCreated;

        public void RaiseConcreteTypeCreated(Type concreteType)
        {
            OnConcreteProxyTypeCreated(new ConcreteProxyTypeCreatedEventArgs() {ConcreteType = concreteType });
        }

        protected virtual void OnConcreteProxyTypeCreated(ConcreteProxyTypeCreatedEventArgs args)
        {
            ConcreteProxyTypeCreated?.Invoke(this, args);
        }
    }
}
