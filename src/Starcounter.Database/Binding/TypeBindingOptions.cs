using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Starcounter.Database.Binding
{
    /// <summary>
    /// Selects which types get bindings; when left unset, DefaultTypes is used.
    /// </summary>
    public class TypeBindingOptions
    {
        /// <summary>
        /// The default types inspected when generating bindings: the database types exported by the <see cref="Assembly.GetEntryAssembly()"/>.
        /// </summary>
        /// <value>The types.</value>
        public IEnumerable<Type> DefaultTypes
            => Assembly.GetEntryAssembly().ExportedTypes
            .Where(t => t.IsDatabaseType());

        /// <summary>
        /// Starts as the shared defaultMarker; assigning null throws.
        /// </summary>
        private IEnumerable<Type> types;

        /// <summary>
        /// Tells which <see cref="System.Type"/>s that Bindings should be generated for.
        /// </summary>
        public IEnumerable<Type> Types
        {
            get { return types; }
            set { types = value ?? throw new ArgumentNullException(nameof(value)); }
        }

        /// <summary>
        /// Compares by reference, so assigning any other empty sequence counts as an explicit
        /// choice.
        /// </summary>
        internal bool IsIndicatingDefault => this.types == defaultMarker;

        private static IEnumerable<Type> defaultMarker = new Type[0];

        public TypeBindingOptions()
        {
            types = defaultMarker;
        }
    }
}
