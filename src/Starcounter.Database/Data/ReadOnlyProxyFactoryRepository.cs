/*
 * Holds an immutable pair of proxy-factory lookups, one keyed by CLR Type and one by array index
 * as type ID, and combines two such repositories into a new one through MergeWith. Slot 0 of the
 * ID array is kept null by the constructor, so a zero type ID never resolves to a factory. The
 * shared Empty instance is recognised by reference in MergeWith, so merging with it returns the
 * other repository unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Starcounter.Database.Data
{
    internal class ReadOnlyProxyFactoryRepository : IProxyFactoryRepository
    {
        /// <summary>
        /// A one-element array holding only the required null slot 0, with no type entries.
        /// </summary>
        public static readonly ReadOnlyProxyFactoryRepository Empty = new ReadOnlyProxyFactoryRepository(
            new Dictionary<Type, DbProxyFactory>(),
            new DbProxyFactory[1]
        );

        /// <summary>
        /// Keys must stay unique across merges, because MergeWith rebuilds this map with
        /// ToDictionary.
        /// </summary>
        private readonly IDictionary<Type, DbProxyFactory> factoriesByType;

        /// <summary>
        /// Note: Zero element must always be null.
        /// </summary>
        private readonly DbProxyFactory[] factoriesById;

        public ReadOnlyProxyFactoryRepository(IDictionary<Type, DbProxyFactory> proxyFactoriesByType, DbProxyFactory[] proxyFactoriesById)
        {
            if (proxyFactoriesByType == null) throw new ArgumentNullException(nameof(proxyFactoriesByType));
            if (proxyFactoriesById == null) throw new ArgumentNullException(nameof(proxyFactoriesById));
            // Both checks uphold the slot-0 rule, so index 0 can be read without a bounds check
            // and always yields null.
            if (proxyFactoriesById.Length < 1) throw new ArgumentException("Factory array must contain at least 1 element.", nameof(proxyFactoriesById));
            if (proxyFactoriesById[0] != null) throw new ArgumentException("Factory array element 0 must always null.", nameof(proxyFactoriesById));

            this.factoriesByType = proxyFactoriesByType;
            this.factoriesById = proxyFactoriesById;
        }

        public ReadOnlyProxyFactoryRepository MergeWith(ReadOnlyProxyFactoryRepository other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            // Reference comparison; it returns the existing instance, so the result may be this or
            // other rather than a copy.
            if (this == Empty) return other;
            if (other == Empty) return this;

            // If both repositories map the same Type, the ToDictionary call below throws
            // ArgumentException.
            var typeFactoryPairs = this.factoriesByType.Concat(other.factoriesByType);

            DbProxyFactory[] longerArray, shorterArray;
            // The result array takes the longer length so that every ID from either side fits.
            if (this.factoriesById.Length >= other.factoriesById.Length)
            {
                longerArray = this.factoriesById;
                shorterArray = other.factoriesById;
            }
            else
            {
                longerArray = other.factoriesById;
                shorterArray = this.factoriesById;
            }


            var idFactories = new DbProxyFactory[longerArray.Length];
            longerArray.CopyTo(idFactories, 0);

            // Example: this [null,A,null], other [null,null,B,null,C]; other is longer and is
            // copied, then A fills slot 1, giving [null,A,B,null,C].
            for (int i = 0; i < shorterArray.Length; ++i)
            {
                var otherFactory = shorterArray[i];
                if (otherFactory == null) continue;

                var thisFactory = longerArray[i];
                // Two factories in one slot are accepted only if their Method values are equal; in
                // that case the shorter array's factory is the one kept.
                if (thisFactory != null && !thisFactory.Method.Equals(otherFactory.Method))
                {
                    throw new ArgumentException($"Can't merge {nameof(other)} - both factory arrays contain a unique factory at index {i}.", nameof(other));
                }
                idFactories[i] = otherFactory;
            }
            return new ReadOnlyProxyFactoryRepository(typeFactoryPairs.ToDictionary(k => k.Key, v => v.Value), idFactories);
        }

        public bool ContainsIdentity(ushort type)
        {
            // The length check makes IDs past the array end return false instead of throwing.
            return this.factoriesById.Length > type && this.factoriesById[type] != null;
        }

        public bool ContainsType(Type type)
        {
            return this.factoriesByType.ContainsKey(type);
        }

        public IEnumerable<KeyValuePair<Type, DbProxyFactory>> GetFactories()
        {
            // Returns a copied array, so callers cannot change the map through the result.
            return this.factoriesByType.ToArray();
        }

        public DbProxyFactory GetFactory(ushort typeId)
        {
            // There is no bounds check here: an ID at or past the array length throws
            // IndexOutOfRangeException, and ID 0 returns null.
            return this.factoriesById[typeId];
        }

        public DbProxyFactory GetFactory(Type type)
        {
            // With a Dictionary, such as MergeWith builds, an unregistered type throws
            // KeyNotFoundException.
            return this.factoriesByType[type];
        }
    }
}
