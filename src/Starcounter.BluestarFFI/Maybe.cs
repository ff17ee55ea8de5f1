/*
 * An optional value built on a zero- or one-element array; enumerating it with foreach yields the
 * value if there is one. DbCrud returns None for a null binary field and Some otherwise.
 */
using System.Collections.Generic;

namespace Starcounter.BluestarFFI
{
    public class Maybe<T>: IEnumerable<T>
    {
        IEnumerable<T> content;

        private Maybe(IEnumerable<T> content)
        {
            this.content = content;
        }

        public static Maybe<T> Some(T value)
        {
            return new Maybe<T>(new T[]{value});
        }

        public static Maybe<T> None()
        {
            return new Maybe<T>(new T[]{});
        }
        
        public IEnumerator<T> GetEnumerator()
        {
            return content.GetEnumerator();
        }
        
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
