/*
 * Creates one T per Singleton<T> object on the first read of Instance and returns that same object
 * on later reads; separate Singleton<T> objects do not share their instance.
 */
using System;

namespace CommonTools
{
    /// <summary>
    /// Represents the class, which allows only a single instance.
    /// </summary>
    /// <typeparam name="T">Type of the class with a single instance.</typeparam>
    public class Singleton<T> where T : new()
    {
        /// <summary>
        /// Instance of an object.
        /// </summary>
        private T _impl;

        /// <summary>
        /// Gets the instance of an object of a class T.
        /// </summary>
        public T Instance
        {
            get
            {
                if (_impl == null)
                    Reload();
                return _impl;
            }
        }

        /// <summary>
        /// Creates the new class instance.
        /// </summary>
        private void Reload()
        {
            // Reference types, whose default is null, use new T(); value types go through
            // Activator.CreateInstance<T>.
            _impl = default(T) == null ? new T() : Activator.CreateInstance<T>();
        }
    }
}
