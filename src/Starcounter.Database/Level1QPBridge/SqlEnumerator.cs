/*
 * Presents an SqlEnumeratorImpl as an IEnumerator<T>, forwarding MoveNext, Reset, Dispose,
 * ToString and the binding and projection properties to it. Equality and hashing also go to the
 * wrapped source, so two wrappers around the same source compare equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Starcounter.Binding;
using Starcounter.Query;

namespace Starcounter.Database.Level1QPBridge
{
    public partial class SqlEnumerator<T> : IEnumerator<T>
    {
        protected SqlEnumeratorImpl<T> source;

        public SqlEnumerator(SqlEnumeratorImpl<T> source)
        {
            // A null source is rejected here, so every later forwarding call can use it without a
            // check.
            this.source = source ?? throw new ArgumentNullException(nameof(source));
        }

        public ITypeBinding TypeBinding => source.TypeBinding;

        object IEnumerator.Current => Current;

        public bool IsBisonParserUsed => source.IsBisonParserUsed;

        public DbTypeCode? ProjectionTypeCode => source.ProjectionTypeCode;

        public IPropertyBinding PropertyBinding => source.PropertyBinding;

        public void Dispose()
        {
            source.Dispose();
        }

        public bool MoveNext()
        {
            return source.MoveNext();
        }

        public void Reset()
        {
            source.Reset();
        }
        
        public override string ToString()
        {
            return source.ToString();
        }

        /// <summary>
        /// A non-wrapper argument goes directly to the source's Equals, so a wrapper may also be
        /// reported equal to its raw source.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is SqlEnumerator<T> other)
            {
                return source.Equals(other.source);
            }

            return source.Equals(obj);
        }


        public override int GetHashCode()
        {
            return source.GetHashCode();
        }
    }
}
