/*
 * An unordered set of T kept as the keys of a Dictionary<T,T>. Membership therefore follows T's
 * equality and hashing, duplicates are dropped, and a null item makes Dictionary throw
 * ArgumentNullException. Enumeration goes through the nested Enumerator, which yields the
 * dictionary keys and, like Dictionary, throws if the set changes during enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CommonTools
{
    public class Set<T>: IEnumerable<T>, IEnumerable
    {
        private Dictionary<T, T> _dictionary = new Dictionary<T, T>();

        public class Enumerator : IEnumerator<T>
        {
            /// <summary>
            /// The field is not readonly, so MoveNext advances this stored copy of the struct
            /// enumerator rather than a temporary one.
            /// </summary>
            private Dictionary<T, T>.Enumerator m_enumerator;
            public Enumerator( Dictionary<T, T>.Enumerator enumerator )
            {
                m_enumerator = enumerator;
            }

            #region IEnumerator Members
            object IEnumerator.Current {
                get { return m_enumerator.Current.Key; }
            }

            T IEnumerator<T>.Current {
                get { return m_enumerator.Current.Key; }
            }


            bool IEnumerator.MoveNext()
            {
                return m_enumerator.MoveNext();
            }

            void IEnumerator.Reset()
            {
                // The struct is reset through a boxed copy, which is then stored back.
                IEnumerator enumerator = m_enumerator;
                enumerator.Reset();
                m_enumerator = (Dictionary<T, T>.Enumerator)enumerator;
            }

            #endregion

            #region IDisposable Members

            void IDisposable.Dispose()
            {
                m_enumerator.Dispose();
            }

            #endregion
        }

        public Set()
        {
        }

        public int Count
        {
            get
            {
                return _dictionary.Count;
            }
        }

        public void Add( T value )
        {
            // An item already present is left as stored rather than replaced.
            if(!Exist(value))
            {
                _dictionary[value] = value;
            }
        }

        public void AddRange(T[] values)
        {
            // Duplicates within values collapse to one entry.
            foreach (T value in values)
            {
                Add(value);
            }
        }

        public bool Remove(T value)
        {
            // Returns false when the item was absent.
            return _dictionary.Remove(value);
        }

        public bool Exist(T value)
        {
            return _dictionary.ContainsKey(value);
        }

        #region IEnumerable Members

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return new Enumerator(_dictionary.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(_dictionary.GetEnumerator());
        }
        #endregion
    }
}
