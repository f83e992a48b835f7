using System;

namespace DraroVia.Utils
{
    /// <summary>
    /// Lazily created single instance of <typeparamref name="T"/> (non-public constructors are allowed).
    /// </summary>
    public abstract class Singleton<T> where T : class
    {
        /// <summary>
        /// Passing true lets Activator call a non-public constructor. Lazy creates the instance
        /// once, on first access, and is thread-safe by default.
        /// </summary>
        private static readonly Lazy<T> s_instance = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

        public static T Instance => s_instance.Value;
    }
}
